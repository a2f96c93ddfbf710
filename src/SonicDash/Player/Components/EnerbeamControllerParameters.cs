using UnityEngine;

namespace SonicDash.Player.Components
{
    /// <summary>
    /// Serialized tuning for hanging from and swinging on the enerbeam.
    /// </summary>
    [System.Serializable]
    public class EnerbeamControllerParameters
    {
        /// <summary>
        /// Enerbeam whip model prefab.
        /// </summary>
        [SerializeField]
        public GameObject m_enerbeamWhipModel = null;

        /// <summary>
        /// Speed multiplier applied only in enerbeam sections.
        /// </summary>
        [SerializeField]
        public float m_enerbeamSpeedMultiplier = 1.4f;

        /// <summary>
        /// Distance at which the player hangs from the enerbeam.
        /// </summary>
        [SerializeField]
        public float m_enerbeamHangingDistance = 3f;

        /// <summary>
        /// Minimum length of the enerbeam track (with no upgrade points).
        /// </summary>
        [SerializeField]
        [Tooltip("Length of enerbeam track with no upgrade points.")]
        public int m_enerbeamMinLength = 5;

        /// <summary>
        /// Extra length per level of the enerbeam track.
        /// </summary>
        [SerializeField]
        [Tooltip("Extra sections added to an enerbeam track for each upgrade point.")]
        public int m_enerbeamExtraLengthPerLevel = 1;

        /// <summary>
        /// Time until the player is launched to the enerbeam.
        /// </summary>
        [SerializeField]
        [Tooltip("How long the player runs before jumping to the enerbeam")]
        public float m_enerbeamLaunchTime = 1.0f;

        /// <summary>
        /// How much force is pulling the player towards the enerbeam.
        /// </summary>
        [SerializeField]
        [Tooltip("How fast the player is pulled up to the enerbeam once they jump")]
        public float m_enerbeamLaunchPull = 1f;

        /// <summary>
        /// Multiplier applied to the device's tilt and pitch when used for enerbeam control.
        /// </summary>
        [SerializeField]
        [Tooltip("Multiplier applied to the device's tilt when used for enerbeam control")]
        [Range(0f, 5f)]
        public float m_enerbeamTiltSensitivity = 1.5f;
        /// <summary>
        /// The tilt multiplier above also covers pitch; this one covers roll alone.
        /// </summary>
        [Tooltip("Multiplier applied to the device's roll when used for enerbeam control")]
        [Range(0f, 5f)]
        [SerializeField]
        public float m_enerbeamRollSensitivity = 1.5f;

        /// <summary>
        /// Maximum angle applied to the player on the enerbeam when tilting.
        /// </summary>
        [Tooltip("Maximum angle applied to player on enerbeam when tilting the screen.")]
        [SerializeField]
        public float m_enerbeamMaxAngle = 60f;

        /// <summary>
        /// Multiplier applied to the pull from user controls on the enerbeam.
        /// </summary>
        [SerializeField]
        [Tooltip("Multiplier applied to pull from user controls on enerbeam")]
        public float m_enerbeamUserPull = 1f;

        /// <summary>
        /// Multiplier applied to the pull from the flow of the track.
        /// </summary>
        [Tooltip("Multiplier applied to pull from flow of enerbeam track.")]
        [SerializeField]
        public float m_enerbeamFlowPull = 8f;

        /// <summary>
        /// The next three values tune the swing angle: a general damping, a push at the maximum
        /// angle, and a stronger damping there.
        /// </summary>
        [SerializeField]
        public float m_enerbeamAngleDampening = 0.05f;

        [SerializeField]
        public float m_enerbeamMaxAnglePush = 0.05f;

        [SerializeField]
        public float m_enerbeamMaxAngleDampening = 0.25f;

        /// <summary>
        /// Multiplier for rotation of the character model in the whip.
        /// </summary>
        [SerializeField]
        public float m_enerbeamCharacterRotationFactor = 1f;

        /// <summary>
        /// Speed at which the character model interpolates to the expected angle in the enerbeam.
        /// </summary>
        [SerializeField]
        public float m_enerbeamCharacterRotationSmoothing = 0.1f;

        /// <summary>
        /// The radius the player magnets rings from below them.
        /// </summary>
        [SerializeField]
        public float m_enerbeamMagnetRange = 10f;

        /// <summary>
        /// Seconds a magnetized ring takes to reach the player.
        /// </summary>
        [SerializeField]
        public float m_enerbeamMagnetAttractionTime = 0.4f;
    }
}
