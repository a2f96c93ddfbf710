/*
 * A serializable plain class, so Unity stores its fields inline inside whatever component holds
 * it, such as CharacterDefaultParameters. The initializers below only apply to a newly constructed
 * instance; values saved in a scene or prefab replace them on load.
 */
using System;
using UnityEngine;

namespace SonicDash.Player
{
    /// <summary>
    /// Per-character tuning: dash, power-up durations, revives, near misses and clear distances.
    /// </summary>
    [Serializable]
    public class CharacterParameters
    {
        [SerializeField] public float m_dashingChargePerRing = 0.01f;
        [SerializeField] public float m_dashDuration = 5.0f;
        [SerializeField] public float m_dashingSpeedMultiplier = 2.0f;
        [SerializeField] public float m_dashEndClearDistance = 30.0f;
        [SerializeField] public float m_afterReviveClearDistance = 30.0f;
        /// <summary>
        /// Kept separate from m_reviveCosts, which holds an int per entry rather than a single
        /// count.
        /// </summary>
        [SerializeField] public int m_numAdRevives = 1;
        /// <summary>
        /// Starts as an empty array, so a new instance carries no revive costs until some are
        /// entered.
        /// </summary>
        [SerializeField] public int[] m_reviveCosts = new int[0];
        [SerializeField] public float m_cooldownTimeBetweenNearMisses = 0.5f;
        [SerializeField] public float m_variableGapProportionOfTotalJumpDistance = 0.5f;
        /// <summary>
        /// Off by default, so a newly created block never starts with this debug switch enabled.
        /// </summary>
        [SerializeField] public bool m_debugInvincible = false;
        [SerializeField] public OverlayPageIdentifier m_enerbeamTutorialPage;
        [SerializeField] public float m_magnetModeDuration = 10.0f;
        [SerializeField] public float m_shieldModeDuration = 10.0f;
        [SerializeField] public float m_shieldBreakTime = 0.5f;
        [SerializeField] public float m_scoreDoublerModeDuration = 10.0f;
    }
}
