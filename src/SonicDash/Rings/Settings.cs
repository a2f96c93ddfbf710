/*
 * Holds ring spacing, height offset, culling distances, per-type scale and animation speed in a
 * ScriptableObject reached through static properties. Instance loads the asset on first use and
 * caches it; if none loads, it creates a default instance and fills it with Reset.
 */
namespace SonicDash.Rings
{
    using UnityEngine;
    using SonicDash.Utils;

    [System.Serializable]
    public class Settings : ScriptableObject
    {
        [SerializeField]
        private float m_ringSpacing = 1.5f;

        [SerializeField]
        private float m_ringYOffset = 0.4f;

        [SerializeField]
        private float m_streakCullDistance = 200.0f;

        [SerializeField]
        private float m_ringCullDistance = 50.0f;

        [SerializeField]
        private Vector3[] m_ringScale = new Vector3[Ring.TypeLength];

        [SerializeField]
        private float[] m_animationSpeed = new float[Ring.TypeLength];

        /// <summary>
        /// Spacing never drops below 0.1, whatever the asset holds. Scale and AnimationSpeed return
        /// the stored arrays, indexed by (int)Ring.Type, so changing an element changes the
        /// settings.
        /// </summary>
        public static float Spacing     { get { return Mathf.Max(0.1f, Instance.m_ringSpacing); } }
        public static float Offset      { get { return Instance.m_ringYOffset; } }
        public static Vector3[] Scale   { get { return Instance.m_ringScale; } }
        public static float[] AnimationSpeed { get { return Instance.m_animationSpeed; } }
        public static float StreakCullDistance { get { return Instance.m_streakCullDistance; } }
        public static float RingCullDistance { get { return Instance.m_ringCullDistance; } }

        private static Settings s_instance = null;

        public static Settings Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // Load from assets
                    s_instance = Utils.Assets.Load<Settings>();
                    if (s_instance == null)
                    {
                        // Fall back to default settings
                        s_instance = ScriptableObject.CreateInstance<Settings>();
                        // Reset writes straight to s_instance, so it needs the instance created on
                        // the line above.
                        Reset();
                    }
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Restores spacing 0.75, Y offset 0.4, unit scale and animation speed 25 for each type;
        /// the cull distances keep their values. The loop runs over the scale array's length and
        /// uses that index in the speed array too, so both arrays must be the same length.
        /// </summary>
        public static void Reset()
        {
            s_instance.m_ringSpacing = 0.75f;
            s_instance.m_ringYOffset = 0.4f;
            for (int a_index = 0; a_index < s_instance.m_ringScale.Length; ++a_index)
            {
                s_instance.m_ringScale[a_index] = Vector3.one;
                s_instance.m_animationSpeed[a_index] = 25.0f;
            }
        }
    }
}
