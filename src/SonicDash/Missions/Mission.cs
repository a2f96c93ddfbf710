/*
 * Tracks a mission's progress toward m_NumericalTarget by reading shared criteria counters found
 * through MissionManager, and reports completion to that manager, player stats and the event
 * dispatcher. StartMission prepares a run: it activates the object, caches Reward components,
 * loads saved progress for multi-run missions and records baseline readings. Update then polls
 * CalculateProgress each frame until the target is met. Progress is the banked m_progress plus the
 * live reading's gain over its baseline, so character swaps and run ends fold live gains into
 * m_progress. StoreProgress saves the total to a chain slot and Award sends rewards to the inbox.
 */
using UnityEngine;
using System;
using Lorsalio.Localisation;
using SonicDash.Constants;
using Lorsalio;
using SonicDash.Inventory;
using SonicDash.FTUE;
using SonicDash.Player;
using SonicDash.Objects;

namespace SonicDash.Missions
{
	public class Mission : MonoBehaviour
    {
        public enum SecondaryCriteriaFunction
        {
            NoSecondaryCriteria, // there is no secondary criteria
            MustBeEqualToSecondaryCriteria // the secondary progress must equal the secondary target, otherwise all progress is reset
        }

        /// <summary>
        /// When not None, progress only accrues while this character is the current one; see
        /// HasValidCharacter.
        /// </summary>
        public CharacterDefines.Type m_RequiredCharacter;
        public int m_NumericalTarget;
        public int m_ID;
		public bool m_IsFTUEMission;
		public PowerUp.Type m_PowerUpType;
		public bool m_IsDLC;
		public bool m_AnyType;
        /// <summary>
        /// Selects which of the two PlayerState progress slots this mission reads in
        /// GetProgressFromPlayerState and writes in StoreProgress.
        /// </summary>
        public bool m_IsChainA = true;
        private bool m_Complete = false;
        private bool m_Skipped = false;
        public bool m_endRunOnCompletion = false;
        public string m_goToFTUEPhaseOnCompletion;
        public bool m_completeGameplayTutorial = false;
        public bool m_completeJunctionTutorial = false;
        /// <summary>
        /// Set after the first StartMission; later starts use a zero baseline instead of capturing
        /// the criteria's starting progress.
        /// </summary>
        private bool m_everActivated = false;
        private SonicDash.Inventory.Reward[] m_rewards; // Rewards are collected from the components on the mission's game object.
        /// <summary>
        /// Captured from the Stages_Run stat at the moment Update detects completion.
        /// </summary>
        private int m_runStageIdx = 0;

        [SerializeField]
        private SonicDash.FTUE.FTUEActionTelemetryEvent m_OnComplete;
        [SerializeField]
        private SonicDash.FTUE.FTUEActionTelemetryEvent m_OnAward;
 
		/// <summary>
		/// Progress banked outside the live criteria reading: saved chain progress for multi-run
		/// missions, gains folded in on character swaps or run ends, the running peak for peak
		/// criteria, or counted power-ups.
		/// </summary>
		private long m_progress;
		/// <summary>
		/// Criteria reading subtracted from the live reading for non-peak criteria, so only gains
		/// after it count; zero for peak criteria.
		/// </summary>
		private long m_primaryProgressAtStart;
        /// <summary>
        /// Secondary counterpart of m_progress, cleared whenever the secondary condition fails.
        /// </summary>
        private long m_secondaryProgress;
       
        private long m_secondaryProgressAtStart;
        
        /// <summary>
        /// Last character seen by this mission; None between runs until StartMission reads it
        /// again.
        /// </summary>
        private CharacterDefines.Type m_currentCharacterType = global::SonicDash.Constants.CharacterDefines.Type.None;

        /// <summary>
        /// Resolved from MissionManager in StartMission by the serialized criteria types; null
        /// before that or when no criteria of that type is found.
        /// </summary>
        private MissionCriteria m_trackingPrimaryCriteria;
        private MissionCriteria m_trackingSecondaryCriteria;

        [SerializeField]
        private MissionCriteria.CriteriaType m_primaryCriteria;
        [SerializeField]
        private MissionCriteria.CriteriaType m_secondaryCriteria;
        [SerializeField]
        private SecondaryCriteriaFunction m_secondaryFunction;
        /// <summary>
        /// Value the secondary progress must equal under MustBeEqualToSecondaryCriteria; also the
        /// second format argument of Description.
        /// </summary>
        [SerializeField]
        private int m_secondaryTarget;

        [SerializeField]
        private  LanguageStringIdentifier m_descriptionId = LanguageStringIdentifier.INVALID_STRING_IDENTIFIER;
        public int m_skipCostIndex;
        public string m_skipProductID = string.Empty;
		/// <summary>
		/// When true, progress restarts from zero each run instead of carrying over through the
		/// PlayerState chain slots.
		/// </summary>
		public bool m_InOneRun = true;

        [SerializeField]
        private Sprite m_image;

        /// <summary>
        ///  Has this mission completed
        /// </summary>
        public bool Complete
        {
            get
            {
                return m_Complete;
            }
        }

        public int GetRunStageIdx()
        {
            return m_runStageIdx;
        }

        public MissionCriteria.CriteriaType PrimaryCriteria
        {
            get
            {
                return m_primaryCriteria;
            }
        }

        public MissionCriteria.CriteriaType SecondaryCriteria
        {
            get
            {
                return m_secondaryCriteria;
            }
        }

        public SecondaryCriteriaFunction SecondaryFunction
        {
            get
            {
                return m_secondaryFunction;
            }
        }

        public int SecondaryTarget
        {
            get
            {
                return m_secondaryTarget;
            }
        }
        /// <summary>
        /// Localised string identifier for the mission description.
        /// </summary>
        public LanguageStringIdentifier DescriptionId
        {
            get
            {
                return m_descriptionId;
            }
        }
        /// <summary>
        /// The mission description, formatted with the target and secondary target values.
        /// </summary>
        public string Description
        {
            get
            {
                if (HLLanguage.Strings != null)
                {
				    string infoText = null;
				
					// The localised id takes priority over the criteria's own InfoText; null is
					// returned if strings are not loaded or neither source yields text.
					if (m_descriptionId != LanguageStringIdentifier.INVALID_STRING_IDENTIFIER)
						infoText = HLLanguage.Strings.GetString(m_descriptionId);
					else if (m_trackingPrimaryCriteria != null)
						infoText = m_trackingPrimaryCriteria.InfoText;
						
				    if (infoText != null)
				    {
                        // The target fills {0} and the secondary target fills {1}; for example a
                        // text of "Collect {0} rings" with a target of 500 gives "Collect 500
                        // rings".
                        return string.Format(infoText, m_NumericalTarget, m_secondaryTarget);
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// An image for the mission
        /// </summary>
        public Sprite Image
        {
            get
            {
                // The mission's own sprite wins, then the primary criteria's image, else null.
                if (m_image != null)
                {
                    return m_image;
                }

                else if (m_trackingPrimaryCriteria != null)
                {
                    return m_trackingPrimaryCriteria.Image;
                }

                return null;
            }
        }

        public string SkipProductID
        {
            get
            {
                return m_skipProductID;
            }

            set
            {
                m_skipProductID = value;
            }
        }

        public void GetProgressFromPlayerState()
        {
            // Multi-run missions resume from the saved progress of their chain; one-run missions
            // start from zero every time.
            if (!m_InOneRun)
            {
                if (m_IsChainA)
                {
                    m_progress = PlayerState.Instance.ChainAMissionProgress;
                }
                else
                {
                    m_progress = PlayerState.Instance.ChainBMissionProgress;
                }
            }
            else
            {
                m_progress = 0;
            }
        }

        /// <summary>
        /// Makes the mission part of the manager.
        /// </summary>
        private void Start()
        {
            // set up the mission's parent
            GameObject managerObj = GameObject.Find("MissionManager");
            // The mission is reparented under the object named MissionManager and registered with
            // its component; if either is missing, it stays unregistered.
            if (managerObj != null)
            {
                transform.parent = managerObj.transform;
                MissionManager missionManager = managerObj.GetComponent<MissionManager>();
                if (missionManager != null)
                {
                    missionManager.Add(this);
                }
            }
        }


        /// <summary>
        /// Once acitvated, we simply watch the criteria values at the certain state to determine if they are complete.
        /// </summary>
        private void Update()
        {
            // Completion is checked every frame until it happens; once m_Complete is set, nothing
            // here runs again until Reset clears it.
            if (!m_Complete)
            {
                bool complete = false;

                long progress = CalculateProgress();


                int target = m_NumericalTarget;

                // For example, a target of 10 completes as soon as CalculateProgress reaches 10 or
                // more.
                if (progress >= target)
                {
                    complete = true;
                }

                if (complete)
                {
                    // Setting the flag first means any progress read made during the callbacks
                    // below already returns the target.
                    m_Complete = true;
                    m_runStageIdx = (int)MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.Stages_Run);
                    MonoSingleton<MissionManager>.Instance.Completed(this);
                    MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.MissionsCompleted, 1L);
					HLEventDispatch.GenerateEvent("OnMissionCompleted", this);
                    if (m_OnComplete != null)
                    {
                        m_OnComplete.TriggerFTUEActionTelemetryEvent();
                    }

					if (m_endRunOnCompletion)
					{
						// The writer is disposed straight after the end-run event so state changes
						// made by listeners are committed together, the run's profile totals with them.
						using (PlayerStateWriter writer = new PlayerStateWriter("Mission Run End"))
						{
							HLEventDispatch.GenerateEvent("EndRunning", writer, "EndedByMission");
							PlayerStats.Instance.WriteValuesToPlayerState(writer);
						}
					}
                }
            }
        }



        /// <summary>
        /// Starts the this mission.
        /// </summary>
		public void StartMission()
		{
			gameObject.SetActive(true); // game objects should carry around mission data that the manager can access through scene gameObject network

			// Rewards are cached here; Award fetches them itself only if this cache was never
			// filled.
			m_rewards = gameObject.GetComponents<Reward>();

            GetProgressFromPlayerState();

            // get the criteria
			m_trackingPrimaryCriteria = MonoSingleton<MissionManager>.Instance.FindMissionCriteriaByType(m_primaryCriteria);
			// On the first activation a non-peak criteria's starting reading becomes the baseline,
			// so only gains from now count; peak criteria, and every later activation, use zero so
			// the whole live reading counts.
			if(!m_everActivated && m_trackingPrimaryCriteria != null && !m_trackingPrimaryCriteria.IsPeakCriteria())
				m_primaryProgressAtStart = m_trackingPrimaryCriteria.GetStartingProgress();
			else
				m_primaryProgressAtStart = 0;

			// Without a secondary function the secondary criteria is cleared, so CalculateProgress
			// ignores secondary progress entirely.
			if(m_secondaryFunction != SecondaryCriteriaFunction.NoSecondaryCriteria)
			{
				m_trackingSecondaryCriteria = MonoSingleton<MissionManager>.Instance.FindMissionCriteriaByType(m_secondaryCriteria);
				if(!m_everActivated && m_trackingSecondaryCriteria != null && !m_trackingSecondaryCriteria.IsPeakCriteria())
					m_secondaryProgressAtStart = m_trackingSecondaryCriteria.GetStartingProgress();
				else
					m_secondaryProgressAtStart = 0;
			}
			else
			{
				m_trackingSecondaryCriteria = null;
				m_secondaryProgressAtStart = 0;
			}

			m_everActivated = true;

            // Only character-restricted missions listen for swaps, to bank the progress made by
            // the required character.
            if (m_RequiredCharacter != CharacterDefines.Type.None)
            {
                HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);
            }

            // Seeds the current character so HasValidCharacter is correct before any swap happens.
            m_currentCharacterType = Team.Instance.CurrentCharacterType;
        }

        /// <summary>
        /// Reset this mission
        /// </summary>
        public void Reset()
        {
            // Clears completion and all progress and baselines; m_everActivated, cached rewards
            // and cached criteria are kept.
            m_Complete = false;
            m_Skipped = false;
            m_progress = 0;
            m_secondaryProgress = 0;
            m_primaryProgressAtStart = 0;
            m_secondaryProgressAtStart = 0;
        }

		public void EndRun()
		{
			// One-run missions drop their progress; multi-run missions bank the calculated total
			// so that, once deactivated below, CalculateProgress returns exactly that stored
			// value.
			if(m_InOneRun)
			{
				m_progress = 0;
				m_secondaryProgress = 0;
			}
			else if(m_trackingPrimaryCriteria != null)
			{
				m_progress = CalculateProgress();
			}

            // Cleared so the next StartMission reads the current character afresh.
            m_currentCharacterType = CharacterDefines.Type.None;

			gameObject.SetActive(false);
        }

        /// <summary>
        /// Not all criteria for complete matter, sometimes missions needs the ability to force complete.
        /// </summary>
        public void SetComplete(bool skipped)
        {
            // Unlike completion in Update, this does not notify MissionManager or dispatch
            // OnMissionCompleted; a skip also increments the MissionSkipped stat.
            m_Complete = true;
            m_Skipped = skipped;
            if (m_OnComplete != null)
            {
                m_OnComplete.TriggerFTUEActionTelemetryEvent();
            }
            if (skipped)
            {
                MonoSingleton<SonicDash.PlayerStats>.Instance.IncreaseStatBy(SonicDash.PlayerStats.GenericStat.MissionSkipped, 1);
            }
        }

        public bool IsComplete()
        {
            return m_Complete;
        }

        public bool IsSkipped()
        {
            return m_Skipped;
        }

        public void Award(PlayerStateWriter writer)
        {
            if (m_rewards == null)
            {
                m_rewards = gameObject.GetComponents<Reward>();
            }

            // award all the rewards that are attached to me.
            for (int r = 0; r < m_rewards.Length; ++r)
            {
                // Each reward becomes one inbox item with the default title, the mission
                // Description as body, and the reward's product and amount, all written through
                // the same writer.
                InboxManager.Instance.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, Description, m_rewards[r].ProductID, m_rewards[r].RewardInteger, writer);
            }

            if (m_OnAward != null)
            {
                m_OnAward.TriggerFTUEActionTelemetryEvent(writer);
            }

            // Tutorial steps apply only to FTUE missions that were completed, not skipped.
            if (!m_Skipped && m_Complete && m_IsFTUEMission)
            {
                if (m_goToFTUEPhaseOnCompletion != null)
                {
                    FTUEManager.Instance.GotoPhase(m_goToFTUEPhaseOnCompletion, writer);
                }

                if (m_completeGameplayTutorial)
                {
                    FTUEManager.Instance.CompleteTutorial(writer);
                }
                if (m_completeJunctionTutorial)
                {
                    FTUEManager.Instance.CompleteJunctionTutorial(writer);
                }
            }
        }

        public float CalculateProgressFactor( )
        {
            float progress = CalculateProgress();
            float target = m_NumericalTarget;

            // Example: progress 3 of target 12 gives 0.25; a target of zero or less returns 0
            // rather than dividing.
            if (target > 0.0f)
            {
                return progress / target;
            }

            return 0.0f;
        }

        /// <summary>
        /// Store the progress of the mission run.
        /// </summary>
        public void StoreProgress(PlayerStateWriter writer)
        {
            // The long total is cast to int for the chain slot, and that chain's run counter is
            // incremented on every call.
            long progress = CalculateProgress();
            if (m_IsChainA)
            {
                writer.PlayerState.SetChainAMissionProgress((int)progress);
                writer.PlayerState.IncChainAMissionRuns();
            }
            else
            {
                writer.PlayerState.SetChainBMissionProgress((int)progress);
                writer.PlayerState.IncChainBMissionRuns();
            }
        }

        /// <summary>
        /// Computes progress as banked m_progress plus the live criteria gain since the baseline,
        /// or the higher of the two for peak criteria; it can also reset all progress when the
        /// secondary condition fails.
        /// </summary>
        private long CalculateProgress()
        {
            // Starting from the banked value means an active mission with the wrong character or
            // no criteria reports just m_progress.
            long progress = m_progress;

            // if complete, return the target value
            if (m_Complete || m_Skipped)
            {
                progress = (long)m_NumericalTarget;
            }
            // if not active, the progress isn't changing
            else if (!gameObject.activeSelf)
            {
                progress = m_progress;
            }
            else if (HasValidCharacter() && m_trackingPrimaryCriteria != null)
            {
                // if this is a peak criteria, the result should be the peak or the target
                if (m_trackingPrimaryCriteria.IsPeakCriteria())
                {
                    // Example: a banked peak of 40 and a live reading of 55 gives 55, which is
                    // stored so the peak survives a later drop in the reading.
                    progress = Math.Max(m_progress, m_trackingPrimaryCriteria.GetProgress());
                    m_progress = progress;
                }
                // otherwise calculate the progress
                else
                {
                    // Example: baseline 100, live reading 130 and banked 20 give 130 - 100 + 20 =
                    // 50.
                    progress = m_trackingPrimaryCriteria.GetProgress() - m_primaryProgressAtStart + m_progress;
                }

                long pSecondaryProgress = 0;

                // if there is a secondary criteria, it is applied to the result
                if (m_trackingSecondaryCriteria != null)
                {
                    // if this is a peak criteria, the result should be the peak or the target
                    if (m_trackingSecondaryCriteria.IsPeakCriteria())
                    {
                        pSecondaryProgress = Math.Max(m_secondaryProgress, m_trackingSecondaryCriteria.GetProgress());
                        m_secondaryProgress = pSecondaryProgress;
                    }
                    // otherwise calculate the progress
                    else
                    {
                        pSecondaryProgress = m_trackingSecondaryCriteria.GetProgress() - m_secondaryProgressAtStart + m_secondaryProgress;
                    }

                    // if there is a defined calculation use the results of the calculation
                    switch (m_secondaryFunction)
                    {
                        case SecondaryCriteriaFunction.MustBeEqualToSecondaryCriteria:
                            // Any mismatch wipes all progress and moves both baselines to the
                            // current readings, so counting restarts from this moment; for
                            // example, with a secondary target of 0, a single secondary event
                            // resets the primary progress to zero.
                            if (pSecondaryProgress != m_secondaryTarget)
                            {
                                if (m_trackingPrimaryCriteria.IsPeakCriteria())
                                {
                                    m_primaryProgressAtStart = 0;
                                }
                                else
                                {
                                    m_primaryProgressAtStart = m_trackingPrimaryCriteria.GetProgress();
                                }

                                if (m_trackingSecondaryCriteria.IsPeakCriteria())
                                {
                                    m_secondaryProgressAtStart = 0;
                                }
                                else
                                {
                                    m_secondaryProgressAtStart = m_trackingSecondaryCriteria.GetProgress();
                                }

                                progress = 0;
                                m_secondaryProgress = 0;
                                m_progress = 0;
                            }
                            break;
                    }
                }
            }

            return progress;
        }

        /// <summary>
        /// Returns only the banked value; for non-peak criteria this excludes the live gain that
        /// CalculateProgressFactor includes.
        /// </summary>
        public long Progress
        {
            get
            {
                return m_progress;
            }
        }

        public int SkipCostIndex
        {
            get
            {
                return m_skipCostIndex;
            }
            set
            {
                m_skipCostIndex = value;
            }
        }

		public void PowerUpConsumed(PowerUp.Type t)
		{
			// Each matching power-up adds 1 straight to the banked progress, and only while the
			// mission is active in the hierarchy and the current character qualifies.
			if(gameObject.activeInHierarchy && HasValidCharacter())
			{
				if(m_AnyType || t == m_PowerUpType)
				{
					m_progress += 1;
				}
			}
		}

		private void Event_TeamSwapCharacterSelected()
		{
            if (m_RequiredCharacter != CharacterDefines.Type.None)
            {
                // If the outgoing character was the required one, its gain since the baseline is
                // banked before the switch; example: baseline 100 and reading 150 add 50 to
                // m_progress.
                if (m_currentCharacterType == m_RequiredCharacter)
                {
                    if (m_trackingPrimaryCriteria != null)
                    {
                        if (m_trackingPrimaryCriteria.IsPeakCriteria())
                        {
                            m_progress = Math.Max(m_trackingPrimaryCriteria.GetProgress(), m_progress);
                        }
                        else
                        {
                            m_progress += m_trackingPrimaryCriteria.GetProgress() - m_primaryProgressAtStart;
                        }
                    }

                    if (m_trackingSecondaryCriteria != null)
                    {
                        if (m_trackingSecondaryCriteria.IsPeakCriteria())
                        {
                            m_secondaryProgress = Math.Max(m_trackingSecondaryCriteria.GetProgress(), m_secondaryProgress);
                        }
                        else
                        {
                            m_secondaryProgress += m_trackingSecondaryCriteria.GetProgress() - m_secondaryProgressAtStart;
                        }
                    }
                }

                m_currentCharacterType = Team.Instance.CurrentCharacterType;
                // If the incoming character is the required one, the baselines move to the current
                // readings so only its gains from now count; gains made by other characters in
                // between are never banked.
                if (m_currentCharacterType == m_RequiredCharacter)
                {
                    if (m_trackingPrimaryCriteria != null)
                    {
                        if (m_trackingPrimaryCriteria.IsPeakCriteria())
                        {
                            m_primaryProgressAtStart = 0;
                        }
                        else
                        {
                            m_primaryProgressAtStart = m_trackingPrimaryCriteria.GetProgress();
                        }
                    }

                    if (m_trackingSecondaryCriteria != null)
                    {
                        if (m_trackingSecondaryCriteria.IsPeakCriteria())
                        {
                            m_secondaryProgressAtStart = 0;
                        }
                        else
                        {
                            m_secondaryProgressAtStart = m_trackingSecondaryCriteria.GetProgress();
                        }
                    }
                }
            }
        }

        private bool HasValidCharacter()
        {
			// A requirement of None accepts every character; otherwise only an exact match counts.
			return m_RequiredCharacter == CharacterDefines.Type.None || m_RequiredCharacter == m_currentCharacterType;
		}
	}
}
