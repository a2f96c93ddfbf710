/*
 * Moves a team member through swap transitions, placing it relative to the current leader's
 * middle-lane transform. Awake picks override or default parameters, builds the state machine and
 * two curve runners, and subscribes to the StartRunning event, which puts the member back in Idle.
 * StartSwap enters Prepare, which sends the leader to Running and any other member to Arriving.
 * Arriving is a curved glide from a fall-back point to the follow spot, after which the member is
 * in Following. StartLeaving glides the member back out to OffScreen, which hibernates the
 * character. The Enter_ and Update_ methods are named after the State values, and this class never
 * calls them directly.
 */
using System;
using SonicDash.Utils;
using UnityEngine;
using SonicDash.Track;

namespace SonicDash.Player.Components
{
    /// <summary>
    /// Component that controls the character in case that is a Flagalong, i.e. there is another
    /// character head of him.
    /// </summary>
    [Serializable]
    public class CharacterSwapController : MonoBehaviour 
    {
        enum State
        {
            Idle,
            Prepare,
            Running,
            Following,
            Leaving,
            Arriving,
            OffScreen,
            SmoothIntoInactive,
        }

        /// <summary>
        /// Built in Awake with this component; Update does nothing while it is null.
        /// </summary>
        StateMachine<State> m_stateMachine;
        /// <summary>
        /// Seconds since entering SmoothIntoInactive; no other state reads it.
        /// </summary>
        float               m_timer;
        /// <summary>
        /// Each runner is reset to zero when its state is entered, and its Evaluate value is the
        /// lerp factor along that glide.
        /// </summary>
        Utils.CurveRunner   m_leavingPattern;
        Utils.CurveRunner   m_arrivingPattern;

        CharacterSwapControllerParameters m_parameters;
        Character                         m_character;

        /// <summary>
        /// A parameters override anywhere under the character takes precedence over the shared
        /// defaults. The curve runners are built after m_parameters is chosen because they read its
        /// curves.
        /// </summary>
        private void Awake()
        {
            Character character = GetComponent<Character>();
            CharacterSwapControllerParametersOverride overrideScript = character.GetComponentInChildren<CharacterSwapControllerParametersOverride>();
            m_parameters = null == overrideScript ? MonoSingleton<CharacterDefaultParameters>.Instance.m_characterSwapControllerParameters : overrideScript.m_characterSwapParameters;
            m_character = character;
            m_stateMachine = new StateMachine<State>(this);
            m_leavingPattern = new SonicDash.Utils.CurveRunner( m_parameters.m_leavingCurve, 0.0f, 1.0f);
            m_arrivingPattern = new SonicDash.Utils.CurveRunner( m_parameters.m_arrivingCurve, 0.0f, 1.0f);
            HLEventDispatch.RegisterInterest("StartRunning", this);
        }

        private void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        void Update() 
        {
            // Once Enter_OffScreen sets Hibernate, neither call runs, so the member stays in
            // OffScreen until Hibernate is cleared.
            if (!m_character.Hibernate && null != m_stateMachine)
            {
                m_stateMachine.UpdateStateChanges();
                
                m_stateMachine.Update();
            }
        }

        private void Event_StartRunning()
        {
            m_stateMachine.SetState(State.Idle);
        }

        public void StartArriving()
        {
            m_stateMachine.SetState(State.Arriving);
        }

        public void StartLeaving()
        {
            m_stateMachine.SetState(State.Leaving);
        }

        public void StartSwap()
        {
            m_stateMachine.SetState(State.Prepare);
        }

        public void Activate()
        {
            m_stateMachine.SetState(State.Running);
        }

        public void Deactivate()
        {
            m_stateMachine.SetState(State.Idle);
        }

        /// <summary>
        /// The leader counts as done on reaching Running and every other member on reaching
        /// Following, so the result is false while Prepare, Arriving or Leaving is active.
        /// </summary>
        public bool hasFinishedSwapping()
        {
            if (m_character == MonoSingleton<Team>.Instance.CurrentCharacter)
            {
                return m_stateMachine.getState() == State.Running;
            }
            else
            {
                return m_stateMachine.getState() == State.Following;
            }
        }

        void Enter_Prepare()
        {
            // Speed increase is paused for the swap. Enter_Running turns it back on, so the leader
            // gets it back at once, while other members keep it off.
            m_character.TrackRunner.IncreaseSpeed = false;

            // It's the current character
            if (m_character == MonoSingleton<Team>.Instance.CurrentCharacter)
            {
                // Let's become running. 
                m_character.TrackRunner.ForceMoveToLane(TrackPiece.Lane.Middle);
                m_stateMachine.SetState(State.Running);
            }
            else
            {
                m_stateMachine.SetState(State.Arriving);
            }
        }

        void Enter_Leaving()
        {
            m_leavingPattern.Reset(0.0f);
        }

        void Update_Leaving()
        {
            // Both end points follow the leader each frame, and endPosition sits
            // m_fallBackDistance behind the follow spot along the leader's forward vector. With a
            // distance of 10 and a curve value of 0.5, the member is 5 units behind its spot.
            m_leavingPattern.Update();
            Character currentCharacter = MonoSingleton<Team>.Instance.CurrentCharacter;
            LightweightTransform currentCharacterTransform = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle);
            Vector3 startFollowPosition = currentCharacterTransform.Location + calculateFollowOffset();
            Vector3 endPosition = startFollowPosition - currentCharacterTransform.Forwards * m_parameters.m_fallBackDistance;
            // Vector3.Lerp clamps its factor to 0..1, so curve values outside that range do not
            // overshoot either end.
            m_character.transform.position = Vector3.Lerp(startFollowPosition, endPosition, m_leavingPattern.Evaluate());
            if (m_leavingPattern.Finished)
            {
                m_stateMachine.SetState(State.OffScreen);
            }
        }

        void Enter_OffScreen()
        {
            // A hibernating character skips this component's Update, so OffScreen has no per-frame
            // work.
            m_character.Hibernate = true;
        }

        void Enter_Arriving()
        {
            // Both controllers are off while Update_Arriving writes the position and rotation
            // itself.
            m_character.MainTrackMovementController.Enabled = false;
            m_character.AnimationController.Enabled = false;
            m_arrivingPattern.Reset(0.0f);
        }

        void Update_Arriving()
        {
            Character currentCharacter = MonoSingleton<Team>.Instance.CurrentCharacter;
            LightweightTransform currentCharacterTransform = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle);
            m_arrivingPattern.Update();
            Vector3 endFollowPosition = currentCharacterTransform.Location + calculateFollowOffset();
            // This mirrors Update_Leaving: the glide starts m_fallBackDistance behind the follow
            // spot, ends on it, and copies the leader's rotation.
            Vector3 startPosition = endFollowPosition - currentCharacterTransform.Forwards * m_parameters.m_fallBackDistance;
            m_character.transform.position = Vector3.Lerp(startPosition, endFollowPosition, m_arrivingPattern.Evaluate());
            m_character.transform.rotation = currentCharacter.transform.rotation;
            if (m_arrivingPattern.Finished)
            {
                m_stateMachine.SetState(State.Following);
            }
        }

        void Enter_Following()
        {
            // Both controllers are switched off first. Only a member whose start lane is Middle
            // gets its movement controller back, and animation stays disabled in every lane.
            m_character.MainTrackMovementController.Enabled = false;
            m_character.AnimationController.Enabled = false;
            TrackPiece.Lane lane = MonoSingleton<Team>.Instance.getStartLane(m_character);
            if (TrackPiece.Lane.Middle == lane)
            {
                // Flagalong center.
                m_character.MainTrackMovementController.Enabled = true;
            }
            else
            {
                m_character.MainTrackMovementController.Enabled = false;
            }
        }

        void Update_Following()
        {
            Character currentCharacter = MonoSingleton<Team>.Instance.CurrentCharacter;
            LightweightTransform currentCharacterTransform = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle);

            // We need the offset
            Vector3 offset = calculateFollowOffset();
            // The member snaps to the follow spot every frame and takes the lane orientation
            // rather than the leader's own rotation. The leader's speed multiplier drives this
            // member's animation speed.
            Vector3 position = currentCharacterTransform.Location + offset;
            m_character.transform.position = position;
            m_character.transform.rotation = currentCharacterTransform.Orientation;
            m_character.AnimationController.SetSpeedProgress(currentCharacter.MainTrackMovementController.SpeedMultiplier);
        }

        void Enter_SmoothIntoInactive()
        {
            m_timer = 0.0f;
        }
        void Update_SmoothIntoInactive()
        {
            // The blend runs from the leader's middle-lane point to the follow spot over
            // m_characterSwapTime. With a swap time of 0.5 s, 0.25 s in gives an amount of 0.5,
            // which is halfway. Clamp01 holds the amount at 1 once the time is used up, and that
            // hands over to Following.
            m_timer += Time.deltaTime;
            float    amount = Mathf.Clamp01(m_timer / m_parameters.m_characterSwapTime);

            Character currentCharacter = MonoSingleton<Team>.Instance.CurrentCharacter;
            LightweightTransform currentCharacterTransform = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle);

            // We need the offset
            Vector3 offset = calculateFollowOffset();
            Vector3 targetPosition = currentCharacterTransform.Location + offset;

            Vector3 amorphousPos = currentCharacterTransform.Location;

            m_character.transform.position = Vector3.Lerp(amorphousPos, targetPosition, amount);
            m_character.transform.rotation = currentCharacter.transform.rotation;

            if (amount >= 1.0f)
            {
                m_stateMachine.SetState(State.Following);
            }
        }

        void Enter_Running()
        {
            m_character.TrackRunner.IncreaseSpeed = true;
        }

        /// <summary>
        /// The start lane decides the side. Left negates the x of the configured offset, while
        /// Middle and Right use it unchanged, so (1.5, 0, -2) becomes (-1.5, 0, -2) on the left.
        /// TransformDirection then rotates the result into the leader's frame, so the offset turns
        /// with the leader.
        /// </summary>
        Vector3 calculateFollowOffset()
        {
            // Offset
            TrackPiece.Lane lane = MonoSingleton<Team>.Instance.getStartLane(m_character);
            Vector3 offset = m_parameters.m_swapOffsetFromCenterLane;
            if (TrackPiece.Lane.Left == lane)
            {
                offset.x = -offset.x;
            }
            offset = MonoSingleton<Team>.Instance.CurrentCharacter.transform.TransformDirection(offset);
            return offset;
        }
    }
}
