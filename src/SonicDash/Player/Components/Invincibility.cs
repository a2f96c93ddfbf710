/*
 * Runs a timed invincibility window for a character and flashes its mesh while the window lasts.
 * Setting Invincible to true only raises the flag. Update then adds up time until the configured
 * duration, toggling mesh visibility every FlashLength seconds. When the time runs out it calls
 * Reset, which clears the flags and timers and shows the mesh again. Initialise must run before
 * Update reads m_parameters.
 */
using System;
using UnityEngine;

namespace SonicDash.Player.Components
{
    [Serializable]
    public class Invincibility
    {
        [Flags]
        enum Flags
        {
            Invincible      = (1 << 0),
            PlayerHidden    = (1 << 1),
        }

        /// <summary>
        /// Visibility toggles each time m_flashTimer reaches 0.1 s, so one hidden-then-shown cycle
        /// takes about 0.2 s.
        /// </summary>
        const float             FlashLength         = 0.1f;

        public bool             JustRespawned;

        Flags                   m_flags;
        float                   m_invincibleTimer;
        float                   m_flashTimer;

        InvincibilityParameters m_parameters;

        [SerializeField]
        Renderer                m_playerMesh;

        public bool Invincible
        {
            set
            {
                if (value)
                {
                    m_flags |= Flags.Invincible;
                }
                else
                {
                    // Setting false does a full Reset, which also clears JustRespawned and shows
                    // the mesh again, not just the flag.
                    Reset();
                }
            }
            get
            {
                return 0 == (m_flags & Flags.Invincible) ? false : true;
            }
        }

        public void Initialise(Character character)
        {
            InvincibilityParametersOverride overrideScript = character.GetComponentInChildren<InvincibilityParametersOverride>();
            m_parameters = null == overrideScript ? MonoSingleton<CharacterDefaultParameters>.Instance.m_invincibilityParameters : overrideScript.m_invincibilityParameters;
        }

        public void Reset()
        {
            m_flashTimer        = 0.0f;
            m_invincibleTimer   = 0.0f;
            JustRespawned       = false;

            m_playerMesh.enabled = true;

            m_flags             = 0;
        }
        public void Update(float timeDelta)
        {
            if (0 != (m_flags & Flags.Invincible))
            {
                m_invincibleTimer += timeDelta;
                // Once the timer reaches the configured duration, the flag clears and the else
                // branch below resets everything in the same frame.
                if (m_invincibleTimer >= m_parameters.m_invincibleTimer)
                {
                    m_flags &= ~Flags.Invincible;
                }

                // Update the flashing.
                if (0 != (m_flags & Flags.Invincible))
                {
                    UpdateFlash(timeDelta);
                }
                else
                {
                    Reset();
                }
            }
        }
        void UpdateFlash(float timeDelta)
        {
            m_flashTimer += timeDelta;
            if (m_flashTimer >= FlashLength)
            {
                if (0 == (m_flags & Flags.PlayerHidden))
                {
                    m_flags |= Flags.PlayerHidden;
                    m_playerMesh.enabled = false;
                }
                else
                {
                    m_flags &= ~Flags.PlayerHidden;
                    m_playerMesh.enabled = true;
                }
                // Any overshoot is dropped: with 0.06 s frames, toggles land at 0.12 s and 0.24 s,
                // not every 0.1 s.
                m_flashTimer = 0.0f;
            }
        }
    }
}
