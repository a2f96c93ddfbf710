/*
 * Describes one mission goal set up in the Unity inspector: a sortable key, an icon, a localized
 * info string and the source of its progress value. GetProgress reads the current value from the
 * PlayerStats singleton when m_usePlayerStat is set. Otherwise it reads from the Scoring or Combo
 * singleton, chosen by m_type. GetStartingProgress supplies the baseline value for the same
 * criteria, and IsPeakCriteria flags combo length as the only peak type.
 */
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Gameplay;
using System;
using UnityEngine;

namespace SonicDash.Missions
{
    [Serializable]
    public class MissionCriteria : IComparable<MissionCriteria>
    {
        [SerializeField]
        private string m_key;

        [SerializeField]
        private Sprite m_image;

        [SerializeField]
        private LanguageStringIdentifier m_infoText;

        public string InfoText
        {
            get
            {
                // With no string table loaded the text is null rather than the identifier, so
                // callers must allow for a null result.
                if (HLLanguage.Strings != null)
                {
                    return HLLanguage.Strings.GetString(m_infoText);
                }

                return null;
            }
        }

        [SerializeField]
        private CriteriaType m_type;

        public MissionCriteria(string keyValue)
        {
            m_key = keyValue;
        }

        // Criteria type for tracking stats from PlayerStats singleton.
        [SerializeField]
        private PlayerStats.Stat m_playerStat = PlayerStats.Stat.DistanceRun_Run;
        /// <summary>
        /// This defaults to true, so a newly created criteria reports m_playerStat (distance run
        /// unless changed) and ignores m_type until the flag is cleared.
        /// </summary>
        [SerializeField]
        private bool m_usePlayerStat = true;

        public enum CriteriaType
        {
            CriteriaDistance,
            CriteriaCollectRings,
            CriteriaBankRings,
            CriteriaScore,
            CriteriaDestroyEnemy,
            CriteriaDestroyBee,
            CriteriaDestroyCrab,
            CriteriaDestroyMotoBug,
            CriteriaUseDash,
            CriteriaDashDistance,
            CriteriaUseRevive,
            CriteriaChangeLanes,
            CriteriaSwapCharacters,
            CriteriaUseSprite,
            CriteriaUseConsumableSprite,
            CriteriaUseDurableSprite,
            CriteriaJump,
            CriteriaJumpObstacle,
            CriteriaJumpEnemy,
            CriteriaRoll,
            CriteriaRollDistance,
            CriteriaDropRings,
            CriteriaUsedSpring,
            CriteriaCollectOrbs,
            CriteriaUsedPowerup,
            CriteriaUsedDashpad,
            CriteriaEnteredHoop,
            CriteriaComboLength,
            CriteriaUseEnerbeam,
            CriteriaEnerbeamDistance,
            CriteriaRailDistance,
            CriteriaNearMiss,
            CriteriaSmashObjectsDuringDash,
            CriteriaUseMagnet,
            CriteriaUseX2Multiplier,
            CriteriaUseShield,
            CriteriaCollectRingsWithMagnet,
            CriteriaAvoidDamageDistance,
            CriteriaUseEvolvedSprite
        };

        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        public Sprite Image
        {
            get { return m_image; }
            set { m_image = value; }
        }

        public LanguageStringIdentifier InfoStringId
        {
            get { return m_infoText; }
            set { m_infoText = value; }
        }

        public CriteriaType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public PlayerStats.Stat PlayerStat
        {
            get { return m_playerStat; }
            set { m_playerStat = value; }
        }

        public bool UsePlayerStat
        {
            get { return m_usePlayerStat; }
            set { m_usePlayerStat = value; }
        }

        /// <summary>
        /// Orders criteria by key string alone, so two criteria with equal keys compare as 0
        /// whatever their type.
        /// </summary>
        public int CompareTo(MissionCriteria compare)
        {
            return m_key.CompareTo(compare.m_key);
        }

        public long GetProgress()
        {
            // The player stat path takes priority over m_type, so a criteria with this flag set
            // and type CriteriaScore still returns the chosen stat, not the score.
            if (m_usePlayerStat)
            {
                return MonoSingleton<PlayerStats>.Instance.GetStat(m_playerStat);
            }

            switch (m_type)
            {
                case CriteriaType.CriteriaScore:
                    return MonoSingleton<Scoring>.Instance.GetTotalScore();
                case CriteriaType.CriteriaComboLength:
                    return MonoSingleton<Combo>.Instance.ComboCount;
                // Only score and combo length have their own source, so any other type without the
                // player stat flag always reports 0 progress.
                default:
                    return 0;
            }
        }

        // Some stats save don't require a reference to a starting value, so starting progress is set manually to avoid uploading duplicate data
        public long GetStartingProgress()
        {
            // Score and combo length start from 0 even when m_usePlayerStat is set. Every other
            // type takes its current progress as the baseline; for example, a distance stat
            // reading 350 at this call also starts at 350.
            switch (m_type)
            {
                case CriteriaType.CriteriaScore:
                    return 0;
                case CriteriaType.CriteriaComboLength:
                    return 0;
                default:
                    return GetProgress();
            }
        }

        /// <summary>
        /// True only for combo length; every other type, including score, returns false.
        /// </summary>
        public bool IsPeakCriteria()
        {
            switch (m_type)
            {
                case CriteriaType.CriteriaComboLength:
                    return true;
            }

            return false;
        }
    }
}
