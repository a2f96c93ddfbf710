/*
 * Drives one mission slot of the UI. It picks the current or next mission of chain A or B from
 * MissionManager, fills the child text and price helpers, eases a progress bar toward the
 * mission's progress, and shows or hides a skip button. ScreenActive starts the end-of-run work.
 * AwardAnimationComplete, SwapAnimationReady and SwapAnimationComplete are public steps that
 * process the run end, swap the text and set Finished. A paid skip runs from OnSkipMission through
 * SkipMission and a Vendor purchase to CompleteMissionSkip, which plays the award clip.
 */
using UnityEngine;
using UnityEngine.Events;
using SonicDash.Missions;

namespace SonicDash.UI.Content
{
    public class MissionBox : MonoBehaviour
    {
        [SerializeField]
        private string m_flipAnimationName = "mission_prize_swap";

        [SerializeField]
        private string m_awardAnimationName = "mission_prize_complete";

        [SerializeField]
        private string m_resetAnimationName = "mission_reset_box";

        [SerializeField]
        private float m_preFlipAnimationDelay = 2.0f;

        /// <summary>
        /// Price tier passed to the skip purchase. UpdateSkipCostIndex rewrites it from mission
        /// progress, so the Inspector value only holds until then.
        /// </summary>
        [SerializeField]
        private int m_costIndex;

        /// <summary>
        /// Multiplies m_myDeltaTime to give the step size of the eased bar in Refresh.
        /// </summary>
        [SerializeField]
        private float m_progressSpeed = 1.0f;

        [SerializeField]
        private PropertyReference m_progressBar;

        [SerializeField]
        private PropertyReference m_progressPercent;

        [SerializeField]
        private PropertyReference m_completed;
        
        /// <summary>
        /// When set, Update calls Refresh every frame so the bar keeps easing. Otherwise the bar
        /// moves only on explicit Refresh calls.
        /// </summary>
        [SerializeField]
        private bool m_refreshInUpdate = false;

        [SerializeField]
        public bool m_ignore = false;

        [SerializeField]
        public bool m_AnimateToNextMission = false;

        /// <summary>
        /// Makes GetMission return the chain's next mission. Refresh then shows zero progress, and
        /// OnDisable skips its end-of-run processing.
        /// </summary>
        [SerializeField]
        public bool m_ReferenceNextMission = false;

        [SerializeField]
        private UnityEvent m_onCompletedMission;

        /// <summary>
        /// Selects the mission chain, and maps to column id 1 (true) or 2 (false) for
        /// ProcessEndRun.
        /// </summary>
        [SerializeField]
        private bool m_IsChainA = true;


        /// <summary>
        /// Copy of the mission's skip product id, refreshed on enable, in SwapAnimationReady and on
        /// the normal path of AwardAnimationComplete.
        /// </summary>
        public string m_productIDMission;

        /// <summary>
        /// Mission held between SkipMission and the purchase callback. It is cleared once a
        /// successful skip is applied.
        /// </summary>
        private SonicDash.Missions.Mission m_missionToSkip;
        /// <summary>
        /// ScreenActive clears it. AwardAnimationComplete's normal path, SwapAnimationComplete and
        /// ScreenActive's incomplete-mission path set it.
        /// </summary>
        public bool Finished { get; set;  }
        public bool Started { get; set;  }
        /// <summary>
        /// Displayed progress on the scale of CalculateProgressFactor, moved toward the target by
        /// Refresh.
        /// </summary>
        private float m_progress;

        /// <summary>
        /// Real-time stamp taken in OnEnable, which Update measures from.
        /// </summary>
        private float m_myTime;
        private float m_myDeltaTime;

        /// <summary>
        /// Set by a successful skip so the next AwardAnimationComplete plays the flip clip instead
        /// of processing the run end.
        /// </summary>
        private bool m_bWasSkipped = false;

        /// <summary>
        /// Returns the next or current mission of this box's chain. It may return null; every
        /// caller checks for that, and Refresh hides the box in that case.
        /// </summary>
        private SonicDash.Missions.Mission GetMission() 
        {
            if ( !m_ReferenceNextMission )
                return MonoSingleton<MissionManager>.Instance.GetCurrentMission(m_IsChainA);

            return MonoSingleton<MissionManager>.Instance.GetNextMission(m_IsChainA);
        }

        public void AwardAnimationComplete() 
        {
            // The flag is cleared before the flip clip starts, so a later call takes the normal
            // path.
            if ( m_bWasSkipped )
            {
                m_bWasSkipped = false;
                if( !string.IsNullOrEmpty( m_flipAnimationName ) )
                {
                    Animator animator = GetComponent<Animator>();
                    animator.Play( m_flipAnimationName, -1, 0 );
                }
            }
            else
            {
                // Normal path: process the chain's run end, pick up the now-current mission's skip
                // product and mark the box finished.
                int idColumn = m_IsChainA ? 1 : 2;
                MonoSingleton<MissionManager>.Instance.ProcessEndRun( idColumn );

                SonicDash.Missions.Mission mission = GetMission();

                if ( mission != null )
                {
                    m_productIDMission = mission.SkipProductID;
                }

                Finished = true;
            }
        }

        /// <summary>
        /// Processes the run end and redraws for the mission that follows. Text children flagged as
        /// next-mission are left alone until SwapAnimationComplete, and the forced Refresh makes
        /// the bar jump straight to the new progress.
        /// </summary>
        public void SwapAnimationReady()
        {
            int idColumn = m_IsChainA ? 1 : 2;
            MonoSingleton<MissionManager>.Instance.ProcessEndRun(idColumn);

            SonicDash.Missions.Mission currentMission = GetMission();

            if (currentMission != null)
            {
                m_productIDMission = currentMission.SkipProductID;
            }

            UpdateSkipButton();
            UpdateMissionText(true);
            Refresh(true);
        }

        public void SwapAnimationComplete() 
        {
            // This second text pass includes the next-mission children.
            UpdateMissionText(false);
            
            Finished = true;
        }

        /// <summary>
        /// Coroutine started by ScreenActive for a completed mission. It does not set Finished.
        /// </summary>
        private System.Collections.IEnumerator DoCompleteMission()
        {
            yield return new WaitForSeconds(m_preFlipAnimationDelay);
            m_onCompletedMission.Invoke();
            UpdateSkipButton();
        }

        /// <summary>
        /// A completed mission starts the delayed coroutine and leaves Finished false for the later
        /// steps. An incomplete one processes the run end at once and finishes. With no mission,
        /// Finished stays false.
        /// </summary>
        public void ScreenActive() 
        {
            Finished = false;
            Started = true;

            ResetAnimation();

            SonicDash.Missions.Mission mission = GetMission();

            if (mission != null)
            {
                if (mission.IsComplete())
                {
                    StartCoroutine(DoCompleteMission());
                }
                else
                {
                    int idColumn = m_IsChainA ? 1 : 2;
                    MonoSingleton<SonicDash.Missions.MissionManager>.Instance.ProcessEndRun(idColumn);

                    Finished = true;
                }
            }
        }

        void OnEnable() 
        {
            m_bWasSkipped = false;
            
            // Stamp used by Update; m_myDeltaTime grows from here until the next enable.
            m_myTime = Time.realtimeSinceStartup;

            SonicDash.Missions.Mission mission = GetMission();

            if (mission != null)
            {
                m_productIDMission = mission.SkipProductID;
                // Loads progress from player state before the skip button and text read it.
                mission.GetProgressFromPlayerState();
            }

            UpdateSkipButton();
            UpdateMissionText(false);

            ResetAnimation();
        }

        void OnDisable() 
        {
            SonicDash.Missions.Mission mission = GetMission();

            // A completed, skipped mission of the current chain still gets its run end processed
            // when the box is disabled. Boxes showing the next mission never do this.
            if (mission != null && mission.IsComplete() && mission.IsSkipped() && !m_ReferenceNextMission )
            {
                int idColumn = m_IsChainA ? 1 : 2;
                MonoSingleton<SonicDash.Missions.MissionManager>.Instance.ProcessEndRun(idColumn);
            }
        }

        /// <summary>
        /// Restarts the reset clip at time 0 on the default layer. It does nothing when the name is
        /// empty or no Animator is present.
        /// </summary>
        void ResetAnimation()
        {
            if( !string.IsNullOrEmpty( m_resetAnimationName ) )
            {
                Animator animator = GetComponent<Animator>();

                if( animator )
                {
                    animator.Play( m_resetAnimationName, -1, 0 );
                }
            }
        }

        void UpdateSkipButton()
        {
            // The button is found by its child name, so a renamed child means no skip button
            // handling here.
            UnityEngine.Transform skipButtonTransform = transform.FindChild("Button_Skip");

            if (skipButtonTransform != null)
            {
                SonicDash.Missions.Mission mission = GetMission();

                if (mission != null)
                {              
                    // The cost tier is recalculated even when the button ends up hidden.
                    UpdateSkipCostIndex();
                    // Visible only when MissionManager reports no FTUE active, the mission is
                    // incomplete and the game isn't paused.
                    bool activeState = !MonoSingleton<SonicDash.Missions.MissionManager>.Instance.IsFTUEActive()
                                        && !mission.IsComplete();

                    if (PauseSystem.Instance.IsPaused)
                    {
                        activeState = false;
                    }

                    skipButtonTransform.gameObject.SetActive(activeState);
                }
            }
        }

        void UpdateSkipCostIndex()
        {
            SonicDash.Missions.Mission mission = GetMission();
            
            if (mission != null)
            {
                VendorProduct product = Vendor.Instance.GetProduct(mission.m_skipProductID);

                float progress = mission.CalculateProgressFactor();

                // Example: 4 cost tiers at progress 0.6 give floor(2.4) = 2. At progress 1 or
                // above, or with no product found, CostIndex keeps its previous value.
                if (product && progress < 1.0f)
                {
                    int count = product.GetCostIndexCount();                    
                    CostIndex = Mathf.FloorToInt(count * progress);
                }
            }
        }

        void UpdateMissionText(bool bIgnoreNextMission) 
        {
            MissionText[] children = GetComponentsInChildren<MissionText>(true);

            for (int i = 0; i < children.Length; ++i) 
            {
                // Same as !bIgnoreNextMission || !m_NextMission. When ignoring, only children not
                // flagged as next mission are set up, and inactive children are included.
                if ( !bIgnoreNextMission || bIgnoreNextMission && !children[i].m_NextMission)
                    children[i].Setup();
            }

            ProductPriceHelper[] productHelpers = GetComponentsInChildren<ProductPriceHelper>(true);

            for (int i = 0; i < productHelpers.Length; ++i) 
            {
                productHelpers[i].RefreshFields();
            }
        }

        void Update() 
        {
            // Elapsed real seconds since OnEnable times 0.01, not a per-frame delta. Two seconds
            // after enabling it is 0.02, so the easing step grows the longer the box stays
            // enabled.
            m_myDeltaTime = (Time.realtimeSinceStartup - m_myTime) * 0.01f;

            if (m_refreshInUpdate)
            {
                Refresh();
            }
        }

        public void Refresh(bool bForce = false)
        {
            SonicDash.Missions.Mission mission = GetMission();

            if (mission != null)
            {
                // The box shows itself whenever a mission exists and hides itself otherwise.
                gameObject.SetActive( true );

                float progress = m_ReferenceNextMission ? 0 : mission.CalculateProgressFactor();
               
                if( !bForce )
                {
                    // Eased mode only rises. At target 0.5 with m_progress 0.3 and a step of 0.05
                    // it becomes 0.35, clamped to 0.5 on overshoot. A value at or above the target
                    // snaps to it at once.
                    float speed = m_progressSpeed * m_myDeltaTime;

                    if( m_progress < progress )
                    {
                        m_progress += speed;

                        if( m_progress > progress )
                        {
                            m_progress = progress;
                        }
                    }
                    else
                    {
                        m_progress = progress;
                    }
                }
                else
                {
                    // A forced refresh jumps straight to the target.
                    m_progress = progress;
                }

                if( m_progressBar != null )
                {
                    m_progressBar.Set( m_progress );
                }

                if( m_progressPercent != null )
                {
                    // Rounds half up: 0.374 shows 37%, and 0.426 shows 43%.
                    m_progressPercent.Set( string.Format( "{0}%", (int)((m_progress * 100.0) + 0.5) ) );
                }

                if( m_completed != null )
                {
                    // Follows the displayed value, so in eased mode the completed flag turns on
                    // only when the bar reaches 1.
                    m_completed.Set( m_progress >= 1.0f );
                }
            }
            else
            {
                gameObject.SetActive( false );
            }
        }

		public int CostIndex
		{
			get { return m_costIndex; }
			set { m_costIndex = value; }
		}

        public bool Ignore
        {
            get { return m_ignore; }
            set { m_ignore = value; }
        }

        /// <summary>
        /// Purchase callback. On success it hides the skip button and records the tier from the
        /// purchase context. It then marks the mission skipped and complete, stores progress
        /// through the given writer, jumps the bar and plays the award clip from a reset pose.
        /// Returns true whether or not the purchase succeeded.
        /// </summary>
        private bool CompleteMissionSkip( bool success, PlayerStateWriter writer, Vendor.VendorContext context )
        {
            if ( success ) 
            {
                UnityEngine.Transform skipButtonTransform = transform.FindChild("Button_Skip");
                
                if (skipButtonTransform != null)
                {
                    skipButtonTransform.gameObject.SetActive(false);
                }

                if ( m_missionToSkip != null ) 
                {
                    // Retrieve the index from the context.
                    Vendor.PurchaseContext purchContext = context as Vendor.PurchaseContext;

                    if (purchContext != null)
                    {
                        m_missionToSkip.SkipCostIndex = purchContext.PurchaseIndex;
                    }

                    MissionManager.Instance.Skipped( m_missionToSkip );
                    MissionManager.Instance.StoreCompletedMissionProgress( writer );
                    m_missionToSkip.SetComplete( true );
                    Refresh(true);

					// Play the complete animation.
                    m_bWasSkipped = true;
					ResetAnimation();

					if( !string.IsNullOrEmpty( m_awardAnimationName ) )
					{
						Animator animator = GetComponent<Animator>();

						animator.Play( m_awardAnimationName, -1, 0 );
					}

                    // Reset the missionToSkip.
                    m_missionToSkip = null;
                }
            }

            return true;
        }

        private void SkipMission(SonicDash.Missions.Mission mission)
        {
            if ( mission != null ) 
            {
                m_missionToSkip = mission;
                // The purchase uses the current CostIndex tier, and CompleteMissionSkip applies
                // the result to the mission stored above.
                Vendor.Instance.AttemptPurchase(mission.SkipProductID, CostIndex, true, CompleteMissionSkip);
            }
        }
        
        /// <summary>
        /// Always skips the chain's current mission, even for a box set to reference the next
        /// mission.
        /// </summary>
        public void OnSkipMission()
        {
            SkipMission(MonoSingleton<SonicDash.Missions.MissionManager>.Instance.GetCurrentMission(m_IsChainA));
        }
    }
}
