/*
 * Tracks one configurable achievement. On Start it registers with HLEventDispatch for the single
 * event string that matches its type. The Event_ method whose name matches that string turns
 * PlayerStats or PlayerState data into a completion percentage. AwardAchievement clamps the
 * percentage, reports it to SLPluginSocial at once and keeps it as pending. LateUpdate later saves
 * it into PlayerState.AchievementProgress through a PlayerStateWriter, but only while no run is in
 * progress. Progress and Unlocked read that saved value, so a new award does not show there until
 * the write happens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;

namespace SonicDash
{
    public class Achievement : MonoBehaviour
    {
        /// <summary>
        /// Returns the Google Play id, while AwardAchievement reports with m_AchievementID.
        /// </summary>
        public string AchievementID { get { return m_AchievementID_Google; } }
        public AchievementType AType { get { return m_Type; } }
        public int Target { get { return m_NumericalTarget; } }
        public bool Partial { get { return m_Partial; } }
        public bool Maximum { get { return m_Maximum; } }
        public string Title
        {
            get
            {
                // The string is looked up on every read rather than cached, so a changed id from
                // SetTitleStringId takes effect at the next read.
                return HLLanguage.Strings.GetString(m_titleStringId);
            }
        }
        public string Info
        {
            get
            {
                return HLLanguage.Strings.GetString(m_infoStringId);
            }
        }
        public void SetTitleStringId(LanguageStringIdentifier titleId)
        {
            m_titleStringId = titleId;
        }
        public void SetInfoStringId(LanguageStringIdentifier infoId)
        {
            m_infoStringId = infoId;
        }
        public float Progress
        {
            get
            {
                float achievementCompleted = 0;
                // Progress is keyed by the GameObject name, not by either achievement id. A
                // missing entry leaves TryGetValue's default of 0. It needs PlayerState.Instance
                // to have been set by PlayerState.Submit.
                PlayerState.Instance.AchievementProgress.TryGetValue(this.name, out achievementCompleted);
                return achievementCompleted;
            }
        }
        public bool Unlocked
        {
            get
            {
                // AwardAchievement clamps to 100, so 100 is both the highest stored value and the
                // threshold.
                return Progress >= 100;
            }
        }
        public Sprite Image { get { return (m_Image != null) ? m_Image : null; } }

        /// <summary>
        /// Start maps each value to exactly one dispatch event; IncreaseRanking and
        /// ReachRankingLevel share the rank-changed event.
        /// </summary>
        public enum AchievementType
        {
            UnlockCharacter,
            UpgradeCharacter,
            UnlockSprite,
            EvolveSprite,
            PlayEvent,
            IncreaseRanking,
            ReachRankingLevel,
            ReachXPLevel,
            CompleteMission
        }

        /// <summary>
        /// All nine types have a case, so every achievement listens to exactly one event.
        /// Registration happens once, when the component starts.
        /// </summary>
        private void Start()
        {
            switch(m_Type)
            {
                case AchievementType.UnlockCharacter:
                    HLEventDispatch.RegisterInterest("OnUnlockCharacter", this);
                    break;

                case AchievementType.UpgradeCharacter:
                    HLEventDispatch.RegisterInterest("OnUpgradeCharacter", this);
                    break;

                case AchievementType.UnlockSprite:
                    HLEventDispatch.RegisterInterest("OnUnlockSprite", this);
                    break;

                case AchievementType.EvolveSprite:
                    HLEventDispatch.RegisterInterest("OnEvolveSprite", this);
                    break;


                case AchievementType.PlayEvent:
                    HLEventDispatch.RegisterInterest("OnEventCompleted", this);
                    break;

                case AchievementType.IncreaseRanking:
                case AchievementType.ReachRankingLevel:
                    HLEventDispatch.RegisterInterest("EventPlayerRankChanged", this);
                    break;
                case AchievementType.ReachXPLevel:
                    HLEventDispatch.RegisterInterest("OnIncreaseXPLevel", this);
                    break;
                case AchievementType.CompleteMission:
                    HLEventDispatch.RegisterInterest("OnMissionCompleted", this);
                    break;
            }
        }

        private void LateUpdate()
        {
            // Saving waits until no run is in progress. Several awards before the flush overwrite
            // m_pendingCompletion, so only the latest value is saved.
            if (m_dirty && !MonoSingleton<GameFlow>.Instance.RunInProgress)
            {
                // Disposing the writer at the end of the using block posts the transaction.
                using (PlayerStateWriter writer = new PlayerStateWriter("Achievement progress"))
                {
                    writer.PlayerState.SetAchievementProgress(this.name, m_pendingCompletion);
                }
                m_dirty = false;
                m_pendingCompletion = 0;
            }
        }

        /// <summary>
        /// The default of 100 means full completion. Example: Target 5 with 7 characters unlocked
        /// gives 140, which is clamped to 100. The value is reported immediately but saved later,
        /// in LateUpdate.
        /// </summary>
        private void AwardAchievement(float percentComplete = 100)
        {
            percentComplete = Mathf.Clamp(percentComplete, 0, 100);
            SLPluginSocial.ReportAchievement(m_AchievementID, percentComplete);
            m_dirty = true;
            m_pendingCompletion = percentComplete;
        }

        /// <summary>
        /// Counts how many of the four event categories have been played at least once. Example:
        /// daily and ranking played, the others not, gives current 2 and total 4.
        /// </summary>
        private void Helper_CountCompletedEventTypes(out int current, out int total)
        {
            PlayerStats.Stat[] stats = new PlayerStats.Stat[]
            {
                PlayerStats.Stat.DailyEventPlayed_TotalProfile,
                PlayerStats.Stat.ProgressEventPlayed_TotalProfile,
                PlayerStats.Stat.GlobalEventPlayed_TotalProfile,
                PlayerStats.Stat.RankingEventPlayed_TotalProfile,
            };

            current = 0;
            total = stats.Length;

            foreach (PlayerStats.Stat type in stats)
            {
                long playcount = MonoSingleton<PlayerStats>.Instance.GetStat(type);
                if (playcount > 0)
                    current++;
            }
        }

        /// <summary>
        /// Inactive achievements ignore the event. A Target of 0 grants full completion on the
        /// first unlock.
        /// </summary>
        public void Event_OnUnlockCharacter(PlayerStateWriter writer)
        {
            if (gameObject.activeInHierarchy && AType == AchievementType.UnlockCharacter)
            {
                if (Target == 0x0)
                {
                    AwardAchievement();
                }
                else
                {
                    long charactersUnlocked = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CharactersUnlocked_TotalProfile);
                    // Example: 3 characters unlocked with Target 5 gives 3 * 100 / 5 = 60 percent.
                    AwardAchievement((charactersUnlocked * 100f) / Target);
                }
            }
        }

        public void Event_OnUpgradeCharacter()
        {
            if (gameObject.activeInHierarchy && AType == AchievementType.UpgradeCharacter)
            {
                if (Target == 0x0)
                {
                    AwardAchievement();
                }
                else
                {
                    long charactersFullyUpgraded = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CharactersFullyUpgraded_TotalProfile);
                    AwardAchievement((charactersFullyUpgraded * 100f) / Target);
                }
            }
        }

        public void Event_OnUnlockSprite()
        {
            if (gameObject.activeInHierarchy && AType == AchievementType.UnlockSprite)
            {
                if (Target == 0x0)
                {
                    AwardAchievement();
                }
                else
                {
                    long spritesUnlocked = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.SpritesUnlocked_TotalProfile);
                    AwardAchievement((spritesUnlocked * 100f) / Target);
                }
            }
        }

        /// <summary>
        /// With Partial set, any single evolution grants 100. Otherwise the count of fully evolved
        /// sprites is measured against Target, or full completion is granted when Target is 0.
        /// </summary>
        public void Event_OnEvolveSprite()
        {
            if (gameObject.activeInHierarchy && AType == AchievementType.EvolveSprite)
            {
                bool basicEvolutionAchieved = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.SpritesEvolved_TotalProfile) > 0;
                long spritesFullyEvolved = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.SpritesFullyEvolved_TotalProfile);

                if (Partial)
                {
                    if (basicEvolutionAchieved)
                    {
                        AwardAchievement();
                    }
                }
                else
                {
                    if (Target == 0x0)
                    {
                        AwardAchievement();
                    }
                    else
                    {
                        AwardAchievement((spritesFullyEvolved * 100f) / Target);
                    }
                }
            }
        }

        public void Event_OnEventCompleted()
        {
            if (gameObject.activeInHierarchy && AType == AchievementType.PlayEvent)
            {
                // Maximum replaces Target with the four tracked event categories. Example: Maximum
                // set and 2 categories played gives 50. Target 0 with Maximum still divides by 4.
                if (Target == 0 && !Maximum)
                {
                    AwardAchievement();
                }
                else
                {
                    int current = 0;
                    int total = 0;
                    Helper_CountCompletedEventTypes(out current, out total);

                    int targetTotal = Maximum ? total : Target;
                    AwardAchievement((current * 100f) / targetTotal);
                }
            }
        }

        /// <summary>
        /// No type check here because two types share this event. Types other than the two ranking
        /// ones pass through with no effect.
        /// </summary>
        public void Event_EventPlayerRankChanged()
        {
            if(gameObject.activeInHierarchy)
            {
                int playerRank = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank;

                // Any non-zero rank counts as having ranked.
                if (AType == AchievementType.IncreaseRanking && playerRank != 0)
                {
                    AwardAchievement();
                }

                // The rank must equal Target exactly; passing over the target rank in one change
                // does not award.
                if (AType == AchievementType.ReachRankingLevel && Target > 0 && playerRank == Target)
                {
                    AwardAchievement();
                }
            }
        }

        public void Event_OnIncreaseXPLevel()
        {
            if(gameObject.activeInHierarchy && AType == AchievementType.ReachXPLevel && Target > 0)
            {
                long xpLevel = PlayerState.Instance.XPLevel;
                // One is added to the stored level before dividing. Example: XPLevel 9 with Target
                // 20 gives 10 * 100 / 20 = 50. The Target > 0 guard keeps the division defined.
                AwardAchievement(((xpLevel + 1) * 100f) / Target);
            }
        }

        public void Event_OnMissionCompleted(SonicDash.Missions.Mission mission)
        {
            if(gameObject.activeInHierarchy && AType == AchievementType.CompleteMission)
            {
                if (Target == 0)
                {
                    AwardAchievement();
                }
                else
                {
                    // Progress comes from the lifetime mission count, not from the mission passed
                    // in.
                    long missionsCompleted = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile);
                    AwardAchievement((missionsCompleted * 100f) / Target);
                }
            }
        }

        [SerializeField]
        private string m_AchievementID = string.Empty; // this is the id that the native achievement system uses
        [SerializeField]
        private string m_AchievementID_Google = string.Empty; // this is the id that google play achievements use
        [SerializeField]
        private AchievementType m_Type;
        [SerializeField]
        private int m_NumericalTarget = 1;
        [SerializeField]
        private bool m_Partial;
        [SerializeField]
        private bool m_Maximum;
        [SerializeField]
        private LanguageStringIdentifier m_titleStringId;
        [SerializeField]
        private LanguageStringIdentifier m_infoStringId;
        [SerializeField]
        private Sprite m_Image;

        /// <summary>
        /// Set by AwardAchievement and cleared by LateUpdate once the pending value is saved.
        /// </summary>
        private bool m_dirty;
        private float m_pendingCompletion;
    }
}
