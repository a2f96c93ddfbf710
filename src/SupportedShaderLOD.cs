using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SonicDash;
using SonicDash.Utils;

/// <summary>
/// 
/// Sets the globalMaximumLOD of shaders according to the current device type, so that
/// lower end devices skip shader features they don't need.
/// 
/// </summary>
public class SupportedShaderLOD : MonoBehaviour
{
    /// <summary>
    /// Indexed by the integer value of the current SupportedDevices.Type.
    /// </summary>
    [SerializeField] int[] m_shaderLods;
	
	protected void Awake()
    {
        StartCoroutine(StartUp());
	}
	
    IEnumerator StartUp()
    {
        yield return StartCoroutine(SupportedDevices.WaitOnInstance());

        // Device types past the end of the array leave the global shader LOD unchanged.
        int sd = (int)SupportedDevices.getCurrentDeviceType();
        if (sd < m_shaderLods.Length)
        {
            Shader.globalMaximumLOD = m_shaderLods[sd];
        }
    }
}
