/*
 * Tracks the run's score per team character and keeps player stats up to date. Update builds up
 * frame time and distance while a run is active and no swap is under way. It sends whole
 * milliseconds to stats and whole distance units through AddScore. AddScore and
 * AddSpecificScoreBeforeMultipliers write into the current character's CharacterScore, which
 * applies the score doubler, global, sprite and team upgrade multipliers. The run total is then
 * rebuilt as the sum over all characters, and the change is shown and raised through OnScoreAdded.
 * The Event_ methods match the events registered in OnEnable and Start: they reset state at run
 * start, add characters after swaps, bank held rings, and record a best score at run end.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Constants;
using SonicDash.Utils;
using SonicDash.Player;

namespace SonicDash.Gameplay
{
    public class Scoring : MonoSingleton<Scoring>
    {
        /// <summary>
        /// Each value is used as an array index into m_baseScoreValues and into every
        /// CharacterScore's arrays, so the order and count of members set those arrays' layout.
        /// </summary>
        public enum ScoreCriteria
        {
            DistanceCovered,
            RingsCollected,
            OrbsCollected,
            EnemiesDestroyed,
            ObstacleDestroyed,
            DashPadHit,
            SpringHit,
            NearMiss,
            Combo,
            Hoop
        }

        const string BestScoreProperty = "Best_Score";
        const string ExperiencePointsProperty = "Experience_Points";
        
        // Scoring data
        public event Action<Scoring.ScoreCriteria, float, int> OnScoreAdded = delegate {};
        /// <summary>
        /// Set only to zero at run start or to the integer sum of character scores in
        /// RecalculateCurrentScore.
        /// </summary>
        float m_currentScore = 0.0f;
        /// <summary>
        /// Seconds and distance not yet flushed are carried between frames, so fractional
        /// remainders still count.
        /// </summary>
        float m_pendingTime = 0.0f;
        float m_pendingDistance = 0.0f;
        /// <summary>
        /// Points per unit for each criterion, indexed by criterion; if the serialized array is
        /// shorter than the enum, GetBaseScoreValue falls back to 1.
        /// </summary>
        [SerializeField]
        float[] m_baseScoreValues = new float[EnumUtilities.GetCount<ScoreCriteria>()];

        public bool NewBestScore { get; private set; }
        public int PreviousBestScore { get; private set; }
        /// <summary>
        /// Rings collected since the last bank, after the ring multiplier and truncated to whole
        /// rings.
        /// </summary>
        public int CurrentHeldRings { get; private set; }
        
        bool m_swapping = false;
        /// <summary>
        /// Update scores only while m_running is true and m_swapping is false.
        /// </summary>
        bool m_running = false;
        /// <summary>
        /// Cleared at run start and refilled with one zeroed entry for the starting character.
        /// </summary>
        Dictionary<CharacterDefines.Type, CharacterScore> m_preRunCharacterScores = new Dictionary<CharacterDefines.Type, CharacterScore>();
        /// <summary>
        /// One entry per character type that has run this run; entries are added at run start and
        /// after each swap.
        /// </summary>
        Dictionary<CharacterDefines.Type, CharacterScore> m_characterScores = new Dictionary<CharacterDefines.Type, CharacterScore>();

        public void ResetCurrentHeldRings()
        {
            CurrentHeldRings = 0;
        }
        
        public int GetTotalScore()
        {
            return (int)m_currentScore;
        }

        /// <summary>
        /// Characters that have not run this run score 0.
        /// </summary>
        public int GetCharacterScore(CharacterDefines.Type character)
        {
            if (m_characterScores.ContainsKey(character))
                return m_characterScores[character].TotalScore();
            else
                return 0;

        }
        public int GetCharacterScoreComponent(CharacterDefines.Type character, ScoreCriteria criteria)
        {
            if (m_characterScores.ContainsKey(character))
                return m_characterScores[character].GetScore(criteria);
            else
                return 0;
        }

        /// <summary>
        /// Uses the caller's per-unit value instead of the base value. Returns the change in the
        /// integer total, which can be 0: a criterion at 10.4 plus 0.4 reaches 10.8 but still
        /// floors to 10. The current character must already have an entry in m_characterScores, or
        /// the indexer throws.
        /// </summary>
        public int AddSpecificScoreBeforeMultipliers(ScoreCriteria criteria, float quantity, float scorePerQuantityUnit)
        {
            int before = (int)m_currentScore;

            m_characterScores[Team.Instance.CurrentCharacterType].AddSpecific(criteria, quantity, scorePerQuantityUnit);
            RecalculateCurrentScore();

            int dif = (int)m_currentScore - before;

            FloatingScoreManager.Instance.ShowScore(dif, criteria);

            OnScoreAdded(criteria, quantity, dif);

            return dif;
        }
        
        public void AddScore(ScoreCriteria criteria, float quantity)
        {
            switch (criteria)
            {
                // Rings are scaled by the equipped ring multiplier first. For 1 ring at 1.5, the
                // score uses 1.5, while held rings and the stat each grow by the truncated 1.
                case ScoreCriteria.RingsCollected:
                    float ringMultiplier = 1.0f;
                    SpriteInstance inst;
                    RingMultiplierBehaviour ringMulitplierBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<RingMultiplierBehaviour>(out inst);
                    if (ringMulitplierBehaviour)
                        ringMultiplier = ringMulitplierBehaviour.GetMultiplier(inst);
                    quantity *= ringMultiplier;

                    CurrentHeldRings += (int)quantity;
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsCollected, (long)quantity);
                    break;

                case ScoreCriteria.OrbsCollected:
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.OrbsCollected, (long)quantity);
                    break;
            }

            // The difference is taken on the integer totals, so only whole points crossed by this
            // event are shown and reported.
            int before = (int)m_currentScore;

            m_characterScores[Team.Instance.CurrentCharacterType].Add(criteria, quantity);
            RecalculateCurrentScore();

            int dif = (int)m_currentScore - before;

            FloatingScoreManager.Instance.ShowScore(dif, criteria);

            OnScoreAdded(criteria, quantity, dif);
        }

        public int BestScore()
        {
            return PlayerState.Instance.BestScore;
        }

        // Helpers
        public float GetBaseScoreValue(ScoreCriteria criteria)
        {
            int castCriteria = (int)criteria;
            // Out-of-range indices give a neutral 1 instead of throwing.
            if (castCriteria < m_baseScoreValues.Length)
            {
                return m_baseScoreValues[castCriteria];
            }

            return 1.0f;
        }
        
        public float TeamScoreMultiplier()
        {
            return 1;
        }

        protected void OnEnable()
        {
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("EndRunning", this, HLEventDispatch.Priority.Highest);
            HLEventDispatch.RegisterInterest("StartTeamSwap", this);
            HLEventDispatch.RegisterInterest("EndTeamSwap", this);
            HLEventDispatch.RegisterInterest("StartBankRings", this);
            HLEventDispatch.RegisterInterest("ExitTunnel", this, HLEventDispatch.Priority.High);
        }

        protected void Update()
        {
            Team team = Team.Instance;

            // Nothing builds up while not running, mid-swap, without a character or segment, or on
            // a segment that suppresses scoring.
            if (!m_running || m_swapping || team == null || team.CurrentCharacter == null ||
                team.CurrentCharacter.CurrentSegment == null || team.CurrentCharacter.CurrentSegment.SuppressScoring)
            {
                return;
            }

            // Despite its name, this holds the distance covered this frame: speed times the
            // movement multiplier times the frame time.
            float currentSpeed = Team.Instance.CurrentCharacter.TrackRunner.CurrentSpeed * Team.Instance.CurrentCharacter.MainTrackMovementController.SpeedMultiplier * Time.deltaTime;
        
            // Score based on time
            m_pendingTime += Time.deltaTime;
            // Flushes only once at least a millisecond is pending. For example, 0.0237 s adds 23
            // ms to the stat and keeps 0.0007 s.
            if (m_pendingTime > 0.001)
            {
                int timeMs = Mathf.FloorToInt(m_pendingTime * 1000.0f);

                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.TimeRun, timeMs);

                m_pendingTime -= timeMs / 1000.0f;
            }

            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.FramesDrawnRunning, 1);

            // Score based on distance
            m_pendingDistance += currentSpeed;
            // Only whole units are scored. For example, 2.6 pending scores 2 and keeps 0.6;
            // exactly 1.0 waits for the next frame.
            if (m_pendingDistance > 1.0f)
            {
                int distance = Mathf.FloorToInt(m_pendingDistance);
                AddScore(ScoreCriteria.DistanceCovered, distance);

                // Rail distance is split by track type, and enerbeam distance counts only when not
                // on rails.
                if (Team.Instance.CurrentCharacter.isOnRails())
                {
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RailGrindDistance, distance);

                    if (Team.Instance.CurrentCharacter.CurrentTrack.TrackType == Track.Track.Type.Rails)
                    {
                        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RailGrindDistanceRails, distance);
                    }
                    else
                    {
                        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RailGrindDistanceGround, distance);   
                    }

                }
                else if (Team.Instance.CurrentCharacter.isOnEnerbeam())
                {
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.EnerbeamDistance, distance);
                }

                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, distance);

                // Dashing takes precedence, so distance covered while rolling and dashing counts
                // only as dash distance.
                if (Dashing.Instance.IsDashing)
                {
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DashDistance, distance);
                }
                else if (Team.Instance.CurrentCharacter.MainTrackMovementController.IsRolling)
                {
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RollDistance, distance);
                }

                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DamageAvoidedDistance, distance);

                m_pendingDistance -= distance;
            }
        }

        protected virtual void Start()
        {
            HLEventDispatch.RegisterInterest( "PlayerStateCreated", this, HLEventDispatch.Priority.Highest);
        }

        private void RecalculateCurrentScore()
        {
            int total = 0;
            // Each character's total is already the sum of floored per-criterion values, so
            // fractions are dropped per criterion before summing.
            foreach (CharacterScore charScore in m_characterScores.Values)
            {
                total += charScore.TotalScore();
            }

            m_currentScore = total;
        }

        /// <summary>
        /// Per-character accumulators holding raw event amounts and weighted point values for each
        /// criterion.
        /// </summary>
        public class CharacterScore
        {
            /// <summary>
            /// The character argument is not stored; every array starts at zero.
            /// </summary>
            public CharacterScore(Character character)
            {
                
            }

            public void AddSpecific(ScoreCriteria criteria, float quantity, float scorePerQuantityUnit)
            {
                m_scoringEventsAmount[(int)criteria] += quantity;
                
                // Combined multiplier is (2 in doubler mode, else 1) times (global multiplier plus
                // sprite extra). For example, doubler on, global 1 and extra 0.5 give 3.
                float multiplier = 1.0f;
                if (Team.Instance.CurrentCharacter.IsInScoreDoublerMode())
                    multiplier *= 2.0f;

                SpriteInstance inst;
                GlobalMultiplierBehaviour globalMultiplierBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<GlobalMultiplierBehaviour>(out inst);
                float extraMultiplier = 0.0f;
                if (globalMultiplierBehaviour != null)
                    extraMultiplier = globalMultiplierBehaviour.GetExtraMultiplier(inst);

                multiplier *= PlayerState.Instance.GlobalMultiplier + extraMultiplier;

                float upgradeMultiplier = 1.0f;
                if (CharacterAbilityLevels.Instance != null)
                {
                    // Each non-empty team slot adds its upgrade multiplier minus 1, so bonuses add
                    // rather than multiply: 1.2 and 1.1 give 1.3.
                    for (int i = 0; i < 3; i++)
                    {
                        CharacterDefines.Type type = Team.Instance.GetCharacterType(i);
                        upgradeMultiplier += type == CharacterDefines.Type.None ? 0.0f : (CharacterAbilityLevels.Instance.GetUpgradableMultiplier(type, criteria) - 1.0f);
                    }

                }

                // For example, 5 units at 10 points with upgrade 1.3 and multiplier 3 add 195.
                m_scoringEventsValues[(int)criteria] += quantity * scorePerQuantityUnit * upgradeMultiplier * multiplier;
            }

            /// <summary>
            /// Same weighting as AddSpecific, but the per-unit value comes from the base score
            /// table.
            /// </summary>
            public void Add(ScoreCriteria criteria, float quantity)
            {
                m_scoringEventsAmount[(int)criteria] += quantity;
                
                float multiplier = 1.0f;
                if (Team.Instance.CurrentCharacter.IsInScoreDoublerMode())
                    multiplier *= 2.0f;

                SpriteInstance inst;
                GlobalMultiplierBehaviour globalMultiplierBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<GlobalMultiplierBehaviour>(out inst);
                float extraMultiplier = 0.0f;
                if (globalMultiplierBehaviour != null)
                    extraMultiplier = globalMultiplierBehaviour.GetExtraMultiplier(inst);

                multiplier *= PlayerState.Instance.GlobalMultiplier + extraMultiplier;

                float upgradeMultiplier = 1.0f;
                if (CharacterAbilityLevels.Instance != null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        CharacterDefines.Type type = Team.Instance.GetCharacterType(i);
                        upgradeMultiplier += type == CharacterDefines.Type.None ? 0.0f : (CharacterAbilityLevels.Instance.GetUpgradableMultiplier(type, criteria) - 1.0f);
                    }
                }

                m_scoringEventsValues[(int)criteria] += quantity * Scoring.Instance.GetBaseScoreValue(criteria) * upgradeMultiplier * multiplier;
            }

            public int GetScoringEventsAmount(ScoreCriteria criteria)
            {
                // Amounts are rounded to the nearest integer, while scores are floored.
                return Mathf.RoundToInt(m_scoringEventsAmount[(int)criteria]);
            }

            public void ResetScore(ScoreCriteria criteria)
            {
                m_scoringEventsAmount[(int)criteria] = 0.0f;
                m_scoringEventsValues[(int)criteria] = 0.0f;
            }

            public int GetScore(ScoreCriteria criteria)
            {
                return Mathf.FloorToInt(m_scoringEventsValues[(int)criteria]);
            }

            public int TotalScore()
            {
                int total = 0;
                // Walks every criterion index, so values on all criteria count toward the total.
                for (int i = 0; i < EnumUtilities.GetCount<ScoreCriteria>(); ++i)
                {
                    total += GetScore((ScoreCriteria)i);
                }

                return total;
            }

            float[] m_scoringEventsAmount = new float[EnumUtilities.GetCount<ScoreCriteria>()];
            float[] m_scoringEventsValues = new float[EnumUtilities.GetCount<ScoreCriteria>()];
        }

        private void BankRings()
        {
            // Banks all held rings and leaves CurrentHeldRings at 0.
            BankRingsAmount(CurrentHeldRings);
        }

        public void BankRingsAmount(int amount)
        {
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsBanked, amount);
            ResetCurrentHeldRings();
        }

        void Event_StartRunning()
        {
            m_running = true;
            m_currentScore = 0;
            m_pendingDistance = 0;
            m_pendingTime = 0;
            // Clearing removes the previous run's totals; AddCurrentCharacter must follow before
            // any score is added.
            m_characterScores.Clear();
            // Captured at start so it holds the pre-run best even when no new best is set.
            PreviousBestScore = PlayerState.Instance.BestScore;

            AddCurrentCharacter();
            PreRunSnapshotCurrentCharacter();
            
            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_floating_score);
        }

        void Event_EndRunning(PlayerStateWriter writer, string reason)
        {
            // Held rings are banked before the reward quantity is read from the run's banked-rings
            // stat.
            BankRings();

            m_running = false;
            Vendor.RewardContext reward = new Vendor.RewardContext("GoldRing");
            reward.Quantity = (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run);
            Vendor.Instance.RewardContent(reward, writer, null, "GoldRingsCollected");

            int totalScore = GetTotalScore();
            // A strict comparison, so equalling the best is not a new best.
            NewBestScore = totalScore > PlayerState.Instance.BestScore;
            if (NewBestScore)
            {
                PreviousBestScore = PlayerState.Instance.BestScore;
                writer.PlayerState.SetBestScore(totalScore);
            }
        }

        void Event_ExitTunnel()
        {
            Analytics.Telemetry.A7_RunStageEnd(false);

            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.Stages, 1);
        }

        void Event_StartTeamSwap()
        {
            m_swapping = true;
        }

        void Event_EndTeamSwap()
        {
            m_swapping = false;
            AddCurrentCharacter();
        }

        void Event_StartBankRings()
        {
            if (CurrentHeldRings != 0)
            {
                // The animation shows at most 30 rings, but every held ring is banked.
                Team.Instance.CurrentCharacter.AnimationController.BankRings(CurrentHeldRings > 30 ? 30 : CurrentHeldRings);
                OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_ringsbanked);
            }
            // Runs even with zero held rings, which adds 0 to the stat.
            BankRings();
        }

        private void AddCurrentCharacter()
        {
            CharacterScore scoring;
            bool contains = m_characterScores.TryGetValue(Team.Instance.CurrentCharacterType, out scoring);
            // An existing entry is kept, so a character returning after a swap keeps building on
            // its earlier score.
            if (!contains)
                m_characterScores[Team.Instance.CurrentCharacterType] = new CharacterScore(Team.Instance.CurrentCharacter);
        }

        private void PreRunSnapshotCurrentCharacter()
        {
            m_preRunCharacterScores.Clear();
            CharacterScore scoring;
            // The map was just cleared, so this lookup always misses and a fresh zeroed entry is
            // stored.
            bool contains = m_preRunCharacterScores.TryGetValue(Team.Instance.CurrentCharacterType, out scoring);
            if (!contains)
                m_preRunCharacterScores[Team.Instance.CurrentCharacterType] = new CharacterScore(Team.Instance.CurrentCharacter);
        }

        void Event_PlayerStateCreated(PlayerStateWriter writer)
        {
            // A newly created player state starts with a global multiplier of 1, which feeds the
            // multiplier in CharacterScore.
            writer.PlayerState.SetGlobalMultiplier(1.0f);
        }
    }
}
