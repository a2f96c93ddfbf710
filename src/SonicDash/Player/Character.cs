/*
 * Drives one playable runner in a Unity scene. It owns the main track movement controller and the
 * enerbeam controller, plus collision, animation and invincibility, and it ticks them from
 * FixedUpdate, Update and LateUpdate unless the character is hibernating. Whichever of the two
 * movement controllers is enabled decides what the track, segment, piece, lane and progress
 * queries return, so methods that switch controllers change what the rest of the game sees.
 * Power-ups are kept as bits in m_flags with one countdown timer each, and a mode ends when its
 * timer drops below zero. Start must run first, because it loads m_parameters and the swap
 * controller that most methods read, and it subscribes to the run lifecycle events.
 */
using UnityEngine;

using SonicDash.Constants;
using SonicDash.Track;
using SonicDash.Utils;
using SonicDash.Inventory;
using SonicDash.Gameplay;
using SonicDash.SpriteBehaviour;
using SonicDash.UI;
using SonicDash.UI.Content;
using System.Collections.Generic;
using SonicDash.Player.Components;
using SonicDash.Rings;
using SonicDash.Sprites;

namespace SonicDash.Player
{
    public class Character : MonoBehaviour
    {
        #region Flags

        /// <summary>
        /// Bit values for m_flags; each power-up mode owns one bit and is tested through the
        /// BitFlags32 isSet and set calls in the Powerups region.
        /// </summary>
        [System.Flags]
        private enum Flags
        {
            SmashMode = 1 << 1,
            MagnetMode = 1 << 2,
            ShieldMode = 1 << 3,
            ScoreDoublerMode = 1 << 4
        }

        #endregion

        

        private CharacterParameters         m_parameters;
        private TeamSwapCharacterInformation m_teamSwapInfo;

        private CharacterDefines.Type m_characterDefineType;

        /// <summary>
        /// Seconds left for each timed power-up, counted down in UpdatePowerUpAbilities; a value of
        /// zero only ends a mode on the next Update that finds its flag still set.
        /// </summary>
        private float m_magnetModeTimer = 0f;
        private float m_shieldModeTimer = 0f;
        private float m_scoreDoublerModeTimer = 0f;

        /// <summary>
        /// Stored input wish; EnableInput combines it with the pause state, so read EnableInput
        /// rather than this field.
        /// </summary>
        private bool m_characterInputEnabled = false;

        /// <summary>
        /// Active power-up bits; Event_StartRunning clears it by assigning zero, which skips the
        /// per-mode expire hooks.
        /// </summary>
        private BitFlags32 m_flags = (BitFlags32)0;

        #region Editor Serialized Properties

        [SerializeField]
        private MainTrackMovementController m_MainTrackMovementController;

        [SerializeField]
        private EnerbeamController m_beamController = new EnerbeamController();

        /// <summary>
        /// Filled by GetComponent in Start rather than by the inspector, so it is null until Start
        /// has run.
        /// </summary>
        private CharacterSwapController m_characterSwapController;

        [SerializeField]
        private Player.Components.AnimationController m_animationController;

        [SerializeField]
        private TrackCollisionController m_trackCollision;

        [SerializeField]
        private Invincibility m_invincibility;

        [SerializeField]
        private GameObject m_renderableGameObject;

        [SerializeField]
        private GameObject m_headBone;

        [SerializeField]
        private GameObject m_handBone;

        [SerializeField]
        private GameObject m_skeletonRoot;

        [SerializeField]
        private GameObject m_shadow;

        [SerializeField]
        private GameObject m_shieldObject;

        [SerializeField]
        private GameObject m_spriteTargetCenter;

        [SerializeField]
        private GameObject m_spriteTargetLeft;

        [SerializeField]
        private GameObject m_spriteTargetRight;

        [SerializeField]
        private Color m_enerbeamWhipColour = Color.white;

        [SerializeField]
        private NearMissController m_nearMissDetector;

        [SerializeField]
        private JumpDetectionController m_jumpDetector;

        #endregion

        #region Properties Accessors

        public static float SpeedTimer
        {
            get;
            private set;
        }

        public Player.Components.CharacterSwapController SwapController
        {
            get { return m_characterSwapController; }
        }

        public Player.Components.AnimationController AnimationController
        {
            get { return m_animationController; }
        }

        public MainTrackMovementController MainTrackMovementController
        {
            get { return m_MainTrackMovementController; }
        }

        public TrackCollisionController TrackCollisionController
        {
            get { return m_trackCollision; }
        }

        public Invincibility Invincibility
        {
            get { return m_invincibility; }
        }

        public EnerbeamController EnerbeamController
        {
            get { return m_beamController; }
        }

        public TrackRunner TrackRunner
        {
            get { return m_MainTrackMovementController.TrackRunner; }
        }

        public string StateText
        {
            get { return m_MainTrackMovementController.StateName; }
        }

        public bool Hibernate { get; set; }
        /// <summary>
        /// Pausing makes the getter return false without touching the stored value, so input comes
        /// back on unpause: set true, pause gives false, unpause gives true again.
        /// </summary>
        public bool EnableInput
        {
            get { return m_characterInputEnabled && !PauseSystem.Instance.IsPaused; }
            set { m_characterInputEnabled = value; }
        }
        public bool IsAlive { get; private set; }

        public GameObject HeadBone
        {
            get { return m_headBone; }
        }

        public GameObject HandBone
        {
            get { return m_handBone; }
        }

        public GameObject RenderableGameObject
        {
            get { return m_renderableGameObject; }
        }

        public GameObject SpriteTargetCenter
        {
            get { return m_spriteTargetCenter; }
        }

        public GameObject SpriteTargetLeft
        {
            get { return m_spriteTargetLeft; }
        }

        public GameObject SpriteTargetRight
        {
            get { return m_spriteTargetRight; }
        }

        public Color EnerbeamWhipColour
        {
            get { return m_enerbeamWhipColour; }
        }

        /// <summary>
        /// Example: beam position (0, 5, 10) with CurrentDistance 2 yields (0, 3, 10), and the
        /// rotation is the beam orientation unchanged.
        /// </summary>
        public void GetEnerbeamTransform(out Vector3 enerbeamPosition, out Quaternion enerbeamRotation)
        {
            // we have the beam travel under the char so it remains visible throughout the swording effect
            enerbeamPosition = m_beamController.Position - (Vector3.up * m_beamController.CurrentDistance);
            enerbeamRotation = m_beamController.Orientation;
        }

        public NearMissController NearMissDetector
        {
            get { return m_nearMissDetector; }
        }

        public JumpDetectionController JumpDetector
        {
            get { return m_jumpDetector; }
        }

        public float DashingChargePerRing
        {
            get { return m_parameters.m_dashingChargePerRing; }
        }

        public float DashDuration
        {
            get { return m_parameters.m_dashDuration; }
        }

        public float DashingSpeedMultiplier
        {
            get { return m_parameters.m_dashingSpeedMultiplier; }
        }

        public float EnerbeamHangingDistance
        {
            get { return m_beamController.EnerbeamHangingDistance; }
        }

        public float EnerbeamLaunchTime
        {
            get { return m_beamController.EnerbeamLaunchTime; }
        }

        public float EnerbeamMaxAngle
        {
            get { return m_beamController.EnerbeamMaxAngle; }
        }

        /// <summary>
        /// Counts the cost tiers of the vendor's "Revive" product, so the number of paid revives
        /// follows the shop data rather than m_parameters.
        /// </summary>
        public int MaxNumRevives
        {
            get 
            {
                VendorProduct reviveProduct = Vendor.Instance.GetProduct("Revive");
                return reviveProduct.GetCostIndexCount();
            }
        }

        public int MaxNumAdRevives
        {
            get { return m_parameters.m_numAdRevives; }
        }

        
        public float CooldownTimeBetweenNearMisses
        {
            get { return m_parameters.m_cooldownTimeBetweenNearMisses; }
        }
        

        /// <summary>
        /// Indices outside 0 to MaxNumRevives - 1 give a cost of 0; for example, with three tiers,
        /// index 3 or -1 returns 0. A valid index reads the matching entry of m_reviveCosts, which
        /// must hold at least MaxNumRevives entries.
        /// </summary>
        public int GetReviveCost(int index)
        {
            if (index >= 0 && index < MaxNumRevives)
            {
                return m_parameters.m_reviveCosts[index];
            }

            return 0;
        }

        /// <summary>
        /// The main track controller wins when it is enabled, then the enerbeam; with both
        /// disabled, for example after RemoveMainTrackMovementController, the result is null.
        /// </summary>
        public Track.Track CurrentTrack
        {
            get
            {
                if (m_MainTrackMovementController != null && m_MainTrackMovementController.Enabled)
                {
                    return m_MainTrackMovementController.TrackRunner.GetCurrentTrack();
                }

                if (m_beamController != null && m_beamController.Enabled)
                {
                    return m_beamController.GetCurrentTrack();
                }

                return null;
            }
        }

        public TrackSegment CurrentSegment
        {
            get
            {
                if (m_MainTrackMovementController != null && m_MainTrackMovementController.Enabled)
                {
                    return m_MainTrackMovementController.TrackRunner.GetCurrentSegment();
                }

                if (m_beamController != null && m_beamController.Enabled)
                {
                    return m_beamController.GetCurrentSegment();
                }

                return null;
            }
        }
        /// <summary>
        /// Unlike CurrentSegment, this falls back to a disabled controller, main track first, so it
        /// still returns a segment while both controllers are switched off.
        /// </summary>
        public TrackSegment LastKnownSegment
        {
            get
            {
                if (m_MainTrackMovementController != null && m_MainTrackMovementController.Enabled)
                {
                    return m_MainTrackMovementController.TrackRunner.GetCurrentSegment();
                }

                if (m_beamController != null && m_beamController.Enabled)
                {
                    return m_beamController.GetCurrentSegment();
                }

                if(m_MainTrackMovementController != null)
                {
                    return m_MainTrackMovementController.TrackRunner.GetCurrentSegment();
                }

                if (m_beamController != null)
                {
                    return m_beamController.GetCurrentSegment();
                }

                return null;
            }
        }


        public TrackPiece CurrentPiece
        {
            get
            {
                if (m_MainTrackMovementController != null && m_MainTrackMovementController.Enabled)
                {
                    return m_MainTrackMovementController.TrackRunner.GetCurrentPiece();
                }

                if (m_beamController != null && m_beamController.Enabled)
                {
                    return m_beamController.GetCurrentPiece();
                }

                return null;
            }
        }

        /// <summary>
        /// On the enerbeam the lane is reported as Middle; null means neither controller is
        /// enabled.
        /// </summary>
        public TrackPiece.Lane? CurrentLane
        {
            get
            {
                if (m_MainTrackMovementController != null && m_MainTrackMovementController.Enabled)
                {
                    return m_MainTrackMovementController.TrackRunner.GetCurrentLane();
                }

                if (m_beamController != null && m_beamController.Enabled)
                {
                    return TrackPiece.Lane.Middle;
                }

                return null;
            }
        }

        /// <summary>
        /// Spline progress of whichever controller is enabled, or 0 when none is.
        /// </summary>
        public float CurrentSegmentProgression
        {
            get
            {
                if (m_MainTrackMovementController != null && m_MainTrackMovementController.Enabled)
                {
                    return m_MainTrackMovementController.TrackRunner.SplineProgress;
                }

                if (m_beamController != null && m_beamController.Enabled)
                {
                    return m_beamController.SplineProgress;
                }

                return 0f;
            }
        }


        public Vector3 CurrentPosition
        {
            get { return transform.position; }
        }

        /// <summary>
        /// The position captured at the start of the last non-hibernating Update, before that
        /// frame's Update-driven movement ran.
        /// </summary>
        public Vector3 PreviousPosition
        {
            get { return m_previousPosition; }
        }
        
        public float VariableGapProportionOfTotalJumpDistance
        {
            get { return m_parameters.m_variableGapProportionOfTotalJumpDistance; }
        }

        public float JumpTimeLength
        {
            get { return m_MainTrackMovementController.JumpTimeLength; }
        }

        public float JumpHeight
        {
            get { return m_MainTrackMovementController.JumpHeight; }
        }

        public float SpringJumpHeight
        {
            get { return m_MainTrackMovementController.SpringJumpHeight; }
        }


        public float CurrentSpeed
        {
            get { return TrackRunner.CurrentSpeed; }
        }


        #endregion

        public void SetCharType(CharacterDefines.Type charType)
        {
            m_characterDefineType = charType;
        }

        public void StartTeamSwap(TrackPiece.Lane lane)
        {
            EnableInput = false;
            Hibernate = false;
            
            m_characterSwapController.StartSwap();
        }

        /// <summary>
        /// Turns a team member on or off. Turning it off disables input, hibernates it and stops
        /// its animation and main track movement, while the enerbeam controller is left as it is.
        /// Turning it on places it back on the track where the current team character stands.
        /// </summary>
        public void SetActive(bool active)
        {
            EnableInput = active;
            Hibernate = !active;

            AnimationController.Enabled = active;
            MainTrackMovementController.Enabled = active;

            // RejoinTrack uses the current team character's position in the middle lane, so the
            // newly active member appears where the previous one was running.
            if (active)
            {
                Character currentCharacter = Team.Instance.CurrentCharacter;
                MainTrackMovementController.RejoinTrack(currentCharacter.transform.position, TrackPiece.Lane.Middle);
                m_characterSwapController.Deactivate();
            }
        }

        /// <summary>
        /// Disabling both controllers makes CurrentTrack, CurrentPiece and the other track queries
        /// return null until one is enabled again.
        /// </summary>
        public void RemoveMainTrackMovementController(Track.Track.Type destinationLevel)
        {
            m_MainTrackMovementController.Enabled = false;
            m_beamController.Enabled = false;
        }

        /// <summary>
        /// Hands movement from the main track to the enerbeam. The main controller must be off
        /// first so the track queries switch to the beam.
        /// </summary>
        public void MoveToBeam()
        {
            m_MainTrackMovementController.Enabled = false;
            m_beamController.Enabled = true;
            // Enerbeam buffer should include hanger to make tutorial page appear later, when reaching hanger
            m_beamController.SetUpHanger(TracksManager.Instance.GetTrack(Track.Track.Type.Enerbeam), m_parameters.m_enerbeamTutorialPage);
            // Position is recomputed against the enerbeam track from the current transform, so the
            // beam starts where the character is now.
            m_beamController.RecalculatePosition(TracksManager.Instance.GetTrack(Track.Track.Type.Enerbeam), transform.position);
            // The gyro baseline is reset so beam steering is measured from the device attitude at
            // entry.
            SimpleGestureMonitor.Instance.ResetBaseGyroAttitude();
            
            TracksManager.Instance.RemovePlaceablesNearEndOfEnerbeam();
        }

        public int CalcEnerbeamTrackLength()
        {
            return m_beamController.CalcEnerbeamTrackLength();
        }

        /// <summary>
        /// Reports no gap while debug invincibility is on or input is disabled, which includes
        /// while paused, so a gap cannot kill the character in those states.
        /// </summary>
        public bool isOverGap()
        {
            if (m_parameters.m_debugInvincible || !EnableInput)
            {
                return false;
            }

            return TrackRunner.isOverGap();
        }

        /// <summary>
        /// True both while jumping and while in the falling state.
        /// </summary>
        public bool isInAir()
        {
            return m_MainTrackMovementController.IsJumping || m_MainTrackMovementController.IsFallingState;
        }

        public bool isOnRails()
        {
            if (TrackRunner.GetCurrentPiece() != null)
            {
                return TrackRunner.GetCurrentPiece().IsRail;
            }

            return false;
        }

        /// <summary>
        /// True only while the beam controller exists and is enabled; its state is not otherwise
        /// checked.
        /// </summary>
        public bool isOnEnerbeam()
        {
            if (m_beamController != null)
            {
                return m_beamController.Enabled;
            }
            return false;
        }

        /// <summary>
        /// Banishes placeables within m_dashEndClearDistance of the current position in every
        /// segment of the current track. It needs an enabled movement controller, because
        /// CurrentTrack is read on each pass and is null otherwise.
        /// </summary>
        public void ClearPlaceablesAfterDash()
        {
            for (int i = 0; i < CurrentTrack.m_segments.Count; i++)
            {
                CurrentTrack.BanishPlaceablesAround(CurrentTrack.m_segments[i], CurrentPosition, m_parameters.m_dashEndClearDistance, true, true);
            }
        }

        /// <summary>
        /// Same sweep as ClearPlaceablesAfterDash but with m_afterReviveClearDistance, so the
        /// revived character is not dropped straight into an obstacle.
        /// </summary>
        public void ClearPlaceablesAfterRevive()
        {
            for (int i = 0; i < CurrentTrack.m_segments.Count; i++)
            {
                CurrentTrack.BanishPlaceablesAround(CurrentTrack.m_segments[i], CurrentPosition, m_parameters.m_afterReviveClearDistance, true, true);
            }
        }

        /// <summary>
        /// Mines map to Mine and traps to Spike; any other obstacle type maps to None before
        /// delegating to the threat overload.
        /// </summary>
        public bool ProtectedAgainst(TrackObstacle.Type obstacle)
        {
            ProtectionAbility.ThreatType type = ProtectionAbility.ThreatType.None;

            if (obstacle == TrackObstacle.Type.Mine)
            {
                type = ProtectionAbility.ThreatType.Mine;
            }

            if (obstacle == TrackObstacle.Type.Trap)
            {
                type = ProtectionAbility.ThreatType.Spike;
            }

            return ProtectedAgainst(type);
        }

        /// <summary>
        /// MotoBug maps to MotoBug, both bee kinds to BuzzBomber, Crab to Crabmeat, and any other
        /// kind to None.
        /// </summary>
        public bool ProtectedAgainst(Objects.Enemy enemy)
        {
            ProtectionAbility.ThreatType type = ProtectionAbility.ThreatType.None;

            switch (enemy.m_kind)
            {
                case Objects.Enemy.Kind.MotoBug:
                    {
                        type = ProtectionAbility.ThreatType.MotoBug;
                    }
                    break;

                case Objects.Enemy.Kind.Bee:
                case Objects.Enemy.Kind.BeeWithAttack:
                    {
                        type = ProtectionAbility.ThreatType.BuzzBomber;
                    }
                    break;

                case Objects.Enemy.Kind.Crab:
                    {
                        type = ProtectionAbility.ThreatType.Crabmeat;
                    }
                    break;

                default:
                    {
                        type = ProtectionAbility.ThreatType.None;
                    }
                    break;
            }

            return ProtectedAgainst(type);
        }

        public bool ProtectedAgainst(ProtectionAbility.ThreatType threat)
        {
            if (threat == ProtectionAbility.ThreatType.None)
            {
                return false;
            }

            return false;
        }

        public TeamSwapCharacterInformation GetTeamSwapInfo()
        {
            return m_teamSwapInfo;
        }

        public CharacterDefines.Type GetCharacterType()
        {
            return m_characterDefineType;
        }


        #region Event Handlers

        /// <summary>
        /// Setup that every later call relies on: parameters, sub-controller initialisation and
        /// event subscriptions all happen here.
        /// </summary>
        void Start()
        {
            CharacterParametersOverride characterParamOverride = gameObject.GetComponentInChildren<CharacterParametersOverride>();
            // A CharacterParametersOverride on this object or a child replaces the shared default
            // parameters for this character only.
            m_parameters = null == characterParamOverride ? CharacterDefaultParameters.Instance.m_characterParameters : characterParamOverride.m_characterParameters;

            m_teamSwapInfo = gameObject.GetComponentInChildren<TeamSwapCharacterInformation>();
            // The sub-controllers are initialised with this character after the parameters are
            // loaded, so their setup can read them.
            m_characterSwapController = GetComponent<CharacterSwapController>();

            m_MainTrackMovementController.Initialise(this, TracksManager.Instance.m_speedDescriptor);
            m_trackCollision.Initialise(this);
            m_beamController.Initialise(this, TracksManager.Instance.m_speedDescriptor);
            m_animationController.Initialise(this);
            m_invincibility.Initialise(this);

            HLEventDispatch.RegisterInterest("ResetRunning", this);
            // StartRunning is registered at highest priority and EndRunning at lowest, so this
            // character resets before other listeners at run start and tidies up after them at run
            // end.
            HLEventDispatch.RegisterInterest("StartRunning", this, HLEventDispatch.Priority.Highest);
            HLEventDispatch.RegisterInterest("EndRunning", this, HLEventDispatch.Priority.Lowest);
            HLEventDispatch.RegisterInterest("EndTeamSwap", this);
            HLEventDispatch.RegisterInterest("EnterTunnel", this);
            HLEventDispatch.RegisterInterest("ExitTunnel", this);
            HLEventDispatch.RegisterInterest("ResetToOrigin", this);
            HLEventDispatch.RegisterInterest("CutsceneFinished", this);
            HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);

            // Without projector shadow support, the shadow object is destroyed and nulled, and the
            // null checks in Update then skip it.
            if (!SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.ProjectorShadows) && m_shadow != null)
            {
                Destroy(m_shadow);
                m_shadow = null;
            }
        }

        /// <summary>
        /// Drops every event subscription made in Start so the dispatcher no longer targets this
        /// destroyed object.
        /// </summary>
        void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        /// <summary>
        /// Only the main track controller takes a fixed-step tick, using TimeDelta.Delta;
        /// hibernating characters skip it.
        /// </summary>
        void FixedUpdate()
        {
            if (Hibernate)
            {
                return;
            }

            if (m_MainTrackMovementController != null)
            {
                m_MainTrackMovementController.FixedUpdate(TimeDelta.Delta);
            }
        }

        Vector3 m_previousPosition = Vector3.zero;

        /// <summary>
        /// Per-frame order: visibility for hibernation, previous position, ability check, power-up
        /// timers, then the main movement, invincibility, beam and animation updates.
        /// </summary>
        void Update()
        {
            if (Hibernate)
            {
                // The hide runs once per transition, when the renderable is still active. It also
                // switches off all colliders and the shadow, so a hibernating member cannot be
                // hit.
                if (m_renderableGameObject != null && m_renderableGameObject.activeSelf)
                {
                    m_renderableGameObject.SetActive(false);
                    m_trackCollision.DisableAllColliders();

                    if (m_shadow != null)
                    {
                        m_shadow.SetActive(false);
                    }
                }

                return;
            }

            // Waking reverses the hide but enables only the standard collider, not every collider.
            if (m_renderableGameObject != null && !m_renderableGameObject.activeSelf)
            {
                m_renderableGameObject.SetActive(true);
                m_trackCollision.EnableStandardCollider();

                if (m_shadow != null)
                {
                    m_shadow.SetActive(true);
                }
            }

            // Captured before this frame's movement update so PreviousPosition and CurrentPosition
            // can be compared after it.
            m_previousPosition = transform.position;

            if(CharacterAbilityLevels.Instance != null)
            {
                CharacterAbilityLevels.Instance.CheckAbilityStatus(m_animationController, m_characterDefineType);
            }

            // Timers tick before movement, so a mode that expires this frame is already off when
            // the movement controller updates.
            UpdatePowerUpAbilities();

            if (m_MainTrackMovementController != null)
            {
                m_MainTrackMovementController.Update(TimeDelta.Delta);
            }

            if (m_invincibility != null)
            {
                m_invincibility.Update(TimeDelta.Delta);
            }

            if (m_beamController != null)
            {
                m_beamController.Update(TimeDelta.Delta);
            }

            if (m_animationController != null)
            {
                m_animationController.Update();
            }
        }
 
        /// <summary>
        /// Each active mode loses Time.deltaTime and ends once its timer falls below zero. For
        /// example, a timer of 0.01 with a delta of 0.016 becomes -0.006 and the mode is switched
        /// off that frame.
        /// </summary>
        private void UpdatePowerUpAbilities()
        {
            if(IsInMagnetMode())
			{
				m_magnetModeTimer -= Time.deltaTime;
				if(m_magnetModeTimer < 0.0f)
				{
					// Magnet expiry is sent with All, so SetMagnetMode also looks up and switches
					// off any ring magnet duration sprite effect.
					SetMagnetMode(false, Gameplay.Magnetizer.MagneticObject.All);
					HLEventDispatch.GenerateEvent("OnMagnetEnded");
				}
			}

            if (m_flags.isSet((int)Flags.ShieldMode))
			{
				m_shieldModeTimer -= Time.deltaTime;
				if(m_shieldModeTimer < 0.0f)
				{
					SetShieldMode( false );
				}
			}

			if (m_flags.isSet((int)Flags.ScoreDoublerMode))
			{
				m_scoreDoublerModeTimer -= Time.deltaTime;
				if(m_scoreDoublerModeTimer < 0.0f)
				{
					SetScoreDoublerMode( false );
				}
			}
        }

        /// <summary>
        /// The beam controller gets a LateUpdate pass after all Update calls for the frame.
        /// </summary>
        void LateUpdate()
        {
            if(m_beamController != null)
            {
                m_beamController.LateUpdate();
            }
        }

        /// <summary>
        /// Marks the character dead and shuts the beam down before EndRunning is raised, so
        /// handlers see a finished run.
        /// </summary>
        public void KillPlayer()
        {
            IsAlive = false;
            m_beamController.Shutdown();

            // The writer is disposed right after the event, so handlers must use it during
            // dispatch and not keep it.
            // The run's profile totals go with it, after every handler.
            using (PlayerStateWriter writerStats = new PlayerStateWriter("End of Run"))
            {
                HLEventDispatch.GenerateEvent("EndRunning", writerStats, "Completed");
                PlayerStats.Instance.WriteValuesToPlayerState(writerStats);
            }
        }

        /// <summary>
        /// The writer lives only for the dispatch of OnPlayerDeath and is disposed straight after.
        /// </summary>
        public void GenerateOnPlayerDeathEvent()
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("OnPlayerDeath"))
            {
                HLEventDispatch.GenerateEvent("OnPlayerDeath", writer);
            }
        }

        public void ForceRewind()
        {
            m_MainTrackMovementController.StartRewind();
        }

        public Transform GetRingExplosionPosition()
        {
            return m_skeletonRoot.transform;
        }

        void DoStumble()
        {
            m_invincibility.Invincible = true;
            m_animationController.TriggerStumble();
        }

        /// <summary>
        /// Revive gives invincibility and clears the power-up timers but not the flags. Any mode
        /// still flagged ends on the next Update, because its timer is already at 0, and that runs
        /// its expire hooks.
        /// The speed, held while the revive was pending, rises again.
        /// </summary>
        public void Revive()
        {
            m_invincibility.Invincible = true;
            m_invincibility.JustRespawned = true;

            m_MainTrackMovementController.SetReviveCountDown();
            m_MainTrackMovementController.TrackRunner.IncreaseSpeed = true;
            m_magnetModeTimer = 0.0f;
            m_shieldModeTimer = 0.0f;
            m_scoreDoublerModeTimer = 0.0f;
        }

        /// <summary>
        /// A soft hit is resolved in priority order: a shield absorbs it, otherwise held rings are
        /// lost, and only with no shield and no rings does the character enter the death state.
        /// </summary>
        public void TakeSoftHit(bool tripForwardIfDeath)
        {
            PlayerStats playerStats = PlayerStats.Instance;
            // The run's distance-since-damage stat resets on every soft hit, whichever branch
            // follows.
            playerStats.ResetStat(PlayerStats.Stat.DamageAvoidedDistance_Run);

            // BreakShield only shortens the timer, so the shield stays flagged for up to
            // m_shieldBreakTime before UpdatePowerUpAbilities ends it.
            if (IsInShieldMode())
            {
                BreakShield();
                DoStumble();
            }
            else if (Scoring.Instance.CurrentHeldRings > 0)
            {
                // The stumble makes the character invincible at once, before the ring loss is
                // processed.
                DoStumble();

                RingExplosion.Instance.TriggerRingLoss(Scoring.Instance.CurrentHeldRings);

                // Characters with an unbreakable combo keep it; the protected combo animation
                // plays on the team's current character and an overlay is shown.
                if (!UnbreakableComboController.Instance.CharacterHasUnbreakableCombo(m_characterDefineType))
                {
                    Gameplay.Combo.Instance.BreakCombo();
                }
                else
                {
                    Team.Instance.CurrentCharacter.AnimationController.ProtectedCombo();
                    OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_combo_protected);
                }

                SpriteInstance behaviourParentSprite;
                BankDroppedRingsBehaviour bankDroppedRingsBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<BankDroppedRingsBehaviour>(out behaviourParentSprite);
                if (bankDroppedRingsBehaviour)
                {
                    // The held ring count is scaled by the sprite multiplier and truncated; for
                    // example, 7 rings with a multiplier of 0.5 gives 3.5, which banks 3. A result
                    // of 0 banks nothing and shows no overlay.
                    int ringsToBank = (int)((float)Scoring.Instance.CurrentHeldRings * bankDroppedRingsBehaviour.GetMultiplier(behaviourParentSprite));

                    if (ringsToBank != 0)
                    {
                        Scoring.Instance.BankRingsAmount(ringsToBank);
                        behaviourParentSprite.SetEffectActive(true);

                        SpriteBehaviourOverlay overlay = GuiPageRegistry.Instance.GetGuiPage<SpriteBehaviourOverlay>((int)OverlayPageIdentifier.ingame_spriteBehaviour_addBankedRings);
                        overlay.SetUpRingsBankedOverlay(behaviourParentSprite.DisplayImage, behaviourParentSprite.Parent.PrimaryColour, ringsToBank);
                        OverlaySystem.Instance.ShowPage(overlay);
                    }
                }

                // Held rings are cleared last, because the ring loss and banking steps above both
                // read the count first.
                Scoring.Instance.ResetCurrentHeldRings();
            }
            else
            {
                // tripForwardIfDeath is passed through to pick the death animation direction.
                m_MainTrackMovementController.TriggerDeathState(tripForwardIfDeath);
            }
        }

        public bool IsDebugInvincible()
        {
            return m_parameters.m_debugInvincible;
        }

        /// <summary>
        /// Shows or hides the shield mesh only; the shield flag and timer are managed by
        /// SetShieldMode.
        /// </summary>
        public void SetShieldActive(bool active)
        {
            if (m_shieldObject)
            {
                m_shieldObject.SetActive(active);
            }
        }

        /// <summary>
        /// Editor gizmos: nothing is drawn for orthographic cameras or when no track runner exists.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (Camera.current.isOrthoGraphic)
            {
                return;
            }

            if (TrackRunner == null)
            {
                return;
            }

            // Track runner gizmos wait until two seconds of real time have passed in play mode,
            // giving the runner time to be set up.
            if (Application.isPlaying && Time.realtimeSinceStartup > 2f)
            {
                TrackRunner.DrawGizmos();
            }

            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(transform.position, 0.1f);
        }

        /// <summary>
        /// The reset matrix is premultiplied into the current world matrix, and the new position
        /// and rotation are extracted from the result.
        /// </summary>
        private void Event_ResetToOrigin(Matrix4x4 resetTransform)
        {
            Matrix4x4 worldMat = resetTransform * transform.localToWorldMatrix;

            transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref worldMat);
            transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref worldMat);
            MainTrackMovementController.ResetToOrigin(resetTransform);
            // The runner is recalculated after the transform has moved, so it uses the shifted
            // position.
            m_MainTrackMovementController.TrackRunner.RecalculatePosition(transform.position);
        }

        private void Event_ResetRunning()
        {
            m_beamController.Reset();
        }

        /// <summary>
        /// Puts the character at the origin with no power-ups and reset sub-controllers. Only the
        /// member whose start lane is Middle stays awake; the others hibernate and stay hidden.
        /// </summary>
        private void Event_StartRunning()
        {
            transform.position = Vector3.zero;
            // Assigning zero drops every power-up bit at once without calling the SetXMode(false)
            // expire paths.
            m_flags = (BitFlags32)0;

            TrackPiece.Lane startLane = Team.Instance.getStartLane( this );
            m_MainTrackMovementController.Reset(Vector3.zero, startLane);
            m_trackCollision.Reset();
            m_beamController.Initialise(this, TracksManager.Instance.m_speedDescriptor);
            m_animationController.Reset();
            m_invincibility.Reset();
            m_characterSwapController.Deactivate();
            EnableInput = true;
            IsAlive = true;
            Hibernate = startLane != TrackPiece.Lane.Middle;

            m_renderableGameObject.transform.position = Vector3.zero;
            SetShieldActive(false);

            BonusReviveController.Instance.Reset(GetCharacterType());
        }

        /// <summary>
        /// Stops both movement controllers and zeroes the power-up timers, then removes consumable
        /// sprites through the run's state writer.
        /// </summary>
        private void Event_EndRunning(PlayerStateWriter writer, string reason)
        {
            m_MainTrackMovementController.Enabled = false;
            m_beamController.Enabled = false;
            m_animationController.Reset();
            // With the timers at zero, any mode still flagged is switched off by
            // UpdatePowerUpAbilities on the next non-hibernating Update.
            m_magnetModeTimer = 0.0f;
            m_shieldModeTimer = 0.0f;
            m_scoreDoublerModeTimer = 0.0f;

            RemoveConsumableSprites(writer);
        }

        /// <summary>
        /// Input and speed increase resume together once the swap has finished.
        /// </summary>
        private void Event_EndTeamSwap()
        {
            EnableInput = true;
            m_MainTrackMovementController.TrackRunner.IncreaseSpeed = true;
        }

        private void Event_EnterTunnel()
        {
            m_animationController.EnterTunnel();
        }

        private void Event_ExitTunnel()
        {
            m_animationController.ExitTunnel();
        }

        private void Event_CutsceneFinished()
        {
            m_MainTrackMovementController.TriggerLeaveIntro();
        }

        private void Event_TeamSwapCharacterSelected()
        {
            m_MainTrackMovementController.TriggerLeaveIntro();
        }

        private void SplinePoolTraversalFinished()
        {
            m_MainTrackMovementController.TriggerRailGrinding();
        }

        /// <summary>
        /// Returns control to the main track controller without triggering a fall or rejoining the
        /// track.
        /// </summary>
        private void DirectionalSpringTraversalFinished()
        {
            m_MainTrackMovementController.Enabled = true;
            m_beamController.Enabled = false;
        }

        /// <summary>
        /// Leaving the beam puts the character into the falling state and rejoins the nearest track
        /// position in any lane.
        /// </summary>
        private void EnerbeamFinished()
        {
            m_MainTrackMovementController.Enabled = true;
            m_beamController.Enabled = false;
            m_MainTrackMovementController.TriggerFalling();
            m_MainTrackMovementController.RejoinTrack(transform.position, TrackPiece.Lane.Any);
        }

        /// <summary>
        /// Collisions are forwarded only while an enabled controller reports a current track.
        /// </summary>
        void OnTriggerEnter(UnityEngine.Collider collider)
        {
            if(CurrentTrack != null)
            {
                m_trackCollision.OnTriggerEnter(collider);
            }
        }

        /// <summary>
        /// Walks the first three equipped sprite slots and removes any sprite whose parent type is
        /// Consumable, passing the writer so each removal is recorded. SpriteSlots must hold at
        /// least three entries.
        /// </summary>
        private void RemoveConsumableSprites(PlayerStateWriter writer)
        {
            for (int loop = 0; loop < 3; ++loop)
            {
                int spriteKey = PlayerState.Instance.SpriteSlots[loop];
                SpriteInstance target = SpriteInventory.Instance.GetSprite(spriteKey);
                if (target != null && target.Parent.Type == SpriteDefines.SpriteType.Consumable)
                {
                    SpriteInventory.Instance.Remove(spriteKey, writer);
                }
            }
        }
        #endregion

        #region Powerups

        /// <summary>
        /// Extra duration from an equipped ring magnet sprite applies only to the Rings and All
        /// magnet types. The sprite's effect is toggled to match activate whether the magnet turns
        /// on or off.
        /// </summary>
        public void SetMagnetMode(bool activate, Gameplay.Magnetizer.MagneticObject magnetType)
        {
            float extraDuration = 0;

            if ((magnetType == Gameplay.Magnetizer.MagneticObject.Rings) || (magnetType == Gameplay.Magnetizer.MagneticObject.All))
            {
                SpriteInstance behaviourParentSprite;
                RingMagnetDurationBehaviour durationBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<RingMagnetDurationBehaviour>(out behaviourParentSprite);
                if (durationBehaviour)
                {
                    extraDuration = durationBehaviour.GetExtraDuration(behaviourParentSprite);
                    behaviourParentSprite.SetEffectActive(activate);
                }
            }

            m_flags.set((int)Flags.MagnetMode, activate);
            if(activate)
            {
                AnimationController.MagnetCollect();
                HLEventDispatch.GenerateEvent("OnMagnetActivated", magnetType);

                // The switch has only a default case, so every magnet type gets the base duration
                // plus any extra; for example, 10 plus 5 gives 15 seconds.
                switch( magnetType )
                {
                    default:
                        {
                            m_magnetModeTimer = m_parameters.m_magnetModeDuration + extraDuration;
                        }
                        break;
                }
            }
            else
            {
                AnimationController.MagnetExpire();
            }
        }

        /// <summary>
        /// Toggles the shield flag and the visible shield object together. On activation the timer
        /// is set to the base duration plus any equipped sprite's extra duration.
        /// </summary>
        public void SetShieldMode(bool activate)
        {
            float extraDuration = 0;

            SpriteInstance behaviourParentSprite;
            ShieldDurationBehaviour durationBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<ShieldDurationBehaviour>(out behaviourParentSprite);
            if (durationBehaviour)
            {
                behaviourParentSprite.SetEffectActive(activate);
                extraDuration = durationBehaviour.GetExtraDuration(behaviourParentSprite);
            }

            m_flags.set((int)Flags.ShieldMode, activate);
            SetShieldActive(activate);
            if (activate)
            {
                AnimationController.ShieldCollect();
                m_shieldModeTimer = m_parameters.m_shieldModeDuration + extraDuration;
            }
            else
            {
                AnimationController.ShieldExpire();
            }
        }

        /// <summary>
        /// Caps the remaining shield time rather than ending it now: a timer of 8 with a break time
        /// of 0.5 becomes 0.5, while 0.3 stays 0.3.
        /// </summary>
        public void BreakShield()
        {
            m_shieldModeTimer = Mathf.Min(m_shieldModeTimer, m_parameters.m_shieldBreakTime);
        }

        /// <summary>
        /// Works like SetShieldMode: the equipped sprite's duration value is added to the base
        /// score doubler duration on activation.
        /// </summary>
        public void SetScoreDoublerMode(bool activate)
        {
            float extraDuration = 0;

            SpriteInstance behaviourParentSprite;
            TwoTimesMultiplierDurationBehaviour durationBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<TwoTimesMultiplierDurationBehaviour>(out behaviourParentSprite);
            if (durationBehaviour)
            {
                behaviourParentSprite.SetEffectActive(activate);
                extraDuration = durationBehaviour.GetDurationFactor(behaviourParentSprite);
            }

            m_flags.set((int)Flags.ScoreDoublerMode, activate);
            if (activate)
            {
                AnimationController.ScoreDoublerCollect();
                m_scoreDoublerModeTimer = m_parameters.m_scoreDoublerModeDuration + extraDuration;
            }
            else
            {
                AnimationController.ScoreDoublerExpire();
            }
        }

        public bool IsInSmashMode()
        {
            return m_flags.isSet((int)Flags.SmashMode);
        }

        public bool IsInMagnetMode()
        {
            return m_flags.isSet((int)Flags.MagnetMode);
        }

        public bool IsInShieldMode()
        {
            return m_flags.isSet((int)Flags.ShieldMode);
        }

        public bool IsInScoreDoublerMode()
        {
            return m_flags.isSet((int)Flags.ScoreDoublerMode);
        }
        #endregion
    }
}
