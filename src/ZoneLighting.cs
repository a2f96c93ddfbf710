/*
 * Chooses the lighting entry matched to the hardware's shader LOD and blends the scene towards it
 * over time. The blend is a coroutine that starts from the current ambient light, fog colour and
 * GlobalBendShader fog distances. Each frame it lerps these towards the chosen entry. It also
 * copies the fog colour to the main camera background and to GlobalBendShader, which writes it
 * into shader globals.
 */
using UnityEngine;
using System.Collections;
using SonicDash.Cameras;

public class ZoneLighting : MonoBehaviour 
{
    /// <summary>
    /// Class for setting the shader lighting for different levels of hardware
    /// </summary>
    [System.Serializable]
	private class LightingData
	{
        /// <summary>
        /// Compared against Shader.globalMaximumLOD when an entry is chosen.
        /// </summary>
        [SerializeField]
        public int m_shaderLOD;
        [SerializeField]
        public Color m_ambientLightColor = Color.white;
        [SerializeField]
        public Color m_fogLightColor = Color.white;
        /// <summary>
        /// Length of the blend in seconds. Its reciprocal sets the lerp rate.
        /// </summary>
        [SerializeField]
        public float m_transitionLerpTime = 1.0f;
        [SerializeField]
        public float m_fogStartDistance = 60f;
        [SerializeField]
        public float m_fogFadeDistance = 140f;
    }

    #region Unity Exposed Variables
    [SerializeField]
    LightingData[] m_lightingData;
    #endregion

    #region Public Functions
    public void Activate()
    {
        // Each call starts a separate transition coroutine.
        LightingData suitableLighting = FindMostSuitableLighting();

        //Start the setup of the lighting
        StartCoroutine(TransitionLighting(suitableLighting));
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Find the closest lighting setup for the hardware.
    /// </summary>
    /// <returns></returns>
    LightingData FindMostSuitableLighting()
    {
        // Picks the highest LOD not above the global maximum. With a global LOD of 300 and entries
        // 200, 400 and 250, the differences are 100, -100 and 50, so 250 wins. Null is returned
        // when every entry is above the maximum.
        int bestIndex = -1; 
        int minimumDifference = int.MaxValue;
        for (int lightingDataIndex = 0; lightingDataIndex < m_lightingData.Length; ++lightingDataIndex)
        {
            int difference = Shader.globalMaximumLOD - m_lightingData[lightingDataIndex].m_shaderLOD;

            if (difference >= 0 && difference < minimumDifference)
            {
                minimumDifference = difference;
                bestIndex = lightingDataIndex;
            }
        }

        return bestIndex != -1 ? m_lightingData[bestIndex] : null;
    }

    IEnumerator TransitionLighting(LightingData data)
    {
        //Get a starting point for the transition
        Color previousAmbientLight = RenderSettings.ambientLight;
        Color previousFogColor = RenderSettings.fogColor;
        // Fog distances start from whatever GlobalBendShader currently holds.
        float previousFogStartDistance = GlobalBendShader.Instance.FogStartDistance;
        float previousFogFadeDistance = GlobalBendShader.Instance.FogFadeDistance;

        float lerpValue = 0.0f;
        // A 2-second transition advances lerpValue by 0.5 per second of frame time.
        float lerpTimeFactor = 1.0f / data.m_transitionLerpTime;

        // The last pass pushes lerpValue above 1. Color.Lerp and Mathf.Lerp clamp t, so the final
        // values equal the targets.
        while (lerpValue <= 1.0f)
        {
            // Yielding first means the first change appears on the next frame.
            yield return null;

            lerpValue += Time.deltaTime * lerpTimeFactor;


            RenderSettings.ambientLight = Color.Lerp(previousAmbientLight, data.m_ambientLightColor, lerpValue);
            RenderSettings.fogColor = Color.Lerp(previousFogColor, data.m_fogLightColor, lerpValue);

            // Also set the clear camera color to make the scene look properly
            Camera camera = CameraController.Instance.MainCamera;
            if (camera != null)
            {
                // The clear colour matches the fog so the background blends with fogged geometry.
                camera.backgroundColor = RenderSettings.fogColor;
            }

            // GlobalBendShader sends this colour to the _FogColor global on its next Update.
            GlobalBendShader.Instance.FogColour = RenderSettings.fogColor;
            GlobalBendShader.Instance.FogStartDistance = Mathf.Lerp(previousFogStartDistance, data.m_fogStartDistance, lerpValue);
            GlobalBendShader.Instance.FogFadeDistance = Mathf.Lerp(previousFogFadeDistance, data.m_fogFadeDistance, lerpValue);
        }
    }

    #endregion


}
