/*
 * Serializable inspector settings for character animation: two curves, plus default lengths of 3.8
 * and 2.43 for the revive-from-gap and revive-from-ground animations.
 */
using System;
using UnityEngine;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class AnimationControllerParameters
    {
        [SerializeField]
        public AnimationCurve m_leanCurve;

        [SerializeField]
        public AnimationCurve m_gradientAnimationMultiplier;
        
        [SerializeField]
        public float m_reviveFromGapAnimationLength = 3.8f;

        [SerializeField]
        public float m_reviveFromGroundAnimationLength = 2.43f;
        
    }
}
