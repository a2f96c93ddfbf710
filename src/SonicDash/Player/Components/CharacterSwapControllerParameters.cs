/*
 * Serializable inspector settings for swapping characters: curves for the leaving and arriving
 * characters, an offset from the centre lane, a fall-back distance defaulting to 20, and a swap
 * time defaulting to 2.
 */
using System;
using UnityEngine;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class CharacterSwapControllerParameters
    {
        // Leaving Character Size/Position Interpolation
        [SerializeField]
        public AnimationCurve m_leavingCurve;

        // Swapping In Character size/Position interpolation
        [SerializeField]
        public AnimationCurve m_arrivingCurve;

        [SerializeField]
        public Vector3 m_swapOffsetFromCenterLane;

        [SerializeField]
        public float m_fallBackDistance = 20.0f;

        [SerializeField]
        public float m_characterSwapTime = 2.0f;
    }
}
