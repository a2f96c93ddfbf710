/*
 * Pulls rings toward the current character each frame through RingStreak, from two independent
 * sources: a magnet powerup and a per-character ability that is active while dashing. Event
 * handlers registered in Start flip the flags. The powerup flag follows magnet start and end. The
 * current character's setup turns Active on dash start and off on dash end, is paused on entering
 * a tunnel mid-dash and resumed on exit if still dashing. Both flags are cleared at run start, run
 * end and revive.
 */
using Lorsalio.Localisation;
using SonicDash.Constants;
using SonicDash.Objects;
using SonicDash.Player;
using System;
using SonicDash.Player.Components;
using UnityEngine;

namespace SonicDash.Gameplay
{
    public class Magnetizer : MonoSingleton<Magnetizer>
    {
        /// <summary>
        /// Inspector-edited tuning for one character. m_enabled decides whether a dash may make the
        /// setup Active and whether GetName reports it. Active is runtime-only state.
        /// </summary>
        [Serializable]
        public class MagnetizerCharacterSetup
        {
            public CharacterDefines.Type m_character;

            public Magnetizer.MagneticObject m_magneticObjects;

            public bool m_enabled = true;

            public float m_atractionTimeToReachCharacter = 0.5f;

            public float m_atractionDistance = 15f;

            public string m_abilityNameStringID = string.Empty;

            public string m_abilityName = string.Empty;

            public bool Active
            {
                get
                {
                    return this.m_active;
                }
                set
                {
                    this.m_active = value;
                }
            }

            private bool m_active { get; set; }
         
        }

        /// <summary>
        /// Uses the setup of the team's current character and returns its time to reach, or 1
        /// second when no setup matches.
        /// </summary>
        public float GetAttractionTime(CharacterDefines.Type characterType)
        {
            int id = -1;
            if (this.GetCurrentCharacterSetupID(ref id))
            {
                return this.m_characterSetups[id].m_atractionTimeToReachCharacter;
            }
            return 1f;
        }

        public void UpdateStrings(HLLanguageStrings languageStrings)
        {
            for (int i = 0; i < this.m_characterSetups.Length; i++)
            {
                // Each string ID must be a LanguageStringIdentifier member name. Enum.Parse throws
                // on an empty or unknown ID, which stops the loop partway.
                LanguageStringIdentifier @string = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), this.m_characterSetups[i].m_abilityNameStringID);
                this.m_characterSetups[i].m_abilityName = languageStrings.GetString(@string);
            }
        }

        private void Start()
        {
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("EndRunning", this);
            HLEventDispatch.RegisterInterest("OnDashActivated", this);
            HLEventDispatch.RegisterInterest("OnDashEnded", this);
            HLEventDispatch.RegisterInterest("EnterTunnel", this);
            HLEventDispatch.RegisterInterest("ExitTunnel", this);
            HLEventDispatch.RegisterInterest("OnMagnetActivated", this);
            HLEventDispatch.RegisterInterest("OnMagnetEnded", this);
            HLEventDispatch.RegisterInterest("OnRevive", this);
        }

        private void Update()
        {
            if (MonoSingleton<Team>.Instance == null)
            {
                return;
            }
            // The two pulls are independent. When the powerup and the ability are both on, both
            // calls run in the same frame, each with its own distance, time and object filter.
            if (this.m_activeAsPowerup)
            {
                RingStreak.MagnetizeRingsAtDistanceFromCharacter(MonoSingleton<Team>.Instance.CurrentCharacter.CurrentPosition, this.m_magnetDistance, this.m_magnetTimeToReach, this.m_magnetizerMagneticObjects);
            }
            int magneticSetupID = -1;
            if (this.GetCurrentCharacterSetupID(ref magneticSetupID) && this.m_characterSetups[magneticSetupID].Active)
            {
                RingStreak.MagnetizeRingsAtDistanceFromCharacter(MonoSingleton<Team>.Instance.CurrentCharacter.CurrentPosition, this.m_characterSetups[magneticSetupID].m_atractionDistance, this.m_characterSetups[magneticSetupID].m_atractionTimeToReachCharacter, this.m_characterSetups[magneticSetupID].m_magneticObjects);
            }
        }

        /// <summary>
        /// Returns the first setup whose character matches the current team character, so a
        /// duplicate entry is never reached. charID is written only on a match.
        /// </summary>
        private bool GetCurrentCharacterSetupID(ref int charID)
        {
            for (int i = 0; i < this.m_characterSetups.Length; i++)
            {
                if (this.m_characterSetups[i].m_character == MonoSingleton<Team>.Instance.CurrentCharacterType)
                {
                    charID = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Run start clears both sources so no pull carries over from an earlier run.
        /// </summary>
        private void Event_StartRunning()
        {
            int id = -1;
            if (this.GetCurrentCharacterSetupID(ref id))
            {
                this.m_characterSetups[id].Active = false;
            }
            this.m_activeAsPowerup = false;
        }

        private void Event_EndRunning(PlayerStateWriter writer, string reason)
        {
            int id = -1;
            if (this.GetCurrentCharacterSetupID(ref id))
            {
                this.m_characterSetups[id].Active = false;
            }
            this.m_activeAsPowerup = false;
        }

        private void Event_OnRevive()
        {
            // Revive clears state the same way as run end.
            this.Event_EndRunning(null, string.Empty);
        }

        /// <summary>
        /// A disabled setup is forced inactive rather than left as it was.
        /// </summary>
        private void Event_OnDashActivated()
        {
            int id = -1;
            if (this.GetCurrentCharacterSetupID(ref id))
            {
                if (this.m_characterSetups[id].m_enabled)
                {
                    this.m_characterSetups[id].Active = true;
                }
                else
                {
                    this.m_characterSetups[id].Active = false;
                }
            }
        }

        private void Event_OnDashEnded()
        {
            int id = -1;
            if (this.GetCurrentCharacterSetupID(ref id))
            {
                this.m_characterSetups[id].Active = false;
            }
        }

        /// <summary>
        /// A tunnel pauses the dash ability through the dash-end path. On exit, the ability resumes
        /// only if the dash is still going.
        /// </summary>
        private void Event_EnterTunnel()
        {
            if (MonoSingleton<Dashing>.Instance.IsDashing)
            {
                this.Event_OnDashEnded();
            }
        }

        private void Event_ExitTunnel()
        {
            if (MonoSingleton<Dashing>.Instance.IsDashing)
            {
                this.Event_OnDashActivated();
            }
        }

        private void Event_OnMagnetActivated(MagneticObject magnetType)
        {
            // The filter from the event stays stored after the magnet ends, because ending only
            // clears the flag.
            this.m_activeAsPowerup = true;
            this.m_magnetizerMagneticObjects = magnetType;
        }

        private void Event_OnMagnetEnded()
        {
            this.m_activeAsPowerup = false;
        }

        /// <summary>
        /// Matches the given character, not the current one, and skips disabled setups. It reads
        /// the string ID through HLLanguage.Strings instead of the cached m_abilityName, and name
        /// is written only on success.
        /// </summary>
        public bool GetName(CharacterDefines.Type character, ref string name)
        {
            for (int i = 0; i < this.m_characterSetups.Length; i++)
            {
                if (this.m_characterSetups[i].m_character == character && this.m_characterSetups[i].m_enabled)
                {
                    name = HLLanguage.Strings.GetString(this.m_characterSetups[i].m_abilityNameStringID);
                    return true;
                }
            }
            return false;
        }

        [SerializeField]
        private Magnetizer.MagnetizerCharacterSetup[] m_characterSetups;

        private bool m_activeAsPowerup;

        private Magnetizer.MagneticObject m_magnetizerMagneticObjects = Magnetizer.MagneticObject.Rings;

        /// <summary>
        /// Pull range and time to reach for the powerup, used in place of the character's values
        /// while the powerup is active.
        /// </summary>
        [SerializeField]
        private float m_magnetDistance = 15f;

        [SerializeField]
        private float m_magnetTimeToReach = 0.5f;

        public enum MagneticObject
        {
            Rings,
            All
        }
    }
}
