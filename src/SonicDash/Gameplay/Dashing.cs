/*
 * Runs the dash meter each frame. Collected charge fills it, and it then waits as Charged until a
 * dash is requested or the player double-taps. During the dash it drains over the character's dash
 * duration, and the dash ends only once the track ahead allows it. Other code never changes the
 * state directly: it sets request flags or adds charge, and Update reads those flags on the
 * following frame to move between Filling, Charged and Dashing. Tunnels and turns pause the drain
 * by storing the remaining charge in m_dashPausedAt until the tunnel-exit handler clears it. Run
 * start, run end and revive handlers reset the meter through ResetState.
 */
using UnityEngine;
using SonicDash.Sprites;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Cameras;
using SonicDash.Inventory;
using SonicDash.SpriteBehaviour;
using SonicDash.FTUE;

namespace SonicDash.Gameplay
{
    /// <summary>
    /// There is one scene-wide instance through MonoSingleton, and all charge values use the 0 to
    /// ChargeLimit scale.
    /// </summary>
    public class Dashing : MonoSingleton<Dashing>
    {
        private const float ChargeLimit = 100; //keep the max dash charge setting to 100 so that the end game UI doesn't need to be modified
        /// <summary>
        /// The code only moves back to Filling in three places: the end-of-dash block in Update,
        /// ResetState and FillDashMeter.
        /// </summary>
        private enum State
        {
            Filling,
            Charged,
            Dashing,
        }

        /// <summary>
        /// This is in seconds. IsSafeToStopDashing multiplies it by the current speed to get a
        /// distance, and the next track piece is checked only when it lies closer than that
        /// distance.
        /// </summary>
        public float m_gracePeriodTime;
        /// <summary>
        /// This is on the 0 to ChargeLimit scale. Every dashing frame whose charge is at or below
        /// it calls EndingDashing, not just the first such frame.
        /// </summary>
        public float m_lowChargeRemainingWarningThreshold;

        /// <summary>
        /// Compared against CurrentSegmentProgression on a turn piece. With 0.15, a dash keeps
        /// draining until that value reaches 0.15, and only then does IsForcedStopNeeded pause it.
        /// </summary>
        [SerializeField]
        private float m_progressOnTurnBeforePausingDash = 0.15f;

        private State m_state;
        /// <summary>
        /// Kept between 0 and ChargeLimit. IncreaseCharge raises it only while Filling, and Update
        /// lowers it only while Dashing with no pause in effect.
        /// </summary>
        private float m_dashCharge;
        private bool m_dashRequested;
        /// <summary>
        /// Zero means the drain runs. A positive value is the charge that was left when the drain
        /// paused, and the tunnel-exit and team-swap handlers test for it.
        /// </summary>
        private float m_dashPausedAt;
        /// <summary>
        /// Consumed by the next Update, which clears it straight away.
        /// </summary>
        private bool m_instantDashRequested;
        /// <summary>
        /// Both this flag and m_doHeadStart make a dash skip the equipped sprite's extra duration
        /// and effect. Both are cleared when that dash ends.
        /// </summary>
        private bool m_doFinalDash;
        private bool m_doHeadStart;
      
        /// <summary>
        /// On the next Update the meter is filled, any pause is cleared and a dash is requested.
        /// Because that branch runs before the state chain, the dash starts in the same frame if
        /// CanStartDashingAndClearRequestIfNeeded allows it.
        /// </summary>
        public void RequestInstantDash()
        {
            m_instantDashRequested = true;
        }
        
        /// <summary>
        /// A request made while the meter is still Filling stays set. When the meter reaches
        /// ChargeLimit it turns Charged, and the dash then starts on the following frame.
        /// </summary>
        public void RequestDash()
        {
            m_dashRequested = true;
        }

        /// <summary>
        /// Only marks the next dash; it does not start one. Event_OnRevive uses this flag to launch
        /// a fresh dash after a revive.
        /// </summary>
        public void RequestFinalDash()
        {
            m_doFinalDash = true;
        }

        /// <summary>
        /// A head start is an instant dash that gets no sprite duration bonus, the same as a final
        /// dash.
        /// </summary>
        public void RequestHeadStart()
        {
            m_doHeadStart = true;
            RequestInstantDash();
        }

        public bool IsDashing { get { return m_state == State.Dashing; } }

        /// <summary>
        /// First scales amount by the equipped DashBarFillBehaviour multiplier, then by the
        /// tutorial multiplier while the gameplay tutorial is unfinished or being replayed. The
        /// result is added only while Filling and clamped at ChargeLimit. For example, 60 plus 30 ×
        /// 1.5 gives 105, which is stored as 100. Returns the charge after this step, which is
        /// unchanged while Charged or Dashing.
        /// </summary>
        public float IncreaseCharge(float amount)
        {
            SpriteInstance spriteInstance;
            DashBarFillBehaviour dashBarFillBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<DashBarFillBehaviour>(out spriteInstance);
            if (dashBarFillBehaviour)
            {
                amount *= dashBarFillBehaviour.GetFillMultiplier(spriteInstance, false);
            }

            if (!MonoSingleton<FTUEManager>.Instance.GameplayTutorialComplete() || MonoSingleton<FTUEManager>.Instance.GetIsReplayingTutorial())
            {
                amount *= MonoSingleton<FTUEManager>.Instance.GetDashMultiplier();
            }

            if (m_state == State.Filling)
            {
                m_dashCharge += amount;

                if (m_dashCharge > ChargeLimit)
                {
                    m_dashCharge = ChargeLimit;
                }
            }
            return m_dashCharge;
        }

        /// <summary>
        /// Gives a fraction from 0 to 1; for example, a charge of 40 gives 0.4.
        /// </summary>
        public float GetChargeProgress()
        {
            return m_dashCharge / ChargeLimit;
        }

        /// <summary>
        /// The state stays at Filling, so the next Update is the one that raises OnDashFilled and
        /// moves to Charged.
        /// </summary>
        public void FillDashMeter()
        {
            m_state = State.Filling;
            m_dashCharge = ChargeLimit;
        }

        // Use this for initialization
        void Start()
        {
            // The Event_ methods below are named after these events. The two team-swap events keep
            // the dash animation in step when the character changes.
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("EndRunning", this);
            HLEventDispatch.RegisterInterest("ExitTunnel", this);
            HLEventDispatch.RegisterInterest("StartTeamSwap", this);
            HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);
            HLEventDispatch.RegisterInterest("OnRevive", this);
        }

        /// <summary>
        /// Only the double-tap path checks this. Requests made from code go straight to
        /// CanStartDashingAndClearRequestIfNeeded.
        /// </summary>
        public bool CanDash()
        {
            Character character = Team.Instance.CurrentCharacter;
            return !character.MainTrackMovementController.IsDeadState 
                && !character.MainTrackMovementController.IsFallingState 
                && !character.MainTrackMovementController.IsJumpingToEnerbeam()
                && !PauseSystem.Instance.IsPaused;
        }

        // Update is called once per frame
        void Update()
        {
            // Handled before the state chain so that the dash can begin this frame. Clearing the
            // pause means a drain that was stopped in a tunnel restarts from full.
            if (m_instantDashRequested)
            {
                m_dashCharge = ChargeLimit;
                m_dashRequested = true;
                m_dashPausedAt = 0;
                m_state = State.Charged;
                m_instantDashRequested = false;
            }

            // The exact comparison works because IncreaseCharge, FillDashMeter and the instant
            // branch all set the charge to exactly ChargeLimit.
            if (m_state == State.Filling && m_dashCharge == ChargeLimit)
            {
                HLEventDispatch.GenerateEvent("OnDashFilled");
                m_state = State.Charged;
            }
            else if (m_state == State.Charged && m_dashRequested == false)
            {
                if (SimpleGestureMonitor.Instance.DoubleTapDetected() && CanDash())
                {
                    RequestDash();
                }
            }
            else if (m_state == State.Charged && m_dashRequested == true)
            {
                // If this refuses, enerbeam and resurrection cases leave the request set so it is
                // retried every frame. Turn, tunnel and death cases clear it.
                if (!CanStartDashingAndClearRequestIfNeeded())
                {
                    return;
                }

                TracksManager.Instance.GetTrack(SonicDash.Track.Track.Type.Main).HideObjectsWhenDashing(false);

                HLEventDispatch.GenerateEvent("OnDashActivated");
                MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedDash, 1);

                m_dashRequested = false;
                m_state = State.Dashing;
                Team.Instance.CurrentCharacter.AnimationController.TriggerEnterDashing();
                CameraStateMachine.Instance.SetState(CameraStates.Dashing);

                // Final dashes and head starts get no sprite effect, which matches the duration
                // branch below that gives them no bonus.
                if (!m_doFinalDash && !m_doHeadStart)
                {
                    SpriteInstance spriteInstance;
                    DashDurationBehaviour dashDurationBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
                    if (dashDurationBehaviour != null && spriteInstance != null)
                    {
                        spriteInstance.SetEffectActive(true);
                    }
                }
            }
            else if (m_state == State.Dashing && m_dashCharge > 0 && m_dashPausedAt == 0)
            {
                float dashDuration = Team.Instance.CurrentCharacter.DashDuration;
                // Zeroing the charge on death lets the end-of-dash block below try to finish the
                // dash in this same frame.
                if (Team.Instance.CurrentCharacter.MainTrackMovementController.IsDeadState)
                {
                    m_dashCharge = 0;
                }
                
                if (!m_doFinalDash && !m_doHeadStart)
                {
                    SpriteInstance spriteInstance;
                    DashDurationBehaviour dashDurationBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
                    if (dashDurationBehaviour)
                    {
                        dashDuration += dashDurationBehaviour.GetExtraDuration(spriteInstance, false);
                    }
                }

                // A full meter lasts exactly dashDuration seconds of unpaused frames. For example,
                // a 5 s base plus a 1 s sprite bonus drains 100 / 6 ≈ 16.7 per second, which is
                // about 0.28 per frame at 60 fps.
                float dashDecreasePerSecond = ChargeLimit / dashDuration;
                m_dashCharge -= dashDecreasePerSecond * Time.deltaTime;

                if (m_dashCharge <= m_lowChargeRemainingWarningThreshold)
                {
                    Team.Instance.CurrentCharacter.AnimationController.EndingDashing();
                }

                // Once m_dashPausedAt is non-zero, this branch no longer runs, so the drain stops.
                // Mathf.Max stores 0 rather than a negative overshoot.
                if (IsForcedStopNeeded())
                {
                    //pause dash
                    m_dashPausedAt = Mathf.Max(m_dashCharge, 0);

                    //pause camera
                    CameraStateMachine.Instance.SetState(CameraStates.Following);
                }

                // Clamping to exactly 0 lets the equality test below end the dash.
                if (m_dashCharge < 0)
                {
                    m_dashCharge = 0;
                }
            }
            
            // Runs in the same frame as the drain. While IsSafeToStopDashing refuses, the state
            // stays Dashing with zero charge and the check repeats every frame.
            if (m_state == State.Dashing && m_dashCharge == 0)
            {
                if (!IsSafeToStopDashing())
                {
                    return;
                }

                TracksManager.Instance.GetTrack(SonicDash.Track.Track.Type.Main).HideObjectsWhenDashing(true);
                HLEventDispatch.GenerateEvent("OnDashEnded");
                Team.Instance.CurrentCharacter.AnimationController.TriggerExitDashing();
                Team.Instance.CurrentCharacter.ClearPlaceablesAfterDash();
                CameraStateMachine.Instance.SetState(CameraStates.Following);
                m_state = State.Filling;
                
                SpriteInstance spriteInstance;
                DashDurationBehaviour dashDurationBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
                if (dashDurationBehaviour != null && spriteInstance != null)
                {
                    spriteInstance.SetEffectActive(false);
                }

                // Clearing these here means a head start or final dash applies to one dash only.
                m_doHeadStart = false;
                m_doFinalDash = false;
                m_instantDashRequested = false;
            }
        }

        /// <summary>
        /// Keeps the dash going while the current piece is a gap or leads into a negative level
        /// difference. The next piece is checked the same way, but only when it lies inside the
        /// grace distance. Comparing squared lengths avoids a square root: at speed 20 with a 0.5 s
        /// grace, graceDistance is 10 and dist2 is 100. A missing segment or piece also returns
        /// false.
        /// </summary>
        private bool IsSafeToStopDashing()
        {
            Character character = Team.Instance.CurrentCharacter;

            //wait grace period after dash ends before we allow touch controls again
            float graceDistance = character.TrackRunner.CurrentModifiedSpeed * m_gracePeriodTime; 
            float dist2 = graceDistance * graceDistance;

            TrackSegment currentSegment = character.CurrentSegment;
            if(currentSegment == null)
            {
                return false;
            }

            TrackSegment nextSegment = character.CurrentTrack.GetNextSegment(currentSegment);
            if(nextSegment == null)
            {
                return false;
            }

            TrackSegment nextNextSegment = character.CurrentTrack.GetNextSegment(nextSegment);
            if(nextNextSegment == null)
            {
                return false;
            }

            // When CurrentLane has no value, GetValueOrDefault uses lane 0.
            TrackPiece currentPiece = currentSegment.GetPiece(character.CurrentLane.GetValueOrDefault());
            if(currentPiece == null)
            {
                return false;
            }

            TrackPiece nextPiece = nextSegment.GetPiece(character.CurrentLane.GetValueOrDefault());
            if(nextPiece == null)
            {
                return false;
            }

            //taking off during upward slant is not safe
            if (currentPiece.PieceType == TrackPiece.Type.Gap || nextSegment.DiffLevelWithPrevious(currentSegment, (int)currentPiece.PieceLane) < 0)
            {
                return false;
            }

            //finish off the grace distance
            if ((nextPiece.transform.position - character.CurrentPosition).sqrMagnitude < dist2)
            {
                //taking off during upward slant is not safe
                if (nextPiece.PieceType == TrackPiece.Type.Gap || nextNextSegment.DiffLevelWithPrevious(nextSegment, (int)nextPiece.PieceLane) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turn, tunnel and death cases drop the request, so the player has to ask again. Enerbeam
        /// and resurrection only postpone it, and the request is retried on the next frame.
        /// </summary>
        private bool CanStartDashingAndClearRequestIfNeeded()
        {
            Character character = Team.Instance.CurrentCharacter;
            TrackSegment currentSegment = character.CurrentSegment;
            TrackPiece anchor = currentSegment.GetPiece(character.CurrentLane.GetValueOrDefault());

            //busy turning
            if (anchor.PieceType == TrackPiece.Type.Tunnel ||
                anchor.PieceType == TrackPiece.Type.TurnLeft ||
                anchor.PieceType == TrackPiece.Type.TurnRight)
            {
                //request gets processed immediately, we dont want to allow this to trigger again later on
                m_dashRequested = false;
                return false;
            }

            if (character.isOnEnerbeam() || character.MainTrackMovementController.IsJumpingToEnerbeam())
            {
                return false;
            }

            if (character.MainTrackMovementController.IsResurrecting())
            {
                return false;
            }

            //reset dash if we are in a deadstate
            if (character.MainTrackMovementController.IsDeadState)
            {
                //request gets processed immediately, we dont want to allow this to trigger again later on
                m_dashRequested = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// A tunnel piece pauses the drain at once. A turn pauses it only after progression through
        /// the segment reaches m_progressOnTurnBeforePausingDash.
        /// </summary>
        private bool IsForcedStopNeeded()
        {
            Character character = Team.Instance.CurrentCharacter;

            TrackSegment currentSegment = character.CurrentSegment;
            TrackPiece anchor = currentSegment.GetPiece(character.CurrentLane.GetValueOrDefault());

            if (anchor.PieceType == TrackPiece.Type.Tunnel
                || ((anchor.PieceType == TrackPiece.Type.TurnLeft
                    || anchor.PieceType == TrackPiece.Type.TurnRight)
                && MonoSingleton<Team>.Instance.CurrentCharacter.CurrentSegmentProgression >= m_progressOnTurnBeforePausingDash))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves an empty meter in the Filling state, with every request flag cleared and the
        /// equipped duration sprite's effect switched off.
        /// </summary>
        private void ResetState()
        {
            m_dashCharge = 0;
            m_dashRequested = false;
            m_instantDashRequested = false;
            m_doHeadStart = false;
            m_doFinalDash = false;

            m_dashPausedAt = 0;
            m_state = State.Filling;

            SpriteInstance spriteInstance;
            DashDurationBehaviour dashDurationBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
            if (dashDurationBehaviour != null && spriteInstance != null)
            {
                spriteInstance.SetEffectActive(false);
            }
        }

        private void Event_StartRunning()
        {
            ResetState();
        }

        private void Event_EndRunning(PlayerStateWriter writer, string reason)
        {
            ResetState();
        }

        /// <summary>
        /// Only a run that was in a final dash gets a new one. ResetState clears the flag, so it is
        /// set again afterwards, and the instant request starts a full dash on the next Update.
        /// </summary>
        private void Event_OnRevive()
        {
            if (m_doFinalDash)
            {
                ResetState();
                m_doFinalDash = true;
                RequestInstantDash();
            }
        }

        private void Event_ExitTunnel()
        {
            // A zero value means nothing was paused, so the camera is left as it is.
            if (m_dashPausedAt > 0)
            {
                m_dashPausedAt = 0;
                //resume camera
                CameraStateMachine.Instance.SetState(CameraStates.Dashing);
            }
        }

        private void Event_StartTeamSwap()
        {
            // Only the animation is exited here; the state and charge carry over to the next
            // character.
            if(IsDashing)
            {
                Team.Instance.CurrentCharacter.AnimationController.TriggerExitDashing();
            }
        }

        private void Event_TeamSwapCharacterSelected()
        {
            // Tests m_dashPausedAt rather than IsDashing, so the dash animation is re-entered only
            // for a dash whose drain is paused.
            if (m_dashPausedAt > 0)
            {
                Team.Instance.CurrentCharacter.AnimationController.TriggerEnterDashing();
            }
        }
    }
}
