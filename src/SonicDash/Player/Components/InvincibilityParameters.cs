/*
 * Serializable inspector setting that holds the invincibility time, which defaults to 4.
 */
using System;
using UnityEngine;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class InvincibilityParameters
    {
        // Time of invincibility
        [SerializeField]
        public float m_invincibleTimer = 4.0f;
    }
}
