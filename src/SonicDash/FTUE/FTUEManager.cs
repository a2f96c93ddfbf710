/*
 * Tracks the first-time-user tutorial: the current named phase, which tutorials are complete, and
 * which player inputs are blocked while the player is forced through it. Phase changes go through
 * GotoPhase, which raises OnPhaseEnd for the old phase and OnPhaseStart for the new one through
 * HLEventDispatch, and saves the phase only when it is listed in m_SaveOnPhaseStart. Completion
 * flags are mirrored into player state through a PlayerStateWriter, either one opened here or one
 * passed in by the caller, and are read back in Event_PlayerStateLoadComplete. Start registers for
 * four dispatcher events whose names match the Event_ handlers, and Update drives the combo
 * slowdown, which eases game time to zero before the combo overlay opens.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SonicDash.UI;
using UnityEngine;
using AlleLor;

//  Basic FTUE Phase Manager
namespace SonicDash.FTUE
{
    public class FTUEManager : MonoSingleton<FTUEManager>
    {
        public bool IsCheckpointReached { get; private set; }

        public bool IsTutorialComplete { get; private set; }
        
        public bool IsEnerbeamTutorialComplete { get; private set; }

        public bool IsJunctionTutorialComplete { get; private set; }

        public bool IsKnucklesTutorialComplete { get; private set; }

        public bool IsComboTutorialComplete { get; private set; }

        [SerializeField] private float m_dashMultiplier = 10.0f; //the amount to multiply gameplay speeds by when tutorial is in progress

        [SerializeField] private string m_FirstPhaseName = "FTUE_Start";
        [SerializeField] private string m_FinishedPhaseName = "FTUE_Final";
        [SerializeField] private string m_ComboPhaseName = "FTUE_Combo_Start";

        /// <summary>
        /// Unscaled seconds over which Update ramps TimeScaler.Game from 1 down to 0; it has to
        /// stay above zero because Update divides by it.
        /// </summary>
        [SerializeField] private float ComboSlowdownTime = 1.0f;

        /// <summary>
        /// Names of the phases whose start is saved by SaveCheck; other phases are entered without
        /// a save, so the phase restored on load is the last listed phase reached.
        /// </summary>
        [SerializeField] private string[] m_SaveOnPhaseStart = new string[0];

        /// <summary>
        /// Set when the tutorial is finished during the current run; GameplayTutorialComplete and
        /// JunctionTutorialComplete count it as completion even while the saved flags are still
        /// false.
        /// </summary>
        private bool m_TutorialCompeltedThisRun;
        private bool m_KnucklesTutorialActive;
        /// <summary>
        /// True from ReplayTutorial until TutorialCompletedThisRun, which uses it to restore
        /// IsTutorialComplete after ReplayTutorial cleared it.
        /// </summary>
        private bool m_replayingTutorial;
        /// <summary>
        /// Update runs the slowdown only while both this flag and m_requestComboSlowdown are true.
        /// </summary>
        private bool m_IsComboTutorialInProgress;
        
        /// <summary>
        /// Empty until the first GotoPhase; IsFTUEActive treats empty the same as the finished
        /// phase.
        /// </summary>
        private string m_CurrentPhase = string.Empty;

        /// <summary>
        /// Accumulated unscaled seconds of the combo slowdown, clamped to ComboSlowdownTime.
        /// </summary>
        private float m_timer;
        private bool m_ShownComboDialog;
        private bool m_requestComboSlowdown;

        /// <summary>
        /// Input locks exposed by the properties at the end of the class. All four are set when a
        /// loaded profile has not finished the gameplay tutorial, and all four are cleared when a
        /// run ends or the tutorials are skipped.
        /// </summary>
        private bool m_LeftDisabled;
        private bool m_RightDisabled;
        private bool m_JumpDisabled;
        private bool m_RollDisabled;

        /// <summary>
        /// Both telemetry objects are optional; each trigger method checks for null before firing.
        /// </summary>
        [SerializeField]
        private FTUEActionTelemetryEvent m_firstRunDeathTelemetry;

        [SerializeField]
        private FTUEActionTelemetryEvent m_purchase3rdCharacterTelemetry;

        public bool CombosAllowed()
        {
            return true;
        }
        public void StartComboTutorial()
        {
        }

        /// <summary>
        /// Overload for callers without a writer: it saves the flag through its own
        /// PlayerStateWriter and only then starts EndComboSlowDown to bring game speed back.
        /// </summary>
        public void CompleteComboTutorial()
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("completed combo tutorial"))
            {
                CompleteComboTutorial(writer);
            }
            StartCoroutine(EndComboSlowDown());
        }

        /// <summary>
        /// Overload for callers that already hold a writer; it does not start EndComboSlowDown, so
        /// the time scale is left unchanged.
        /// </summary>
        public void CompleteComboTutorial(PlayerStateWriter writer)
        {
            IsComboTutorialComplete = true;
            m_IsComboTutorialInProgress = false;
            writer.PlayerState.SetComboTutorialComplete(IsComboTutorialComplete);
        }

        public void StartComboSlowdown()
        {
        }

        public IEnumerator EndComboSlowDown()
        {
            //  Start the count down, we wait an extra second whilst we transition to interstitial.
            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_countdown);

            // The wait uses real seconds rather than game time, since the slowdown may have
            // brought game time down to zero.
            yield return StartCoroutine(Utilities.WaitForRealSeconds(MonoSingleton<PauseSystem>.Instance.UnpauseDuration));

            m_ShownComboDialog = false;
            m_requestComboSlowdown = false;
            // Clearing m_ShownComboDialog lets a later slowdown show the combo dialog again.
            TimeScaler.Game = 1.0f;
        }

        void Update()
        {
            if (m_IsComboTutorialInProgress && m_requestComboSlowdown)
            {
                // Example: with ComboSlowdownTime at 1.0, after 0.25 real seconds m_timer is 0.25
                // and game speed is 0.75; after one second speed is 0 and the dialog branch runs.
                m_timer = Mathf.Clamp(m_timer + Time.unscaledDeltaTime, 0, ComboSlowdownTime);
                TimeScaler.Game = 1f - (m_timer / ComboSlowdownTime);
                // m_ShownComboDialog stops this branch from firing on every frame once speed has
                // reached 0.
                if (TimeScaler.Game <= 0 && !m_ShownComboDialog)
                {
                    m_ShownComboDialog = true;
                    if (!OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.combo))
                    {
                        OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.combo);
                    }
                    else
                    {
                        // If the combo page is already open, the code moves straight to the combo
                        // phase instead of opening the page again.
                        GotoPhase(m_ComboPhaseName);
                    }
                }
            }
        }

        public bool GetIsReplayingTutorial()
        {
            return m_replayingTutorial;
        }
        
        public bool GetKnucklesTutorialActive()
        {
            return m_KnucklesTutorialActive;
        }

        public void SetKnucklesTutorialActive()
        {
            m_KnucklesTutorialActive = true;
        }

        public bool KnucklesTutorialComplete()
        {
            return IsKnucklesTutorialComplete;
        }
        
        /// <summary>
        /// Counts as complete if the tutorial was finished during this run or is saved as complete.
        /// </summary>
        public bool GameplayTutorialComplete()
        {
            return m_TutorialCompeltedThisRun || IsTutorialComplete;
        }
        
        /// <summary>
        /// Also true after the gameplay tutorial is finished this run, even while the junction flag
        /// is still false.
        /// </summary>
        public bool JunctionTutorialComplete()
        {
            return m_TutorialCompeltedThisRun || IsJunctionTutorialComplete;
        }

        /// <summary>
        /// Clearing the checkpoint makes TutorialInProgress report false from here on.
        /// </summary>
        public void TutorialCompletedThisRun()
        {
            m_TutorialCompeltedThisRun = true;
            IsCheckpointReached = false;

            // If we are replaying the tutorial then we need to mark it as complete
            if ( m_replayingTutorial )
            {
                IsTutorialComplete = true;
                m_replayingTutorial = false;
            }
        }

        public float GetDashMultiplier()
        {
            return m_dashMultiplier;
        }

        /// <summary>
        /// Returns false only when no phase or the finished phase is current and the mission
        /// manager reports no active FTUE mission; any other phase keeps FTUE active.
        /// </summary>
        public bool IsFTUEActive()
        {
            // If in gameplay tutorial, and we haven't completed any of the tutorials
            if ((m_CurrentPhase.Equals(string.Empty) || m_CurrentPhase.Equals(m_FinishedPhaseName)) &&
                !MonoSingleton<Missions.MissionManager>.Instance.IsFTUEActive())
            {
                return false;
            }

            return true;
        }

        public bool AreTrackTutorialsComplete()
        {
            return IsTutorialComplete && IsJunctionTutorialComplete;
        }

        /// <summary>
        /// Sequence: ResetTutorials saves the cleared flags, GotoPhase raises the phase events and
        /// saves through its own writer, and then the team, the FTUE mission, the character unlocks
        /// and the track are reset.
        /// </summary>
        public void ResetFTUETutorials()
        {
            ResetTutorials();
            GotoPhase( m_FirstPhaseName );
            MonoSingleton<Player.CharacterLoader>.Instance.SetupFTUETeam();
            MonoSingleton<Missions.MissionManager>.Instance.SetFTUEMission( 0 );
            MonoSingleton<Inventory.CharacterUnLocks>.Instance.ResetCharacterUnlocks();
            Track.TracksManager.Instance.ResetTrackForFTUE();
        }

        /// <summary>
        /// Clears only the in-memory flags and writes nothing to player state; the junction flag is
        /// left as it was.
        /// </summary>
        public void ReplayTutorial()
        {
            m_replayingTutorial = true;
            // Put us back into the first mini tutorial again
            IsTutorialComplete = false;
            IsEnerbeamTutorialComplete = false;
            m_TutorialCompeltedThisRun = false;
        }

        /// <summary>
        /// Re-enables every input, marks the gameplay, Enerbeam, junction and Knuckles tutorials
        /// complete both in memory and in player state, and moves to the finished phase with FTUE
        /// mission -1 through the same writer. The track is reset after the writer closes, and the
        /// combo flag is not touched.
        /// </summary>
        public void SkipFTUETutorials()
        {
            m_LeftDisabled = false;
            m_RightDisabled = false;
            m_JumpDisabled = false;
            m_RollDisabled = false;

            using (PlayerStateWriter writer = new PlayerStateWriter("skipping tutorials"))
            {
                IsTutorialComplete = true;
                IsEnerbeamTutorialComplete = true;
                IsJunctionTutorialComplete = true;
                IsKnucklesTutorialComplete = true;

                writer.PlayerState.SetGameplayTutorialComplete( Convert.ToInt32( IsTutorialComplete ) );
                writer.PlayerState.SetEnerbeamTutorialComplete(Convert.ToInt32(IsEnerbeamTutorialComplete));
                writer.PlayerState.SetJunctionTutorialComplete( Convert.ToInt32( IsJunctionTutorialComplete ) );
                writer.PlayerState.SetKnucklesTutorialComplete( IsKnucklesTutorialComplete );

                GotoPhase( m_FinishedPhaseName, writer );
                MonoSingleton<Missions.MissionManager>.Instance.SetFTUEMission( -1, writer );
            }

            Track.TracksManager.Instance.ResetTrackForFTUE();
        }

        public string GetCurrentPhase()
        {
            return m_CurrentPhase;
        }

        /// <summary>
        /// Raises OnPhaseStart again for the current phase without raising OnPhaseEnd or saving;
        /// nothing happens while no phase is set.
        /// </summary>
        public void ReApplyCurrentPhase()
        {
            if ( m_CurrentPhase.Length > 0 )
            {
                HLEventDispatch.GenerateEvent( OnPhaseStartEventName, m_CurrentPhase );
            }
        }

        /// <summary>
        /// Clears the flags and enters the first phase with a null writer, so nothing is saved
        /// here; the saved values are applied when PlayerStateLoadComplete is handled.
        /// </summary>
        protected void Start()
        {
            IsTutorialComplete = false;
            IsEnerbeamTutorialComplete = false;
            IsJunctionTutorialComplete = false;
            IsKnucklesTutorialComplete = false;
            m_TutorialCompeltedThisRun = false;

            GotoPhase( m_FirstPhaseName, null );

            HLEventDispatch.RegisterInterest("EndRunning", this);
            HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
            HLEventDispatch.RegisterInterest("OnUnlockCharacter", this);
        }
        
        /// <summary>
        /// A new profile starts with every tutorial pending except combo, which is marked complete,
        /// and is given FTUE mission 0 and the first phase as its saved state.
        /// </summary>
        void Event_PlayerStateCreated(PlayerStateWriter writer)
        {
            IsTutorialComplete = false;
            IsEnerbeamTutorialComplete = false;
            IsJunctionTutorialComplete = false;
            IsKnucklesTutorialComplete = false;
            IsComboTutorialComplete = true;
            writer.PlayerState.SetFTUEMission(0);
            MonoSingleton<SonicDash.Player.CharacterLoader>.Instance.SetupFTUETeam();            

            writer.PlayerState.SetGameplayTutorialComplete( Convert.ToInt32( IsTutorialComplete ) );
            writer.PlayerState.SetJunctionTutorialComplete( Convert.ToInt32( IsJunctionTutorialComplete ) );
            writer.PlayerState.SetEnerbeamTutorialComplete(Convert.ToInt32(IsEnerbeamTutorialComplete));
            writer.PlayerState.SetKnucklesTutorialComplete( IsKnucklesTutorialComplete );
            writer.PlayerState.SetComboTutorialComplete( IsComboTutorialComplete );

            writer.PlayerState.SetFTUEState( m_FirstPhaseName );
        }


        // Update FTUE based on state
        void Event_PlayerStateLoadComplete(PlayerState state)
        {
            // The gameplay, junction and Enerbeam flags are stored as integers and converted with
            // Convert.ToBoolean, so any non-zero value counts as true; the Knuckles and combo
            // flags are stored as bools.
            IsTutorialComplete = Convert.ToBoolean( state.GameplayTutorialComplete );
            IsJunctionTutorialComplete = Convert.ToBoolean( state.JunctionTutorialComplete );
            IsKnucklesTutorialComplete = state.KnucklesTutorialComplete;
            IsEnerbeamTutorialComplete = Convert.ToBoolean(state.EnerbeamTutorialComplete);
            IsComboTutorialComplete = state.ComboTutorialComplete;

            // The first key of FTUEState becomes the current phase. A null or empty collection
            // leaves m_CurrentPhase unchanged, and no phase events are raised here.
            if ( state.FTUEState != null )
            {
                string[] keys = new string[state.FTUEState.Keys.Count];
                state.FTUEState.Keys.CopyTo( keys, 0 );

                if ( keys.Length > 0 )
                {
                    m_CurrentPhase = keys[0];
                }
            }

            //  If the gameplay tutorial has not been done disable inputs,
            //  so that the user is forced through the tutorial.
            if ( !IsTutorialComplete )
            {
                m_LeftDisabled = true;
                m_RightDisabled = true;
                m_JumpDisabled = true;
                m_RollDisabled = true;
            }
        }


        /// <summary>
        /// Opens a writer for the phase change; calling the two-argument overload with a null
        /// writer skips saving.
        /// </summary>
        public void GotoPhase(string phase)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("GotoPhase"))
            {
                GotoPhase(phase, writer);
            }
        }

        public void GotoPhase(string phase, PlayerStateWriter writer)
        {
            // OnPhaseEnd is raised with the old phase, which is an empty string on the first call.
            HLEventDispatch.GenerateEvent( OnPhaseEndEventName, m_CurrentPhase );

            m_CurrentPhase = phase;

            // With a null writer, as Start passes, the phase changes without any save check.
            if ( writer != null )
            {
                SaveCheck( phase, writer );
            }

            HLEventDispatch.GenerateEvent( OnPhaseStartEventName, m_CurrentPhase );
        }

        /// <summary>
        /// Uses string.Compare, which is case-sensitive; the loop stops at the first match, so a
        /// name listed twice still saves only once.
        /// </summary>
        private void SaveCheck(string phase, PlayerStateWriter writer)
        {
            for(int idx=0;idx < m_SaveOnPhaseStart.Length; ++idx )
            {
                if (string.Compare(m_SaveOnPhaseStart[idx], phase) == 0)
                {
                    SaveFTUEProgress(writer);
                    break;
                }
            }
        }

        /// <summary>
        /// Stores m_CurrentPhase rather than the phase SaveCheck was given; the two match because
        /// GotoPhase assigns the phase before checking.
        /// </summary>
        public void SaveFTUEProgress(PlayerStateWriter writer)
        {
            writer.PlayerState.SetFTUEState( m_CurrentPhase );
        }

        /// <summary>
        /// Reports the checkpoint flag rather than the phase: it is true from MarkCheckpointReached
        /// until a completion or the end of a run clears it.
        /// </summary>
        public bool TutorialInProgress()
        {
            return IsCheckpointReached;
        }

        public void MarkCheckpointReached()
        {
            IsCheckpointReached = true;
        }


        /// <summary>
        /// Also clears the this-run flag and the checkpoint, and sends the FtueComplete tracking
        /// event with an empty payload.
        /// </summary>
        public void CompleteTutorial(PlayerStateWriter writer)
        {
            IsTutorialComplete = true;
                        
            IsCheckpointReached = false;
            m_TutorialCompeltedThisRun = false;
            
            writer.PlayerState.SetGameplayTutorialComplete( Convert.ToInt32( IsTutorialComplete ) );

            TrackingEvent.Send("FtueComplete", string.Empty);
        }

        /// <summary>
        /// Clears combo progress in memory but writes the combo flag as it stands, so
        /// IsComboTutorialComplete is saved unchanged.
        /// </summary>
        public void ResetTutorials()
        {
            IsTutorialComplete = false;
            IsEnerbeamTutorialComplete = false;
            IsJunctionTutorialComplete = false;
            IsKnucklesTutorialComplete = false;
            m_TutorialCompeltedThisRun = false;
            m_IsComboTutorialInProgress = false;
            m_KnucklesTutorialActive = false;


            using (PlayerStateWriter writer = new PlayerStateWriter("ResettingFTUETutorials"))
            {
                writer.PlayerState.SetGameplayTutorialComplete(Convert.ToInt32(IsTutorialComplete));
                writer.PlayerState.SetEnerbeamTutorialComplete(Convert.ToInt32(IsEnerbeamTutorialComplete));
                writer.PlayerState.SetJunctionTutorialComplete(Convert.ToInt32(IsJunctionTutorialComplete));
                writer.PlayerState.SetKnucklesTutorialComplete(IsKnucklesTutorialComplete);
                writer.PlayerState.SetComboTutorialComplete( IsComboTutorialComplete );
            }
        }

        public void CompleteEnerbeamTutorial()
        {
            IsEnerbeamTutorialComplete = true;
            using (PlayerStateWriter writer = new PlayerStateWriter("Complete gameplay tutorial"))
            {
                writer.PlayerState.SetEnerbeamTutorialComplete(Convert.ToInt32(IsEnerbeamTutorialComplete));
            }
        }
        
        /// <summary>
        /// Like CompleteTutorial, clears the checkpoint and the this-run flag, but sends no
        /// tracking event.
        /// </summary>
        public void CompleteJunctionTutorial(PlayerStateWriter writer)
        {
            IsJunctionTutorialComplete = true;
            
            IsCheckpointReached = false;
            m_TutorialCompeltedThisRun = false;

            writer.PlayerState.SetJunctionTutorialComplete( Convert.ToInt32( IsJunctionTutorialComplete ) );
        }

        public void CompleteKnucklesTutorial()
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("completed knuckles tutorial"))
            {
                IsKnucklesTutorialComplete = true;
                m_KnucklesTutorialActive = false;

                writer.PlayerState.SetKnucklesTutorialComplete(IsKnucklesTutorialComplete);
            }
        }


        /// <summary>
        /// The end of a run restores normal game speed and unlocks all four inputs whatever the
        /// tutorial state.
        /// </summary>
        void Event_EndRunning( PlayerStateWriter writer, string reason)
        {
            IsCheckpointReached = false;
            m_KnucklesTutorialActive = false;
            TimeScaler.Game = 1.0f;
			
            m_LeftDisabled = false;
            m_RightDisabled = false;
            m_JumpDisabled = false;
            m_RollDisabled = false;
        }

        /// <summary>
        /// Fires only when the profile has exactly one run and the gameplay tutorial counts as
        /// complete, which here includes finishing it during this run.
        /// </summary>
        public void FirstRunTelemetry()
        {
            if(MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile) == 1 &&
                m_firstRunDeathTelemetry != null &&
                MonoSingleton<FTUEManager>.Instance.GameplayTutorialComplete())
            {
                m_firstRunDeathTelemetry.TriggerFTUEActionTelemetryEvent();
            }
        }

        /// <summary>
        /// Triggers the third-character telemetry only when the unlocked-character stat reads
        /// exactly 2 at the time of the unlock event.
        /// </summary>
        void Event_OnUnlockCharacter( PlayerStateWriter writer )
        {

            long numCharacters = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CharactersUnlocked_TotalProfile);
            if (numCharacters == 2 && m_purchase3rdCharacterTelemetry != null)
            {
                m_purchase3rdCharacterTelemetry.TriggerFTUEActionTelemetryEvent(writer);
            }
        }

       
        /// <summary>
        /// Pass-through properties over the input locks; they are hidden in the inspector, and
        /// nothing in this class saves them.
        /// </summary>
        [HideInInspector]
        public bool LeftDisabled
        {
            get
            {
                return m_LeftDisabled;
            }
            set
            {
                m_LeftDisabled = value;
            }
        }
        [HideInInspector]
        public bool RightDisabled
        {
            get
            {
                return m_RightDisabled;
            }
            set
            {
                m_RightDisabled = value;
            }
        }
        [HideInInspector]
        public bool JumpDisabled
        {
            get
            {
                return m_JumpDisabled;
            }
            set
            {
                m_JumpDisabled = value;
            }
        }
        [HideInInspector]
        public bool RollDisabled
        {
            get
            {
                return m_RollDisabled;
            }
            set
            {
                m_RollDisabled = value;
            }
        }

         public const string OnPhaseStartEventName = "OnPhaseStart";
         public const string OnPhaseEndEventName = "OnPhaseEnd";
    }
}
