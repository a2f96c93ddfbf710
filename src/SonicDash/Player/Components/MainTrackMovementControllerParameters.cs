namespace SonicDash.Player.Components
{
    using SonicDash.Utils;
    using System;
    using UnityEngine;
    /// <summary>
    /// Serialized tuning for running on the main track: lanes, jumps, rolls, rails, deaths and
    /// revive.
    /// </summary>
    [System.Serializable]
    public class MainTrackMovementControllerParameters
    {
        [SerializeField]
        public AnimationCurve m_laneChangeRatio;

        [SerializeField]
        public AnimationCurve m_jumpingHeight;

        [SerializeField]
        public AnimationCurve m_slamSpeed;

        [SerializeField]
        public AnimationCurve m_rollingSpeedMultiplier;

        [SerializeField]
        public AnimationCurve m_dashpaddingSpeedMultiplier;

        [SerializeField]
        public AnimationCurve m_postEventAcceleration;

        [SerializeField]
        public AnimationCurve m_jumpGradientMultiplier;

        [SerializeField]
        public float m_fallingAcceleration = 50f;

        [SerializeField]
        public float m_rollUnderAssistTime = 1f;

        [SerializeField]
        public float m_rollEnemyInvulnerabilityGraceTime = 1f;

        /// <summary>
        /// Lane changes are allowed only while the character is below this height.
        /// </summary>
        [SerializeField]
        public float m_laneChangeAcceptableHightLimit = 0.2f;

        [SerializeField]
        public float m_jumpHeight = 2f;

        /// <summary>
        /// No default is given, so this stays zero unless set in the inspector.
        /// </summary>
        [SerializeField]
        public float m_deathReboundZVelocity;

        [SerializeField]
        public AnimationCurve m_deathReboundVelocityY;

        [SerializeField]
        public float m_deathTripZVelocitySpeedMultiplier = 0.5f;

        [SerializeField]
        public AnimationCurve m_deathTripVelocityY;

        [SerializeField]
        public float m_deathFallTime = 2f;

        [SerializeField]
        public bool m_replaceTripWithSofthit = true;

        /// <summary>
        /// Tolerance, in world units, for treating the character as intersecting the ground.
        /// </summary>
        [SerializeField]
        public float m_groundIntersectionTolerance = 1f;

        [SerializeField]
        public AnimationCurve m_laneChangeRatioRails;

        [SerializeField]
        public AnimationCurve m_railsLaneChangeJumpHeight;

        [SerializeField]
        public float m_railsSpeedMultiplier = 1f;

        /// <summary>
        /// Adjusts the height of the arc when jumping from the ground up to rails (measured as the amount the arc
        /// should raise above the height of the rails).
        /// </summary>
        [SerializeField]
        [Range(0f, 199f)]
        public float m_jumpToRailsArcHeightAboveRails = 4f;

        /// <summary>
        /// Adjusts the gravity while jumping from the ground up to the rails (multiplies by the ground gravity).
        /// </summary>
        [SerializeField]
        [Range(1f, 20f)]
        public float m_jumpToRailsGravityMultiplier = 10f;

        /// <summary>
        /// Adjusts the height of the arc of a spring jump (measured from the player's height at the the spring).
        /// </summary>
        [SerializeField]
        [Range(0f, 199f)]
        public float m_springJumpArcHeight          = 15f;

        /// <summary>
        /// Adjusts the gravity while doing a spring jump (multiplies by the ground gravity).
        /// </summary>
        [SerializeField]
        [Range(1f, 20f)]
        public float m_springJumpGravityMultiplier  = 5f;

        /// <summary>
        /// Adjusts the gravity while doing a fixed dash jump (multiplies by the ground gravity).
        /// </summary>
        [SerializeField]
        [Range(1f, 20f)]
        public float m_dashFixedJumpGravityMultiplier = 5f;

        /// <summary>
        /// This is the minimum time between two streaks the track generation can generate.
        /// </summary>
        [SerializeField]
        public float m_minTimeBetweenRollStreaks = 1f;

        /// <summary>
        /// The amount of rolls that will be generated between brakes in a rolling-streak.
        /// </summary>
        [SerializeField]
        public int m_numRollsPerRollStreak = 3;

        /// <summary>
        /// Revive reuses the level type, with a curve, a speed range and a duration in place of a
        /// fixed multiplier.
        /// </summary>
        [SerializeField]
        public SpeedDescriptor.SpeedHolder m_speedMultiplierOnRevive;

        /// <summary>
        /// Multiplier applied to speed during the intro; 0.5 halves it.
        /// </summary>
        [SerializeField]
        public float m_introSpeedMultiplier = 0.5f;

        [SerializeField]
        public AnimationCurve m_animatedReviveHorizontalMovement;

        /// <summary>
        /// Seconds the character stays lying on the track after death.
        /// </summary>
        [SerializeField]
        public float m_deathLyingOnTrackDelay = 1f;

        public MainTrackMovementControllerParameters()
        {

        }
    }
}
