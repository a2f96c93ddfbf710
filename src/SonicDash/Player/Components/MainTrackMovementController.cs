using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SonicDash.Track;
using SonicDash.Utils;
using SonicDash.Objects;
using SonicDash.Gameplay;
using SonicDash.FTUE;
using SonicDash.Cameras;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Inventory;
using SonicDash.SpriteBehaviour;
using SonicDash.Sprites;
using SonicDash.Analytics;

namespace SonicDash.Player.Components
{
	using Track = SonicDash.Track.Track;

	/// <summary>
	/// Moves the runner along the main track through a state machine. Per-state behaviour lives in
	/// methods named Enter_X, Exit_X, Update_X, UpdateInput_X, GetMovementMultiplier_X,
	/// OnCollisionEnter_X and isVulnerableToEnemies_X, where X is a State name. Renaming a state or
	/// one of these methods silently detaches its handler.
	/// </summary>
	[System.Serializable]
	public class MainTrackMovementController
	{
		// Private data members
		private MainTrackMovementControllerParameters	m_parameters = null;                          // The movement parameters

		// State machine
		private StateMachine<State>						m_stateMachine = null;						// The state machine
		private Transform								m_playerTransform = null;                   // The player transform

		// Track placement
		private TrackRunner								m_trackRunner = null;                       // Object responsible for running along our current track and handling lane switches etc.
		private float									m_previousJumpHeight = 0;					// The previous jump height

		// Player state and status tracking
		private Vector3									m_previousPosition = Vector3.zero;			// For calculating the direction of travel
		private LightweightTransform					m_previousVirtualTransform;					// Transform describing the player on the track last frame

		private Vector3									m_accelerationStartDirection = Vector3.zero;// This is used to maintain the player's lateral velocity when they are ejected from the track due to a collision
		private float									m_lerpToTargetPosition = 1.0f;

		// Patterns
		private CurveRunner								m_jumpPattern = null;
		private CurveRunner								m_slamPattern = null;
		private CurveRunner								m_rollingPattern = null;
		private CurveRunner								m_dashpaddingPattern = null;
		private CurveRunner								m_accelerationCurve = null;
		private CurveRunner								m_deathReboundPatternY = null;
		private CurveRunner								m_deathTripPatternY = null;

		// Properties
		public bool                     Enabled { get; set; }			                            // Is this medium for movement active?
		public bool						TrackerPaused { get; set; }									// Should the tracker be paused?


		public float                    SpeedMultiplier { get; private set; }			            // The current speed multiplier
		public bool						IsRolling { get; private set; }								// Is the character currently rolling?

		public bool						IsJumping { get { return m_stateMachine.getState() == State.Jumping; } }
		public bool						IsSpringJumping { get { return m_stateMachine.getState() == State.SpringJump; } }
		public bool						IsFallingState { get { return m_stateMachine.getState() == State.Falling; } }
		/// <summary>
		/// RunIntoGap and DecideResurrection count as dead even though the character may still be
		/// moving along the track.
		/// </summary>
		public bool						IsDeadState { get { return m_stateMachine.getState() == State.DeathLayingOnTrack ||
																   m_stateMachine.getState() == State.DeathRebounding ||
																   m_stateMachine.getState() == State.DeathTrip ||
																   m_stateMachine.getState() == State.DeathFalling ||
																	m_stateMachine.getState() == State.DecideResurrection ||
					                                           		m_stateMachine.getState() == State.RunIntoGap; } }
		

		public CauseOfDeath				CauseOfDeathValue { get { return m_causeOfDeath; } }
		
		public TrackRunner              TrackRunner { get { return m_trackRunner; } }				// The optionally modified track runner object
		
		/// <summary>
		/// The jump length is taken from the time of the jump curve's last key, so the curve must
		/// have at least one key.
		/// </summary>
		public float					JumpTimeLength { get { return m_parameters.m_jumpingHeight.keys[ m_parameters.m_jumpingHeight.keys.Length - 1 ].time;  } }
		public float					JumpHeight { get { return m_parameters.m_jumpHeight; } }
		public float					SpringJumpHeight { get { return m_parameters.m_springJumpArcHeight; } }
		
		public string					StateName { get { return m_stateMachine != null ? m_stateMachine.getState().ToString() : "none"; } }

		// Character reference
		private Character				m_character = null;

		private float					m_vulnerableToEnemysGracePeriodTimer = 0;

		private enum State
		{
			Running,
			Jumping,
			Slamming,
			Rolling,
			Falling,
			DeathRebounding,
			DeathTrip,
			DeathLayingOnTrack,
			DeathFalling,
			RailGrinding,
			RailGrindingLaneChanging,
			Rewinding,
			JumpingToRails,
			SpringJump,
			DecideResurrection,
			Resurrecting,
			AnimatedResurrecting,
			DashFixedJump,
			JumpingToEnerbeam,
			PerformingIntro,
			DashPadding,
			RunIntoGap
		}

		public enum CauseOfDeath
		{
			DeathNotDead,
			DeathFall,
			DeathOnTrack,
			DeathTallCollision,

		}

		private CauseOfDeath			m_causeOfDeath = CauseOfDeath.DeathNotDead;

		private enum FloorCheckResult
		{
			AboveTrack,
			OnTrack,
			BelowTrack,
			FallingIntoGap
		}


		// State variables:
		private float					m_fallingVelocity = 0.0f;
		private float					m_initialFallVelocity = 0.0f;

		private float                   m_rollStreakCoolDownTimer = 0.0f;
		private int                     m_rollsInCurrentRollStreak = 0;

		private float					m_reviveSpeedMultiplierCountdown = 0.0f;	// Counts down as we recover from a revive.
		private Vector3					m_sourceRevivePosition = Vector3.zero;


		// DashFixedJump state data
		private float					m_dashFixedJumpLength = 0;
		private float					m_dashFixedJumpHeight = 0;

		// DashFixedJump local state data
		private float					m_dashFixedJumpTime = 0.0f;
		private float					m_dashFixedJumpVeriticalSpeed = 0.0f;

		// Death falling state data
		private float					m_deathFallTimer = 0.0f;
		private bool					m_wasAboveTrack = false;

		// Jumping state data
		private float					m_jumpHeight = 0.0f;
		private Vector3					m_jumpDirection = Vector3.zero;

		// Jump rail state data
		Vector3							m_jumpStartPosition = Vector3.zero;
		float							m_maxTime = 0;
		float							m_apexTime = 0;
		float							m_initialVeriticalSpeed = 0;
		bool							m_abortingJump = false;

		// Perform intro stuff
		bool							m_speedingUpToFullRun = false;
		bool							m_shortIntro = false;

		// RailGrindingLaneChanging state data
		private float					m_onRailsLaneChangePreviousProgress = 0;
		private bool					m_jumpRailToRail = false;

		// Rolling state data
		private GameObject				m_rollUnderAssistObstacle = null;

		// Spring jump state data
		private Vector3					m_springJumpStartPosition = Vector3.zero;
		private float					m_springJumpVeriticalSpeed = 0.0f;

		private float					m_apexHeight = 0.0f;

		// Initialisation
		public MainTrackMovementController()
		{
			m_sourceRevivePosition = Vector3.zero;
			m_jumpDirection = Vector3.zero;
			m_previousPosition = Vector3.zero;
			m_accelerationStartDirection = Vector3.zero;
			m_lerpToTargetPosition = 1.0f;
		}

		public void Initialise( Character character, SpeedDescriptor speedDescriptor )
		{
			m_character = character;
			m_playerTransform = m_character.transform;
			
			MainTrackMovementControllerParametersOverride parametersOverride = character.GetComponentInChildren<MainTrackMovementControllerParametersOverride>();
			// A per-character override component replaces the shared default parameters wholesale.
			m_parameters = (parametersOverride == null) ? CharacterDefaultParameters.Instance.m_mainTrackMovementControllerParameters : parametersOverride.m_mainTrackMovementParameters;
			
			Track track = TracksManager.Instance.GetTrack( Track.Type.Main );
			m_trackRunner = new TrackRunner( track, TrackPiece.Lane.Any, m_playerTransform.position, speedDescriptor, m_parameters.m_laneChangeRatio, m_parameters.m_laneChangeRatioRails, m_parameters.m_laneChangeAcceptableHightLimit );

			// Setup the jump pattern
			m_jumpPattern = new CurveRunner( m_parameters.m_jumpingHeight, 0.0f, 1.0f );

			// Setup the slam pattern
			m_slamPattern = new CurveRunner( m_parameters.m_slamSpeed );

			// Setup the roll pattern
			m_rollingPattern = new CurveRunner( m_parameters.m_rollingSpeedMultiplier );

			// Setup the dashpadding pattern
			m_dashpaddingPattern = new CurveRunner( m_parameters.m_dashpaddingSpeedMultiplier );
			// Starting the pattern at its full duration marks it finished, so no dash-pad speed
			// boost applies until Enter_DashPadding resets it to zero.
			m_dashpaddingPattern.Reset( m_dashpaddingPattern.GetDuration() );

			// Reset the acceleration curve to full duration
			m_accelerationCurve = new CurveRunner( m_parameters.m_postEventAcceleration, 0.0f, 1.0f );
			// Starting at full duration means there is no post-event acceleration ramp on the
			// first run.
			m_accelerationCurve.Reset( m_accelerationCurve.GetDuration() );

			// Define the height pattern to be used to determine rebound jump Y-axis
			m_deathReboundPatternY = new CurveRunner( m_parameters.m_deathReboundVelocityY );
			
			// Define the velocity pattern to be used by track trip death on Y-axis
			m_deathTripPatternY = new CurveRunner( m_parameters.m_deathTripVelocityY );

			// Setup the state machine
			m_stateMachine = new StateMachine<State>( this );
			// Only these extended method names are dispatched per state. Any new per-state hook
			// must also be registered here.
			m_stateMachine.RegisterExtendedMethod( "UpdateInput" );
			m_stateMachine.RegisterExtendedMethod( "GetMovementMultiplier" );
			m_stateMachine.RegisterExtendedMethod( "OnCollisionEnter" );
			m_stateMachine.RegisterExtendedMethod( "isVulnerableToEnemies" );

			// Initialise data
			SpeedMultiplier = 0.0f;
			m_causeOfDeath = CauseOfDeath.DeathNotDead;
		}

		public void Reset( Vector3 closestPostion, TrackPiece.Lane lane )
		{
			Track track = TracksManager.Instance.GetTrack( Track.Type.Main );
			m_trackRunner.RecalculatePosition( track, closestPostion, TrackPiece.Lane.Any );
			m_playerTransform.position = m_trackRunner.Position;
			m_playerTransform.rotation = m_trackRunner.Orientation;		
			m_previousPosition = m_playerTransform.position;

			m_trackRunner.Reset();
            m_stateMachine.SetState( State.Running, false );
			// This line is overridden by the Reset(0) below, so the post-reset acceleration ramp
			// does play from the start.
			m_accelerationCurve.Reset( m_accelerationCurve.GetDuration() );
			m_jumpPattern.Reset( 0.0f );
			m_slamPattern.Reset( 0.0f );
			m_rollingPattern.Reset( 0.0f );
			m_dashpaddingPattern.Reset( m_dashpaddingPattern.GetDuration() );
			m_accelerationCurve.Reset( 0.0f );
			m_reviveSpeedMultiplierCountdown = 0.0f;
			m_accelerationStartDirection = Vector3.zero;
			Enabled = true;
			m_causeOfDeath = CauseOfDeath.DeathNotDead;
		}


		public void SetReviveCountDown()
		{
			m_reviveSpeedMultiplierCountdown = m_parameters.m_speedMultiplierOnRevive.m_Duration;
		}

		public void ForceDeath()
		{
			m_stateMachine.SetState( State.DeathRebounding, false );
		}

		private void UpdateAutoJump()
		{
			if( m_character.TrackRunner.CurrentModifiedSpeed == 0.0f )
			{
				return;
			}

			if( Dashing.Instance.IsDashing || m_character.Invincibility.JustRespawned )
			{
				bool gapJumpTriggered = false;

				if( m_character.CurrentPiece.PieceType == TrackPiece.Type.Gap )
				{
					// The dash auto-jump fires only in the first half of a gap piece: after a
					// quarter of the spline, or once over the gap, and before the halfway point.
					if(	m_character.TrackRunner.SplineProgress > 0.25 || m_character.TrackRunner.isOverGap() )
					{
						if(m_character.TrackRunner.SplineProgress < 0.5)
						{

							if(m_stateMachine.getState() == State.Running || m_stateMachine.getState() == State.RailGrinding || m_stateMachine.getState() == State.RailGrindingLaneChanging)
							{
								// The landing point is taken from knot 2 of the gap piece's
								// spline, so the spline must have at least three knots.
								Vector3 landingPosition = m_character.CurrentPiece.Spline.Knots[2].transform.position;
								Vector3 localToSegment = Quaternion.Inverse( m_character.CurrentSegment.transform.rotation ) * (landingPosition - m_character.CurrentPosition);

								// The forward distance is measured in segment space, so the jump
								// length ignores sideways offset.
								m_dashFixedJumpLength = localToSegment.z;
								m_dashFixedJumpHeight = 0.0f;
						
								m_stateMachine.SetState( State.DashFixedJump, false );
								gapJumpTriggered = true;
							}
						}
					}
				}

				// This also auto-jumps when a lane switch while dashing or just respawned targets
				// a gap, so the runner clears it instead of falling.
				if( !gapJumpTriggered && m_character.TrackRunner.IsTargetLaneCurrentPositionGap( m_character.TrackRunner.GetTargetLane() ) )
				{
					Vector3 landingPosition = m_character.CurrentPiece.Spline.Knots[2].transform.position;
					Vector3 localToSegment = Quaternion.Inverse( m_character.CurrentSegment.transform.rotation ) * (landingPosition - m_character.CurrentPosition);

					m_dashFixedJumpLength = localToSegment.z;
					m_dashFixedJumpHeight = 0.0f;
						
					m_stateMachine.SetState( State.DashFixedJump, false );		
				}

				// Allows only one downward-step check per segment. The flag re-arms once progress
				// drops back under a quarter, which happens on the next segment.
				if( m_character.TrackRunner.SplineProgress < 0.25 )
				{
					m_dashSegmentChecked = false;	
				}
				else if( m_dashSegmentChecked == false && m_character.TrackRunner.SplineProgress > 0.25 && m_stateMachine.getState() == State.Running )
				{
					m_dashSegmentChecked = true;
					
					TrackSegment nextSegment =	m_character.CurrentTrack.GetNextSegment( m_character.CurrentSegment );

					if( nextSegment != null )
					{
						// The loop index is never used. The body runs only if the next segment has
						// any obstacles, and the loop breaks on its first hit.
						for( int i = 0; i < nextSegment.TrackObstacles.Count; i++  )
						{
							// A negative level difference means the next segment is lower, so a
							// fixed jump carries the runner down to its piece in the current lane.
							if( nextSegment.DiffLevelWithPrevious( m_character.CurrentSegment, (int) m_character.CurrentLane.GetValueOrDefault() ) < 0 )
							{
								Vector3 localToSegment = Quaternion.Inverse( nextSegment.transform.rotation ) * (nextSegment.GetPiece( m_character.CurrentLane.GetValueOrDefault() ).transform.position - m_character.CurrentPosition);

								m_dashFixedJumpLength = localToSegment.z;
								m_dashFixedJumpHeight = localToSegment.y;
						
								m_stateMachine.SetState( State.DashFixedJump, false );	
								break;
							}
						}
					}
				}
			}
		}
		
		public void Update( float timeDelta )
		{
			if (null == m_playerTransform)
			{
				return;
			}
			
			if( Enabled == false )
			{
				return;
			}
			
			if( m_character.EnableInput )
			{
				UpdateInput();
			}
			
		}

		bool m_dashSegmentChecked = false;

		// Update
		public void FixedUpdate( float timeDelta )
		{
			// Increment the roll streak cooldown timer
			m_rollStreakCoolDownTimer += Time.deltaTime;

			// Check the player transform
			if ( null == m_playerTransform )
			{
				return;
			}

			// Sampled before the Enabled check, so RejoinTrack's velocity estimate stays valid
			// across disabled frames.
			m_previousPosition = m_playerTransform.position;
			
			// Check the enabled flag
			if( Enabled == false )
			{
				return;
			}

			// Pending state changes are applied first, so this frame's movement runs in the new
			// state.
			m_stateMachine.UpdateStateChanges(false);

			m_accelerationCurve.Update();

			// Update the enemy vulnerability grace period
			m_vulnerableToEnemysGracePeriodTimer = Mathf.Max( m_vulnerableToEnemysGracePeriodTimer - Time.deltaTime, 0.0f );
			
			// Work out our new speed multiplier
			float fixedSpeedMult = 0.0f;
			if ( false == TrackerPaused )
			{
				// Get the base multiplier
				fixedSpeedMult = GetMovementMultiplier();

				// Multiply this by the rails speed multiplier if on the rails
				if ( m_character.isOnRails() )
				{
					fixedSpeedMult *= m_parameters.m_railsSpeedMultiplier;
				}

				// If we're counting down after a revive we need to multiply the current
				// speed multiplier by the normalised counter.
				if ( m_reviveSpeedMultiplierCountdown > 0.0f )
				{
					// Reduce the timer and clamp it if it goes negative
					m_reviveSpeedMultiplierCountdown -= timeDelta;
					if ( m_reviveSpeedMultiplierCountdown < 0.0f )
					{
						m_reviveSpeedMultiplierCountdown = 0.0f;
					}

					// Normalise the value so it goes from 0 down to min
					float normCounter = ( m_parameters.m_speedMultiplierOnRevive.m_Duration - m_reviveSpeedMultiplierCountdown ) / m_parameters.m_speedMultiplierOnRevive.m_Duration;

					// Evaluate the revive curve at this point and lerp between the min and max speeds
					float reviveSpeedMult = m_parameters.m_speedMultiplierOnRevive.m_ProgressCurve.Evaluate( normCounter );
					// The curve output is a blend factor between the minimum and maximum revive
					// speed, not a speed itself.
					reviveSpeedMult = Mathf.Lerp( m_parameters.m_speedMultiplierOnRevive.m_minSpeed, m_parameters.m_speedMultiplierOnRevive.m_MaxSpeed, reviveSpeedMult );

					// Mutliply by the base multiplier
					fixedSpeedMult *= reviveSpeedMult;
				}
			}
			
			SpeedMultiplier = fixedSpeedMult;

			// Update the movement along the track
			m_trackRunner.Update( m_playerTransform.position, fixedSpeedMult );

			// Increment the virtual transform lerp
			m_lerpToTargetPosition += TimeDelta.Delta * 0.5f;
			m_lerpToTargetPosition = Mathf.Clamp01( m_lerpToTargetPosition );

			// Update the state machine
			m_stateMachine.Update();			
			
			// Get the virtual transform describing where the player should be relative to the track
			CalculateVirtualTrackPosition( out m_previousVirtualTransform );

			// If we're invalid someone has called the Invalidate method
			if( m_trackRunner.LaneValid == false )
			{
				UpdateInvalidState();
			}

			// Update the auto jump mechanism
			UpdateAutoJump();
		}

		public void TriggerDashpadding()
		{
			m_stateMachine.SetState( State.DashPadding, true );
		}

		public void RejoinTrack( Vector3 closestPosition, TrackPiece.Lane lane )
		{
			Track track = TracksManager.Instance.GetTrack( Track.Type.Main );
			m_trackRunner.RecalculatePosition( track, closestPosition, lane );

			// Restarts the blend from the current position to the new track position, so the
			// runner does not snap.
			m_lerpToTargetPosition = 0.0f;

			// One frame's displacement is kept as an offset added to the source of the blend,
			// which preserves lateral momentum after ejection.
			Vector3 v = m_playerTransform.position - m_previousPosition;
			m_accelerationStartDirection = v;

			CalculateVirtualTrackPosition( out m_previousVirtualTransform );
		}

		public void CancelLaneSwitch()
		{
			m_trackRunner.CancelSwitch();
		}

		// Interface
		public void TriggerDeathState( bool tripForward )
		{
			m_stateMachine.SetState( tripForward ? State.DeathTrip : State.DeathRebounding, false );
		}

		public void TriggerJumpToRails()
		{
			m_stateMachine.SetState( State.JumpingToRails, false );
		}

		public void TriggerSpringJump()
		{
			m_stateMachine.SetState( State.SpringJump, false );
		}

		public void TriggerRailGrinding()
		{
			m_stateMachine.SetState( State.RailGrinding, false );
		}

		public void TriggerJumpToEnerbeam()
		{
			m_stateMachine.SetState( State.JumpingToEnerbeam, false );
		}

		public void TriggerIntro( bool shortVersion )
		{
			m_stateMachine.SetState( State.PerformingIntro, false );
			m_shortIntro = shortVersion;
		}

		public void TriggerLeaveIntro()
		{
			m_accelerationCurve.Reset( 0.0f );
			m_speedingUpToFullRun = true;
		}

		// Interface
		public void TriggerFalling()
		{
			m_stateMachine.SetState( State.Falling, false );
		}

		// Update input handling
		private TrackRunner.Direction? UpdateInputSwitchLanes()
		{
			// How much distance this character has between their position and the desired track position
			var	verticalOffset = m_playerTransform.position.y - m_trackRunner.Position.y;

			// Did a left lane switch happen?
			if ( SimpleGestureMonitor.Instance.SwipeLeftDetected && !FTUEManager.Instance.LeftDisabled )
			{
				// Default if the current lane is Left or unknown; a left swipe from Left keeps
				// Right, which is then not gap-checked.
				TrackPiece.Lane targetLane = TrackPiece.Lane.Right;

				// From right to middle
				if ( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Right )
				{
					targetLane = TrackPiece.Lane.Middle;
				}
				// From middle to left
				else if ( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Middle )
				{
					targetLane = TrackPiece.Lane.Left;
				}

				// We don't allow switching to gaps while dashing
				if ( targetLane != TrackPiece.Lane.Right && Dashing.Instance.IsDashing == true )
				{
					// If the target lane is currently a gap then we can't switch to it
					if ( true == m_trackRunner.IsTargetLaneCurrentPositionGap( targetLane ) )
					{
						// Avoided getting stuck if sliding left on a gap lane.
						return null;
					}
				}

				// Attempt to switch lanes
				if ( m_trackRunner.SwitchLanes( TrackRunner.Direction.Left, false, verticalOffset ) == true )
				{
					return TrackRunner.Direction.Left;
				}
			}

			// Did a right lane switch happen?
			else if ( SimpleGestureMonitor.Instance.SwipeRightDetected && !FTUEManager.Instance.RightDisabled )
			{
				TrackPiece.Lane targetLane = TrackPiece.Lane.Left;

				// From left to middle
				if ( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Left )
				{
					targetLane = TrackPiece.Lane.Middle;
				}
				// From middle to right
				else if ( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Middle )
				{
					targetLane = TrackPiece.Lane.Right;
				}

				// We don't allow switching to gaps while dashing
				if ( targetLane != TrackPiece.Lane.Left && Dashing.Instance.IsDashing == true )
				{
					// If the target lane is currently a gap then we can't switch to it
					if ( true == m_trackRunner.IsTargetLaneCurrentPositionGap( targetLane ) )
					{
						// Avoided getting stuck if sliding right on a gap lane.
						return null;
					}
				}

				if ( m_trackRunner.SwitchLanes( TrackRunner.Direction.Right, false, verticalOffset ) == true )
				{
					return TrackRunner.Direction.Right;
				}
			}

			// No lane switch was requested or possible
			return null;
		}

		private void UpdateInput()
		{
			// Call the update input function of our current state
			m_stateMachine.CallExtendedMethod( "UpdateInput", null );
		}

		// Roll handling functionality
		private void RollIfPossible()
		{
			if ( IsRollPossible() )
			{
				m_stateMachine.SetState( State.Rolling, true );
				
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedRoll,1);
			}
		}

		private bool IsRollPossible()
		{
			if ( Dashing.Instance.IsDashing == true )
			{
				return false;
			}

			// At most m_numRollsPerRollStreak rolls per streak, and a new streak needs the
			// cooldown to have strictly exceeded the minimum time.
			if ( m_rollsInCurrentRollStreak >= m_parameters.m_numRollsPerRollStreak )
			{
				return false;
			}

			if ( m_parameters.m_minTimeBetweenRollStreaks >= m_rollStreakCoolDownTimer )
			{
				return false;
			}

			if ( FTUEManager.Instance.RollDisabled == true )
			{
				return false;
			}

			return true;
		}

		// Jump handling functionality
		public void ForceJump()
		{
			JumpIfPossible();
		}

		public void ForceRoll()
		{
			RollIfPossible();
		}

		public void ForceSlam()
		{
			SlamIfPossible();
		}

		private void JumpIfPossible()
		{
			if ( Dashing.Instance.IsDashing == false )
			{
			    if ( FTUEManager.Instance.JumpDisabled == false )
			    {
			        m_stateMachine.SetState( State.Jumping, false );
					PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.JumpedInTheAir,1);
			    }
			}
		}

		private void SlamIfPossible()
		{		
			if ( Dashing.Instance.IsDashing == false )
			{
				if ( FTUEManager.Instance.RollDisabled == false )
				{
					m_stateMachine.SetState( State.Slamming, false );
				}
			}
		}

		// Extended method handling
		public void OnCollisionEnter( TrackCollisionController.CollisionData collisionData )
		{
			if( collisionData.m_result == TrackCollisionController.Result.Hard )
			{
				if( collisionData.m_collider.transform.parent != null )
				{
					var trackObstacle = collisionData.m_collider.GetComponentInParent<TrackObstacle>();
					// GetComponentInParent may return null for colliders without an obstacle.
					if(trackObstacle != null && (trackObstacle.m_type == TrackObstacle.Type.HalfHeightGapBlocker
					  || trackObstacle.m_type == TrackObstacle.Type.HeightGapBlocker))
					{
						m_causeOfDeath=CauseOfDeath.DeathTallCollision;
					}
				}
			}

			// The cause of death is set before dispatch, so the death states see the
			// tall-collision cause.
			m_stateMachine.CallExtendedMethod( "OnCollisionEnter", collisionData );
		}

		public bool isVulnerabletoEnemies()
		{
			// Check the grace period timer
			if ( m_vulnerableToEnemysGracePeriodTimer > 0.0f )
			{
				return false;
			}

			// Call the per-state function
			bool extendedFunctionExists;
			// States without this hook leave the runner vulnerable by default.
			bool isVulnerable = m_stateMachine.CallExtendedMethod< bool >( "isVulnerableToEnemies", out extendedFunctionExists, null );

			// Is the state making the character invulnerable?
			if ( true == extendedFunctionExists && isVulnerable == false )
			{
				return false;
			}

			// Fall back onto standard behaviour
			return true;
		}

		public void StartRewind()
		{
			m_stateMachine.SetState( State.Rewinding, false );
		}

		public bool IsRewinding()
		{
			return m_stateMachine.getState() == State.Rewinding;
		}

		public void StopRewind()
		{
			m_stateMachine.SetState( State.Running, false );
		}

		public bool isAbleToResurrect()
		{
			return Team.Instance.CanRevive(true) || Team.Instance.CanRevive(false);
		}

		public void Resurrect()
		{
			m_stateMachine.SetState( State.Resurrecting, false );
		}

		public void ResurrectNoDialog()
		{
			m_stateMachine.SetState( State.Resurrecting, false );
		}

		public bool IsResurrecting()
		{
			return m_stateMachine.getState() == State.Resurrecting || m_stateMachine.getState() == State.AnimatedResurrecting;
		}

		public bool IsJumpingToEnerbeam()
		{
			return m_stateMachine.getState() == State.JumpingToEnerbeam;
		}

		private void UpdateInvalidState()
		{
			// Are we currently running on another track?

			if( m_trackRunner.TrackType != Track.Type.Main )
			{
				// Rejoin
				RejoinTrack( this.TrackRunner.Position, TrackPiece.Lane.Any );
				m_stateMachine.SetState( State.Falling, false );
			}
			else
			{
				// Undefined edge case, such as the character crashing into a
				// wall into the side of a boost tower.
			}
		}

		// Per-state speed multiplier functions
		private float GetMovementMultiplier()
		{
			// Call the per-state speed multiplier function
			bool	extendedFunctionFound;
			float	speedMultiplier = m_stateMachine.CallExtendedMethod< float >( "GetMovementMultiplier", out extendedFunctionFound, null );

			// If we didn't find a per-state function then just set to full speed
			if ( false == extendedFunctionFound )
			{
				speedMultiplier = 1.0f;
			}

			// Override the speed up with the jump speed if we're dashing
			if ( Dashing.Instance.IsDashing )
			{
				// While dashing, the dash multiplier stacks on the state's multiplier. The
				// dash-pad pattern does not advance during that time.
				speedMultiplier *= Team.Instance.CurrentCharacter.DashingSpeedMultiplier;
			}
			else if ( !m_dashpaddingPattern.Finished )
			{
				m_dashpaddingPattern.Update();
				speedMultiplier *= m_dashpaddingPattern.Evaluate();
			}

			// Return the result
			return speedMultiplier;
		}

		// Position calculation
		private void CalculateVirtualTrackPosition( out LightweightTransform transform )
		{
			// Starting postion
			Vector3 sourcePosition = m_playerTransform.position + m_accelerationStartDirection;
			// The blend source is never below the track, so ejection blending cannot pull the
			// runner underground.
			if( sourcePosition.y < m_trackRunner.Position.y )
			{
				sourcePosition.y = m_trackRunner.Position.y;
			}

			// Result
			transform = new LightweightTransform();

			// Lerp to the track position
			transform.Location = Vector3.Lerp( sourcePosition, m_trackRunner.Position, m_lerpToTargetPosition );

			// Interpolate the rotations
			transform.Orientation = m_trackRunner.Orientation;
		}

		// Floor checks
		private FloorCheckResult CheckForFloor( Vector3 position, out float distanceToTrack, bool landOnTrack, bool fallIfUnderTrack )
		{
			// Get the target position of the track
			Vector3 trackTargetPosition = m_trackRunner.Position;
			// Past the midpoint of a lane change, the floor reference switches to the target
			// lane's height.
			if ( true == m_trackRunner.ChangingLanes && m_trackRunner.ChangingLaneProgress > 0.5f )
			{
				trackTargetPosition = m_trackRunner.getLaneTransform( m_trackRunner.GetTargetLane() ).Location;
			}

			// m_character.isOverGap() is used mainly if you jump from 1 rail onto another and there is no gap between.
			float overGroundIntersectionTolerance = m_character.isOverGap() ? 0.0f : m_parameters.m_groundIntersectionTolerance;

			// Distance is a positive or negative value, and will be used in the calling functions to correct any errors in the transition between the rails and the normal track state.
			distanceToTrack = position.y - trackTargetPosition.y;
			// We are below the track and the distance between the current location and the track is less than the allowed ground intersection tolerance.
			bool	onTrackBelow = position.y < trackTargetPosition.y && Mathf.Abs( distanceToTrack ) <= overGroundIntersectionTolerance;
			// We are above the track or exactly on the track and the distance between the current location and the track is less than a constant 0.01.
			bool	onTrackAbove = position.y >= trackTargetPosition.y && Mathf.Abs( distanceToTrack ) <= 0.01f;
			

			// Are we within tolerance of hitting the floor?
			if ( m_character.isOverGap() == false && ( onTrackBelow || onTrackAbove ) )
			{
				// If we're not on the track then set the state to running
				if ( true == landOnTrack )
				{
					m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running, false );
					m_character.AnimationController.TriggerLanding();
				}

				// We're on the track
				return FloorCheckResult.OnTrack;
			}
			// Are are we below the track or hit a gap but aren't on a track lower?
			else if ( position.y < trackTargetPosition.y - overGroundIntersectionTolerance || ( m_character.isOverGap() && ( onTrackBelow || onTrackAbove ) ) )
			{	
				// Only fall if the flag is set
				if ( true == fallIfUnderTrack )
				{
					// Are we below the guard rail level?
					if ( position.y < m_trackRunner.getLowestTrackerPosition().y )
					{
						// Only crash into the guard rail if we are actually on track 0
						if ( TrackRunner.GetCurrentTrack().TrackType == Track.Type.Main )
						{
							// If we hit the guard rail then enter death fall
							if( m_character.IsDebugInvincible() || Dashing.Instance.IsDashing )
							{
								return FloorCheckResult.OnTrack;
							}
							else
							{
								m_stateMachine.SetState( State.DeathFalling, false );
							}
						}
						else
						{
							// On a non-main track, going below rejoins the main track and falls
							// onto it instead of dying.
							RejoinTrack( position, TrackRunner.GetCurrentLane() );
							m_stateMachine.SetState( State.Falling, true );
						}
					}
					else
					{
						// Switch to falling mode
						m_stateMachine.SetState( State.Falling, false );	
					}
				}

				// Otherwise return the result
				return m_character.isOverGap() ? FloorCheckResult.FallingIntoGap : FloorCheckResult.BelowTrack;
			}

			// If we're higher than the track we're above the track
			return FloorCheckResult.AboveTrack;
		}

		
		/// <summary>
		/// Re-bases stored positions when the world is shifted back to the origin. Without this,
		/// the next frame's deltas would jump by the shift.
		/// </summary>
		public void ResetToOrigin( Matrix4x4 resetTransform )
		{
			m_previousPosition = resetTransform.MultiplyPoint3x4( m_previousPosition );
			m_previousVirtualTransform.Location = resetTransform.MultiplyPoint3x4( m_previousVirtualTransform.Location );
			m_previousVirtualTransform.Orientation = QuaternionExtensions.ExtractRotationFromMatrix( ref resetTransform ) * m_previousVirtualTransform.Orientation;
		}

		// State callbacks

		private void Enter_AnimatedResurrecting()
		{
			m_character.EnableInput = false;

			m_character.AnimationController.SetTailsReviveTrigger();

			m_sourceRevivePosition = m_character.TrackRunner.Position;

			// Set our position to the nearest rigt/left lane and push it down
			// to the rails.
			m_character.TrackRunner.AdvanceCurrentLaneToNearestNonGap( m_character.transform.position );
		}

		private void Exit_AnimatedResurrecting()
		{
			m_character.EnableInput = true;
		}

		private void Update_AnimatedResurrecting()
		{
			// Animation length depends on the cause: falling into a gap uses the gap revive
			// animation.
			float duration = ( m_causeOfDeath == CauseOfDeath.DeathFall ) ? m_character.AnimationController.ReviveFromGapAnimDuration : m_character.AnimationController.ReviveFromGroundAnimDuration;
			float stateTime = m_stateMachine.getTimeInState() / duration;
			if ( stateTime > 1.0f )
			{
				MenuBloomTransition.Instance.StartTransition( 0.13f, false );
				m_character.ClearPlaceablesAfterRevive();
				HLEventDispatch.GenerateEvent( "OnRevive" );
				m_character.Revive();

				m_stateMachine.SetState( State.Running, false );
			}
			else
			{
				float horSpeed = m_parameters.m_animatedReviveHorizontalMovement.Evaluate( stateTime );
				// The runner glides from the death spot to the nearest non-gap lane, following the
				// curve over normalised time.
				Vector3 newPosition = Vector3.Lerp( m_sourceRevivePosition, m_character.TrackRunner.Position, horSpeed );
				m_character.transform.position = newPosition;
			}
		}

		private float GetMovementMultiplier_AnimatedResurrecting()
		{
			return 0.0f;
		}

		private void Enter_DashFixedJump()
		{
			float effectiveGravity = -9.8f * m_parameters.m_dashFixedJumpGravityMultiplier;
			// Time to cover the gap at the current speed, e.g. 12 units at 24 units/s gives 0.5 s.
			// A speed of zero would divide by zero, which is why UpdateAutoJump returns early when
			// the modified speed is zero.
			m_dashFixedJumpTime = m_dashFixedJumpLength / m_character.TrackRunner.CurrentModifiedSpeed;
			// Solves h = v*t + 0.5*g*t^2 for v, so the arc ends at the landing height exactly when
			// the timer runs out. With h = 0, t = 0.5 and g = -19.6 this gives v = 4.9.
			m_dashFixedJumpVeriticalSpeed = (m_dashFixedJumpHeight - ( 0.5f * effectiveGravity * m_dashFixedJumpTime * m_dashFixedJumpTime ) ) / m_dashFixedJumpTime;
			
			m_character.AnimationController.EnterJump();
		}

		private void Update_DashFixedJump()
		{
			float effectiveGravity = -9.8f * m_parameters.m_dashFixedJumpGravityMultiplier;
			
			Vector3 newPosition = m_playerTransform.position;

			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			Vector3 virtualTrackDelta = virtualTrackTransform.Location - m_playerTransform.position;
			virtualTrackDelta -= Vector3.Project( virtualTrackDelta, Vector3.up );
			
			newPosition += virtualTrackDelta;
			
			m_dashFixedJumpVeriticalSpeed = m_dashFixedJumpVeriticalSpeed + ( effectiveGravity * Time.deltaTime );
			newPosition += Vector3.up * m_dashFixedJumpVeriticalSpeed * Time.deltaTime;
			
			m_dashFixedJumpTime -= Time.deltaTime;
			
			if( m_dashFixedJumpTime <= 0.0f )
			{
				m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running, false );
				m_character.AnimationController.TriggerLanding();
			}
			
			m_playerTransform.position = newPosition;
		}

		private void Exit_DashFixedJump() {}

		private float GetMovementMultiplier_DashFixedJump()
		{
			return 1.0f;
		}

		private void Enter_DashPadding()
		{
			// Restarting the pattern at zero plays the full dash-pad speed curve.
			m_dashpaddingPattern.Reset( 0.0f );

			if ( true == IsRolling )
			{
				m_character.AnimationController.TriggerRollPFX();
			}
			else
			{
				m_character.AnimationController.EnterRoll();
			}
			
			m_character.AnimationController.SetFall( 0.0f );
			m_character.TrackCollisionController.EnableRollingCollider();
			
			IsRolling = true;
			
			// Dash padding counts toward the roll streak just like a manual roll.
			m_rollsInCurrentRollStreak++;
		}

		private void Exit_DashPadding()
		{
			m_character.AnimationController.ExitRoll();
			m_character.TrackCollisionController.EnableStandardCollider();

			IsRolling = false;

			// Only reset the roll streak timer if we exercised at least 2 roll
			// before leaving the rolling state.
			if ( m_rollsInCurrentRollStreak > 1 )
			{
				m_rollStreakCoolDownTimer = 0.0f;
			}

			m_rollsInCurrentRollStreak = 0;
			// A short grace period after rolling keeps enemies from hitting the runner the moment
			// it stands up.
			m_vulnerableToEnemysGracePeriodTimer = m_parameters.m_rollEnemyInvulnerabilityGraceTime;
		}

		private void UpdateInput_DashPadding()
		{
			UpdateInput_Rolling();
		}

		private void Update_DashPadding()
		{
			// Mostly the same as running.
			Update_Running();

			if ( m_dashpaddingPattern.Finished )
			{
				UpdateLeaveRolling();
			}
		}

		private void OnCollisionEnter_DashPadding( TrackCollisionController.CollisionData data )
		{
		}

		private float GetMovementMultiplier_DashPadding()
		{
			return 1.0f;
		}

		private bool isVulnerableToEnemies_DashPadding()
		{
			return false;
		}

		private void Enter_DeathFalling()
		{
			m_deathFallTimer = 0.0f;
			
			m_fallingVelocity = m_initialFallVelocity;
			m_initialFallVelocity = 0.0f;

			m_character.AnimationController.SetFall( 0.0f );
			
			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.Deaths,1);
		}
		
		private void Update_DeathFalling()
		{
			Vector3 newPosition = m_playerTransform.position;

			// Calculate the virtual track position
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			// Work out the villain's movement delta
			Vector3 virtualTrackDelta = virtualTrackTransform.Location - m_playerTransform.position;
			virtualTrackDelta -= Vector3.Project( virtualTrackDelta, Vector3.up );

			// Accumulate the deltas from the falling and glued to track segments
			newPosition += virtualTrackDelta;
			
			// Apply gravity
			m_fallingVelocity = m_fallingVelocity - ( m_parameters.m_fallingAcceleration * Time.deltaTime );

			// Velocity is integrated with Time.deltaTime but moved with TimeDelta.Delta. Both must
			// advance in step.
			Vector3	fallDelta = Vector3.up * m_fallingVelocity * TimeDelta.Delta;
			
			// Accumulate the delta
			newPosition += fallDelta;

			m_playerTransform.position = newPosition;
            
            // Increment +  check the death fall timer
            m_deathFallTimer += Time.deltaTime;
            // The death fall timer runs only while the character is alive, so the death is handled
            // once after m_deathFallTime.
            if ( m_deathFallTimer > m_parameters.m_deathFallTime && m_character.IsAlive)
            {
				FTUEManager.Instance.FirstRunTelemetry();
				// During the tutorial, death rewinds instead of ending the run.
				if( FTUEManager.Instance.TutorialInProgress() )
				{
					m_stateMachine.SetState( State.Rewinding , false);
				}
				else
				{
					m_causeOfDeath = CauseOfDeath.DeathFall;
					if(isAbleToResurrect())
					{
						m_stateMachine.SetState( State.DecideResurrection, false );
					}
					else 
					{
						m_character.GenerateOnPlayerDeathEvent();
						m_character.KillPlayer();
					}
				}
            }
        }

		private float GetMovementMultiplier_DeathFalling()
		{
			return 0.0f;
		}
		private void Enter_DeathLayingOnTrack()
		{
			m_character.AnimationController.TriggerDeathFinish();

			m_character.AnimationController.SetFall( 0.0f );
			
			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.Deaths,1);
		}

		private void Update_DeathLayingOnTrack()
		{
			// Check for the can resurrect flag
			if ( BonusReviveController.Instance.CanUseCharacterBonusRevive( m_character.GetCharacterType() ) )
			{
				m_stateMachine.SetState( State.DecideResurrection, false );
			}
			// Have we been on the track for long enough?
			else if ( m_stateMachine.getTimeInState() > m_parameters.m_deathLyingOnTrackDelay )
			{
				FTUEManager.Instance.FirstRunTelemetry();
				if(FTUEManager.Instance.TutorialInProgress())
				{
					m_stateMachine.SetState(State.Rewinding,false);
				}
				else
				{
					// A tall-collision cause set in OnCollisionEnter is kept rather than
					// overwritten.
					if(m_causeOfDeath != CauseOfDeath.DeathTallCollision)
					{	
						m_causeOfDeath=CauseOfDeath.DeathOnTrack;
					}

					if(isAbleToResurrect())
					{
						m_stateMachine.SetState( State.DecideResurrection, false );
					}
					else 
					{
							m_character.GenerateOnPlayerDeathEvent();
							m_character.KillPlayer();
					}
				}
			}
		}

		private float GetMovementMultiplier_DeathLayingOnTrack()
		{
			return 0.0f;
		}

		private void Enter_DeathRebounding()
		{
			m_character.AnimationController.TriggerReboundDeath();

			m_deathReboundPatternY.Reset( 0.0f );

			m_character.AnimationController.SetFall( 0.0f );
		}

		private void Update_DeathRebounding()
		{
			m_deathReboundPatternY.Update();
			
			// Just move backwards at full speed with a Y velocity
			Vector3 localVelocity = new Vector3( 0.0f, m_deathReboundPatternY.Evaluate(), m_parameters.m_deathReboundZVelocity );
			Vector3 delta = m_character.transform.TransformDirection( localVelocity ) * Time.deltaTime;
			
			Vector3 newPosition = m_character.transform.position + delta;
			
			// Floor checks start only once the rebound is descending, so the upward start never
			// lands straight away.
			if ( localVelocity.y < 0.0f )
			{
				m_trackRunner.RecalculatePosition( m_trackRunner.GetCurrentTrack(), newPosition, TrackPiece.Lane.Any );

				float distanceToTrack;
				var result = CheckForFloor( newPosition, out distanceToTrack, false, false );
				switch( result )
				{
				case FloorCheckResult.AboveTrack:
					break;
					
				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					m_stateMachine.SetState( State.DeathLayingOnTrack, false );
					// Snapped to track height so the body lies on the surface rather than sunk
					// into it.
					newPosition.y = m_trackRunner.Position.y;
					break;
					
				case FloorCheckResult.FallingIntoGap:
					m_stateMachine.SetState( State.DeathFalling, false );
					break;
				}
			}
			
			m_character.transform.position = newPosition;
		}
		
		private float GetMovementMultiplier_DeathRebounding()
		{
			return 0.0f;
		}
		
		private void Enter_DeathTrip()
		{
			m_character.AnimationController.TriggerTripDeath();

			m_deathTripPatternY.Reset( 0.0f );

			m_character.AnimationController.SetFall( 0.0f );
		}
		
		private void Update_DeathTrip()
		{
			// Update the timers
			m_deathTripPatternY.Update();

			Vector3 localVelocity = new Vector3( 0.0f, m_deathTripPatternY.Evaluate(), m_character.TrackRunner.CurrentSpeed * m_parameters.m_deathTripZVelocitySpeedMultiplier );
			Vector3 delta = m_character.transform.TransformDirection( localVelocity ) * Time.deltaTime;

			Vector3 newPosition = m_character.transform.position + delta;
			
			// Check for a switch from falling up to falling down to be malleted.
			if ( localVelocity.y < 0.0f )
			{
				m_trackRunner.RecalculatePosition( m_trackRunner.GetCurrentTrack(), newPosition, TrackPiece.Lane.Any );
				var distanceToTrack = newPosition.y - m_trackRunner.Position.y;

				if( false == m_character.isOverGap() )
				{
					if ( newPosition.y < m_trackRunner.Position.y || distanceToTrack <= 0.01f )
					{
						m_stateMachine.SetState( State.DeathLayingOnTrack, false );
						newPosition.y = m_trackRunner.Position.y;
					}
				}
			}

			m_character.transform.position = newPosition;
		}
		
		private float GetMovementMultiplier_DeathTrip()
		{
			return 0.0f;
		}

		private void Enter_DecideResurrection()
		{
			// Speed increase is stopped while the revive decision is pending.
			TrackRunner.IncreaseSpeed = false;

			m_character.GenerateOnPlayerDeathEvent();

			// Always prioritise a character ability bonus revive over others
			if ( BonusReviveController.Instance.UseCharacterBonusRevive( m_character.GetCharacterType() ) )
			{
				m_stateMachine.SetState( State.AnimatedResurrecting, false );

				PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.FreeCharacterAbilityRevive, 1 );
				PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.UsedRevive, 1 );

				Telemetry.A24_RunRevive( "Free", "CharacterAbility", 0 );

				// Need to show the free char ability revive dialog. It will 
				// perform the revive at the end. 
				OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.ingame_freerevive );
			}
			else
			{
				SpriteInstance spriteInstance;

				var freeReviveBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<FreeReviveBehaviour>( out spriteInstance );
				if ( freeReviveBehaviour && freeReviveBehaviour.HasFreeRevive() )
				{
					freeReviveBehaviour.UseFreeRevive();
					
					PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.FreeSpriteRevive, 1 );
					
					Team.Instance.FreeRevive( "Sprite Ability" );

					var spriteBehaviourPage = GuiPageRegistry.Instance.GetGuiPage<SpriteBehaviourOverlay>( (int)OverlayPageIdentifier.ingame_spritebehaviourcommon );
					spriteBehaviourPage.SetUpFreeReviveOverlay( spriteInstance.DisplayImage, spriteInstance.Parent.PrimaryColour, freeReviveBehaviour.RevivesRemaining, freeReviveBehaviour.InitialNumRevives );
					OverlaySystem.Instance.ShowPage( spriteBehaviourPage );
				}
				else
				{
					// Input stays off until a later state such as Resurrecting re-enables it on
					// exit.
					m_character.EnableInput = false;
					
					DialogSystem.Instance.ShowPage( SonicDash.UI.DialogPageIdentifier.revive );
				}
			}
		}

		private float GetMovementMultiplier_DecideResurrection()
		{
			return 0.0f;
		}

		// Death falling state
		private void Enter_Falling()
		{
			// Carries over any launch velocity a caller set, then clears it so it is used only
			// once.
			m_fallingVelocity = m_initialFallVelocity;
			m_initialFallVelocity = 0.0f;
			m_wasAboveTrack = false;

			m_character.AnimationController.SetFall( 2.0f );
		}
		
		private void Exit_Falling()
		{
			if( m_character.JumpDetector != null )
			{
				m_character.JumpDetector.gameObject.SetActive( false );
			}
		}

		private void UpdateInput_Falling()
		{
			UpdateInputSwitchLanes();

			// Have we changed to a slam?
			if ( false == m_character.isOnRails() && SimpleGestureMonitor.Instance.SwipeDownDetected && Dashing.Instance.IsDashing == false && FTUEManager.Instance.RollDisabled == false )
			{
				m_stateMachine.SetState( State.Slamming, false );
			}
		}

		private void Update_Falling()
		{
			Vector3 newPosition = m_playerTransform.position;

			// Calculate the virtual track position
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			// Work out the villain's movement delta
			Vector3 virtualTrackDelta = virtualTrackTransform.Location - m_previousVirtualTransform.Location;
			virtualTrackDelta -= Vector3.Project( virtualTrackDelta, Vector3.up );

			// Accumulate the deltas from the falling and glued to track segments
			newPosition += virtualTrackDelta;

			// Falls toward the track point. If the runner sits exactly on it, Normalize yields
			// zero and no fall happens.
			Vector3 normal = Vector3.Normalize( virtualTrackTransform.Location - newPosition );
			
			// Apply gravity
			m_fallingVelocity = m_fallingVelocity - ( m_parameters.m_fallingAcceleration * Time.deltaTime );
			
			Vector3	fallDelta = -normal * m_fallingVelocity * TimeDelta.Delta;
			
			// Accumulate the delta
			newPosition += fallDelta;

			bool leftTrackFlag = false;
			
			float distanceToTrack;
			var floorResult = CheckForFloor( newPosition, out distanceToTrack, false, false );
			switch( floorResult )
			{
				case FloorCheckResult.AboveTrack:
					m_wasAboveTrack = true;
					break;
					
				case FloorCheckResult.BelowTrack:
					leftTrackFlag = true;
					
					// Dropping below the track counts as landing if the runner had been above it
					// during this fall, or is invincible or dashing.
					if ( m_wasAboveTrack || m_character.IsDebugInvincible() || Dashing.Instance.IsDashing == true )
					{
						m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running, false );
						m_character.AnimationController.TriggerLanding();
					}
					else 
					{
						if ( TrackRunner.GetCurrentTrack().TrackType != Track.Type.Main )
						{
							RejoinTrack( newPosition, TrackRunner.GetCurrentLane() );
						}
						else
						{
							m_stateMachine.SetState( State.DeathFalling, false );
						}
					}
					break;
			
				case FloorCheckResult.OnTrack:
					m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running, false );
					m_character.AnimationController.TriggerLanding();
					leftTrackFlag = true;
					
					break;
					
				case FloorCheckResult.FallingIntoGap:
					leftTrackFlag = true;
					if ( TrackRunner.GetCurrentTrack().TrackType != Track.Type.Main )
					{
						RejoinTrack( newPosition, TrackRunner.GetCurrentLane() );
					}
					else
					{
						m_stateMachine.SetState( State.DeathFalling, false );
					}
					break;
			}

			// If we left the track while the camera follows the enerbeam, go back to normal following
			if ( leftTrackFlag && CameraStateMachine.Instance.IsInState( CameraStates.EnerBeamFollowing ) )
			{
				CameraStateMachine.Instance.SetState( CameraStates.Following );
			}

			Quaternion rotation = m_playerTransform.rotation;
			Vector3 forward = m_playerTransform.forward;

			Quaternion targetRotation = new Quaternion();
			targetRotation.SetLookRotation( forward, Vector3.up );

			// Levels the body back to upright at about 4x per second while falling.
			rotation = Quaternion.Lerp( rotation, targetRotation, Time.deltaTime * 4.0f);

			m_playerTransform.position = newPosition;
			m_playerTransform.rotation = rotation;
		}

		private void OnCollisionEnter_Falling( TrackCollisionController.CollisionData data )
		{
			Ray ray = new Ray( m_character.HeadBone.transform.position, m_character.transform.forward );
			RaycastHit hit;
			
			// A hit in front of the head within 10 units means a head-on crash. Anything else is a
			// trip or a soft hit.
			if ( data.m_collider.Raycast( ray, out hit, 10.0f ) )
			{
				m_stateMachine.SetState( State.DeathRebounding, false );
			}
			else
			{				
				if ( m_parameters.m_replaceTripWithSofthit )
				{
					m_character.TakeSoftHit( true );
				}
				else
				{
					m_stateMachine.SetState( State.DeathTrip, false );
				}
			}
		}

		private float GetMovementMultiplier_Falling() { return 1.0f; }

		private bool isVulnerableToEnemies_Falling()
		{
			return false;
		}

		// Jump state callbacks
		private void Enter_Jumping()
		{
			// Reset the jump curve
			m_jumpPattern.Reset( 0.0f );
			m_previousJumpHeight = 0.0f;

			// Start the jump animation
			m_character.AnimationController.EnterJump();
			
			// Cache the jump height and direction
			m_jumpHeight = m_parameters.m_jumpHeight;
			// The jump rises along the track's local up, so jumps on slopes follow the surface
			// normal.
			m_jumpDirection = m_character.TrackRunner.Orientation * Vector3.up;

			// Enable the gameobject
			if( m_character.JumpDetector != null )
			{
				m_character.JumpDetector.gameObject.SetActive( true );
			}
		}

		private void UpdateInput_Jumping()
		{
			// Check for lane changes
			UpdateInputSwitchLanes();

			// Have we changed to a slam?
			if ( false == m_character.isOnRails() && SimpleGestureMonitor.Instance.SwipeDownDetected == true )
			{
				SlamIfPossible();
			}
		}
		
		private void Update_Jumping()
		{
			// Update the pattern
			m_jumpPattern.Update();

			// Calcualte the new position
			Vector3 newPosition = m_playerTransform.position;

			// Calculate the virtual track position
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			// Work out the villain's movement delta
			Vector3 virtualTrackDelta = virtualTrackTransform.Location - m_previousVirtualTransform.Location;
			// Track motion along the jump axis is removed so the jump curve alone controls height.
			virtualTrackDelta -= Vector3.Project( virtualTrackDelta, m_jumpDirection );

			// Accumulate the deltas from the falling and glued to track segments
			newPosition += virtualTrackDelta;

			// Calculate the current jump height
			float normalisedJumpHeight = m_jumpPattern.Evaluate();
			float currentJumpHeight = normalisedJumpHeight * m_jumpHeight;
			// Height is applied as a per-frame delta, so m_previousJumpHeight must be reset to 0
			// on entry.
			float deltaJumpHeight = currentJumpHeight - m_previousJumpHeight;
			m_previousJumpHeight = currentJumpHeight;

			// Accumulate the deltas from the falling and glued to track segments
			newPosition += m_jumpDirection * deltaJumpHeight;
			
			// Calculate new rotation
			m_playerTransform.position = newPosition;
			Vector3 trackEulerAngles = m_trackRunner.Orientation.eulerAngles;
			Quaternion newRotation = Quaternion.Euler(new Vector3( 0.0f, trackEulerAngles.y, 0.0f ));
			m_playerTransform.rotation = newRotation;

			// Check for the floor getting set back to normal running
			float distanceToTrack;
			if ( CheckForFloor( newPosition, out distanceToTrack, true, false ) == FloorCheckResult.OnTrack )
			{
				// Already reset in CheckForFloor
			}
			else if ( m_jumpPattern.Finished )
			{
				// If the jump curve ends without the floor being reached, for example over lower
				// ground, the runner falls.
				m_stateMachine.SetState( State.Falling, false );
			}
		}

		private void OnCollisionEnter_Jumping( TrackCollisionController.CollisionData data )
		{
			Ray ray = new Ray( m_character.HeadBone.transform.position, m_character.transform.forward );
			RaycastHit hit;
				
			if ( data.m_collider.Raycast( ray, out hit, 10.0f ) )
			{
				m_stateMachine.SetState( State.DeathRebounding, false );
			}
			else
			{					
				if ( m_parameters.m_replaceTripWithSofthit )
				{
					m_character.TakeSoftHit( true );
				}
				else
				{
					m_stateMachine.SetState( State.DeathTrip, false );
				}
			}
		}

		private void Exit_Jumping()
		{
			// Diable the gameobject
			if ( ( m_stateMachine.GetPendingState() != State.Falling ) && m_character.JumpDetector != null )
			{
				m_character.JumpDetector.gameObject.SetActive( false );
			}
			
			// Stop the jump animation
			m_character.AnimationController.ExitJump();
		}

		private float GetMovementMultiplier_Jumping() { return 1.0f; }

		private bool isVulnerableToEnemies_Jumping()
		{
			return false;
		}

		
		
		// Jump to EnerBeam
		private void Enter_JumpingToEnerbeam()
		{
			m_character.AnimationController.JumpOnEnerbeam();			
		}
		
		private void Update_JumpingToEnerbeam()
		{
			// Work out current time
			float	dt = m_stateMachine.getTimeInState();
			
			// If we're done with teh jump then ask player to start running
			if ( dt > m_character.EnerbeamLaunchTime )
			{
				m_character.MoveToBeam();

				CameraStateMachine.Instance.SetState( CameraStates.EnerBeamFollowing );
				return;
			}
			
			// Otherwise calcualte the current position along the line
			LightweightTransform	displacement;
			CalculateVirtualTrackPosition( out displacement );
			
			// We remove the height component from the line - we will add it back with the arc.
			Vector3 newPosition = displacement.Location;
			
			// This will be removed soon, but clamps the Y to be the game space height for now.
			if ( Mathf.Abs( newPosition.y - m_playerTransform.position.y ) > 1.0f )
			{
				newPosition.y = m_playerTransform.position.y;
			}
			
			// Assign position and heading
			m_playerTransform.position = newPosition;
			m_playerTransform.rotation = displacement.Orientation;
		}
		
		private void Exit_JumpingToEnerbeam()
		{
		}
		
		private float GetMovementMultiplier_JumpingToEnerbeam() { return 1.0f; }

		// Jump to rails state callbacks
		private void Enter_JumpingToRails()
		{
			m_abortingJump = false;

			// Recalculate the position: we select the chosen or the nearest lane
			Track track = TracksManager.Instance.GetTrack( Track.Type.Rails );
			this.TrackRunner.RecalculatePosition( track, m_character.transform.position, TrackPiece.Lane.Any );

			m_character.AnimationController.SetSpringToGround( false );
			m_character.AnimationController.GoingToRails();

			m_jumpStartPosition = m_character.transform.position;

			float effectiveGravity = -9.8f * m_parameters.m_jumpToRailsGravityMultiplier;

			Vector3 deltaPosition = this.TrackRunner.Position - m_jumpStartPosition;

			float h = deltaPosition.y + m_parameters.m_jumpToRailsArcHeightAboveRails;

			// Launch speed that reaches h at the apex, from v^2 = 2*|g|*h. If h is negative,
			// meaning the rails are below the start by more than the arc height, Sqrt returns NaN.
			float initialJumpVertSpeed = Mathf.Sqrt( -2.0f * effectiveGravity * h );
			float apexTime = -( initialJumpVertSpeed / effectiveGravity );

			// Despite its name, this is the time to fall from the apex down the arc height onto
			// the rails. Added to the rise time it gives the total flight time used to spread the
			// horizontal travel evenly.
			float h2 = Mathf.Sqrt( 2.0f * m_parameters.m_jumpToRailsArcHeightAboveRails / -effectiveGravity );
			float maxTime = h2 + apexTime;
			m_maxTime = maxTime;
			m_apexTime = apexTime;
			m_initialVeriticalSpeed = initialJumpVertSpeed;
		}

		private void UpdateInput_JumpingToRails()
		{
			// Check for lane changes
			UpdateInputSwitchLanes();
		}

		private void Update_JumpingToRails()
		{
			Vector3 deltaPosition = this.TrackRunner.Position - m_jumpStartPosition;

			Vector3 horDeltaPosition = deltaPosition;
			horDeltaPosition.y = 0.0f;

			float timeInState = m_stateMachine.getTimeInState();


			float effectiveGravity = -9.8f * m_parameters.m_jumpToRailsGravityMultiplier;

			float deltaVertPositionFromStart = m_initialVeriticalSpeed * timeInState + 0.5f * effectiveGravity * ( timeInState * timeInState );
			float horSpeed = horDeltaPosition.magnitude / m_maxTime;

			float deltaHorPositionFromStart = horSpeed * timeInState;

			horDeltaPosition.Normalize();

			Vector3 delta = horDeltaPosition * deltaHorPositionFromStart + Vector3.up * deltaVertPositionFromStart;
			

			m_playerTransform.position = m_jumpStartPosition + delta;
			// The animation value runs 0..1 on the way up and 1..2 on the way down. For example,
			// at three quarters of the descent the value is 1.75.
			m_character.AnimationController.SetSpringJumpValue( ( timeInState > m_apexTime ) ? ( timeInState - m_apexTime ) / ( m_maxTime - m_apexTime ) + 1.0f : timeInState / m_apexTime );
			
			if ( timeInState > m_maxTime )
			{
				m_character.AnimationController.TriggerLanding();

				m_stateMachine.SetState( State.RailGrinding, false );
			}
		}
		
		private void Exit_JumpingToRails()
		{
			if ( m_abortingJump == false )
			{
				m_character.AnimationController.EnterRailGlide();
			}
			m_character.AnimationController.SetSpringJumpValue( 0 );
		}

		/// <summary>
		/// Forward speed is zero during this jump; horizontal travel comes from the arc toward the
		/// rails position.
		/// </summary>
		private float GetMovementMultiplier_JumpingToRails() { return 0.0f; }


		private void Enter_PerformingIntro()
		{
			m_character.AnimationController.ExitJump();
			m_character.AnimationController.SetFall( 0.0f );
			m_character.AnimationController.TriggerIntro( m_shortIntro );
			m_speedingUpToFullRun = false;
		}

		private void Update_PerformingIntro()
		{
			// Just follow the track
			LightweightTransform virtualTransform;
			CalculateVirtualTrackPosition( out virtualTransform );
			
			m_playerTransform.position = virtualTransform.Location;
			m_playerTransform.rotation = virtualTransform.Orientation;

			if ( m_speedingUpToFullRun && m_accelerationCurve.Finished )
			{
				m_stateMachine.SetState( State.Running, false );
			}
		}

		private void OnCollisionEnter_PerformingIntro( TrackCollisionController.CollisionData data )
		{
			m_stateMachine.SetState( State.DeathRebounding, false );
		}

		private float GetMovementMultiplier_PerformingIntro()
		{
			// After TriggerLeaveIntro the speed ramps from the intro multiplier to 1 along the
			// acceleration curve.
			if ( m_speedingUpToFullRun )
			{
				return Mathf.Lerp( m_parameters.m_introSpeedMultiplier, 1.0f, m_accelerationCurve.Evaluate() );
			}

			return m_parameters.m_introSpeedMultiplier;
		}

		// Rail grinding state callbacks
		private void Enter_RailGrinding()
		{
			m_character.AnimationController.EnterRailGlide();
			m_character.AnimationController.ExitJump();
			m_character.AnimationController.SetFall( 0.0f );

			// Re-center our position since we might have still been
			// flying off the track.
			m_playerTransform.position = this.TrackRunner.Position;
		}

		private void Exit_RailGrinding()
		{
			// The glide animation is kept when hopping between rails, so it does not restart.
			if ( m_stateMachine.GetPendingState() != State.RailGrindingLaneChanging )
			{
				m_character.AnimationController.ExitRailGlide();
			}
		}

		private void UpdateInput_RailGrinding()
		{
			// Check for lane changes
			var railsHop = UpdateInputSwitchLanes();

			// If we did a rails hop then switch to the state
			if ( railsHop == TrackRunner.Direction.Left || railsHop == TrackRunner.Direction.Right )
			{
				m_stateMachine.SetState( State.RailGrindingLaneChanging, false );
			}
			
			// Have we changed to a jump?
			if ( SimpleGestureMonitor.Instance.SwipeUpDetected == true )
			{
				JumpIfPossible();
			}
		}
		
		private void Update_RailGrinding()
		{
			// Calculate the virtual track position
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			// The new position is the virtual track position based on the track runner
			Vector3 newPosition = virtualTrackTransform.Location;
			
			// Don't resolve y values that come from just updating the runner position
			// Store the y-rod length between our current runner position so we don't
			// accidentally move us up to the track if we've decided to fall off.
			if ( Mathf.Abs( newPosition.y - m_playerTransform.position.y ) > 1.0f )
			{
				newPosition.y = m_playerTransform.position.y;
			}
			
			// If there's a state change during the update then skip it - everything
			// in this state is invalid. IF we've just added a state change, like the
			// one added from a valid right lane swipe, then we'll still be in this 
			// state in this frame, but won't process a frame of rail grinding, then
			// come back out. ALL Valid inputs must force a state change.
			if ( m_stateMachine.HasPendingState() )
			{
				// Move to either the current horizontal position or the one in the new lane
				newPosition.y = m_playerTransform.position.y;
				m_playerTransform.position = newPosition;
				m_playerTransform.rotation = virtualTrackTransform.Orientation;
				return;
			}
			
			// Even if we're at the top of a hill we still want to have
			// the rod length horizontally, so we can treat a bumpy railes
			// track as smooth.
			if ( m_trackRunner.ChangingLanes == false )
			{
				float distanceToTrack;
				var floorResult = CheckForFloor( newPosition, out distanceToTrack, false, false );
				switch( floorResult )
				{
				case FloorCheckResult.AboveTrack:
					m_stateMachine.SetState( State.Falling, false );
					newPosition.y = m_playerTransform.position.y;
					break;
					
				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					if ( m_character.TrackRunner.LaneValid && false == m_character.isOnRails() )
					{
						m_stateMachine.SetState( State.Running, false );
					}
					newPosition.y -= distanceToTrack;
					break;
				}
			}
			
			m_playerTransform.position = newPosition;
			m_playerTransform.rotation = virtualTrackTransform.Orientation;
		}

		// Rail grinding lane change state callbacks
		private void Enter_RailGrindingLaneChanging()
		{
			m_onRailsLaneChangePreviousProgress = 0;

			// determine if we're doing a rail to rail change, or onto the floor/from the floor to the rails
			Vector3 current_lane_position = m_character.TrackRunner.getLaneTransform(m_character.TrackRunner.GetCurrentLane()).Location;
			Vector3 target_lane_position  = m_character.TrackRunner.getLaneTransform(m_character.TrackRunner.GetTargetLane()).Location;

			// A height difference under 1 unit between the lanes is treated as a rail-to-rail hop
			// following the hop curve.
			m_jumpRailToRail = Mathf.Abs(current_lane_position.y - target_lane_position.y) < 1.0f; // if the two lanes are at rougly the same height, then assume a rail to rail switch
			m_character.AnimationController.TriggerRailsHop();
		}

		private void Exit_RailGrindingLaneChanging()
		{
			if ( m_stateMachine.GetPendingState() != State.RailGrinding )
			{
				m_character.AnimationController.ExitRailGlide();
			}
		}

		private void UpdateInput_RailGrindingLaneChanging()
		{
			UpdateInputSwitchLanes();
		}
		
		private void Update_RailGrindingLaneChanging()
		{
			if(m_jumpRailToRail)
			{
				Update_RailGrindingLaneChanging_RailToRail();
			}
			else
			{
				Update_RailGrindingLaneChanging_RailToUnknown();
			}
		}

		private void Update_RailGrindingLaneChanging_RailToRail()
		{
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );

			Vector3 newPosition = virtualTrackTransform.Location;

			if( m_trackRunner.ChangingLanes )
			{
				// find out if the current lane and target lane are both on the rails
				Vector3 currentLanePosition = m_character.TrackRunner.getLaneTransform(m_trackRunner.GetCurrentLane()).Location;
				Vector3 targetLanePosition  = m_character.TrackRunner.getLaneTransform(m_trackRunner.GetTargetLane()).Location;

				Vector3 position = Vector3.Lerp(currentLanePosition, targetLanePosition, m_trackRunner.ChangingLaneProgress);
				float spineHeight = m_parameters.m_railsLaneChangeJumpHeight.Evaluate( m_trackRunner.ChangingLaneProgress );
				position += Vector3.up * spineHeight;

				newPosition = position;
			}
			else
			{
				HandleGridingFloorCheck( ref newPosition );
			}

			m_playerTransform.position = newPosition;
			m_playerTransform.rotation = virtualTrackTransform.Orientation;
		}

		private void Update_RailGrindingLaneChanging_RailToUnknown()
		{
			// Calculate the virtual track position
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			// The new position is the virtual track position based on the track runner
			Vector3 newPosition = virtualTrackTransform.Location;
			// Use our position in case of an oscillation
			newPosition.y = m_playerTransform.position.y;
            
			// Are we in the process of changing lanes
			if( m_trackRunner.ChangingLanes == true )
			{
				// Work out where we should be in the jump
				float	lastModulation = m_parameters.m_railsLaneChangeJumpHeight.Evaluate( m_onRailsLaneChangePreviousProgress );
				float	currentModulation = m_parameters.m_railsLaneChangeJumpHeight.Evaluate( this.TrackRunner.ChangingLaneProgress );
				// Applies only the change in the hop curve this frame, on top of the current
				// height, so a lane with a different height is not snapped to.
				newPosition.y += currentModulation - lastModulation;

				// Store "previous" lane change progress
				m_onRailsLaneChangePreviousProgress = this.TrackRunner.ChangingLaneProgress;
			}
			else
			{
				HandleGridingFloorCheck( ref newPosition );
			}

			m_playerTransform.position = newPosition;
			m_playerTransform.rotation = virtualTrackTransform.Orientation;
		}

		private void HandleGridingFloorCheck( ref Vector3 position )
		{
			float distanceToTrack;
			switch ( CheckForFloor( position, out distanceToTrack, true, false ))
			{
			case FloorCheckResult.AboveTrack:
				m_stateMachine.SetState( State.Falling, false );
				position.y = m_playerTransform.position.y;
				break;
				
			case FloorCheckResult.OnTrack:
			case FloorCheckResult.BelowTrack:
				position.y -= distanceToTrack;
				break;
			}
		}

		private void Enter_Resurrecting()
		{
			// Set our position to the nearest right/left lane and push it down
			// to the rails.
			m_character.TrackRunner.AdvanceCurrentLaneToNearestNonGap( m_character.transform.position );

			// Do this immediatley
			MenuBloomTransition.Instance.StartTransition( 0.13f, false );
			m_character.ClearPlaceablesAfterRevive();
			HLEventDispatch.GenerateEvent( "OnRevive" );
			m_character.Revive();

			// Resume running
			m_stateMachine.SetState( State.Running, false );
			m_character.AnimationController.Reset();
			m_character.AnimationController.Revive();
		}

		private void Exit_Resurrecting()
		{
			m_character.EnableInput = true;
		}

		private float GetMovementMultiplier_Resurrecting()
		{
			return 0.0f;
		}

		private void Enter_Rewinding()
		{
			m_character.AnimationController.EnterRewind();
			// Forces the middle lane so the rewind replays from a known position.
			m_character.TrackRunner.ForceMoveToLane( TrackPiece.Lane.Middle );
			m_character.EnableInput = false;
			OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.rewind_prompt );
			MenuBloomTransition.Instance.StartTransition( 0.13f, false );
			m_character.AnimationController.ExitRoll();
			HLEventDispatch.GenerateEvent("RewindTutorialMessage");
		}

		private void Update_Rewinding()
		{
			LightweightTransform transform;
			CalculateVirtualTrackPosition( out transform );
            
			m_playerTransform.position = transform.Location;
			m_playerTransform.rotation = transform.Orientation;
		}

		private void Exit_Rewinding()
		{
			m_character.AnimationController.ExitRewind();
			// Leaving rewind resets the controller at the current position, which switches to
			// Running and clears the patterns and revive slowdown.
			Reset( m_playerTransform.position, TrackPiece.Lane.Any );
			m_character.EnableInput = true;
			OverlaySystem.Instance.HidePage( OverlayPageIdentifier.rewind_prompt );
			MenuBloomTransition.Instance.StartTransition( 0.13f, false );
		}

		private float GetMovementMultiplier_Rewinding()
		{
			// A negative multiplier drives the track runner backwards at 1.4x speed.
			return -1.4f;
		}

		// Rolling state callbacks
		private void Enter_Rolling()
		{
			m_rollingPattern.Reset( 0.0f );

			if ( true == IsRolling )
			{
				m_character.AnimationController.TriggerRollPFX();
			}
			else
			{
				m_character.AnimationController.EnterRoll();
			}

			m_character.AnimationController.SetFall( 0.0f );
			m_character.TrackCollisionController.EnableRollingCollider();
			
			IsRolling = true;
			
			m_rollsInCurrentRollStreak++;

			// Clear any tracked obstacle.
			m_rollUnderAssistObstacle = null;
		}

		private void Exit_Rolling()
		{
			m_character.AnimationController.ExitRoll();
			m_character.TrackCollisionController.EnableStandardCollider();

			IsRolling = false;

			// Only reset the roll streak timer if we exercised at least 2 roll
			// before leaving the rolling state.
			if ( m_rollsInCurrentRollStreak > 1 )
			{
				m_rollStreakCoolDownTimer = 0.0f;
			}

			m_rollsInCurrentRollStreak = 0;
			m_vulnerableToEnemysGracePeriodTimer = m_parameters.m_rollEnemyInvulnerabilityGraceTime;
		}
		
		private void UpdateInput_Rolling()
		{
			UpdateInputSwitchLanes();

			// Have we changed to a jump?
			if ( SimpleGestureMonitor.Instance.SwipeUpDetected == true )
			{
				JumpIfPossible();
			}

			// Have we swiped down again?
			if ( SimpleGestureMonitor.Instance.SwipeDownDetected == true )
			{
				// Swiping down again re-enters the roll in place, which restarts the pattern and
				// adds to the streak without an exit.
				if ( true == IsRollPossible() )
				{
					// Restart the roll
					Enter_Rolling();
				}
			}
		}
		
		private void Update_Rolling()
		{
			Update_Running();

			m_rollingPattern.Update();
			
			if ( m_rollingPattern.Finished )
			{
				UpdateLeaveRolling();
			}
		}

		private GameObject GetClosestObjectToRollUnder( Vector3 direction, float angle )
		{

			// Flag indices 2 and 3 pick the obstacle categories that can be rolled under.
			BitFlags32 flags = (BitFlags32)0;
			flags.setIndex( 2, true);
			flags.setIndex( 3, true); 

			// Looks ahead as far as the runner travels in m_rollUnderAssistTime at the current
			// speed.
			float rollAssistDistance = TrackRunner.CurrentSpeed * m_parameters.m_rollUnderAssistTime;
			float trackObsDist;
			var trackObstacle = TrackRunner.GetCurrentTrack().GetNearestObstacleInArc( TrackRunner.GetCurrentSegment(), m_playerTransform.position, direction, 90.0f, rollAssistDistance, TrackRunner.GetCurrentLane(), flags, out trackObsDist );

			float enemyDist;
			var enemy = Enemy.GetClosestEnemyOfTypeInArc( m_playerTransform.position, direction, angle, rollAssistDistance, Enemy.Kind.Bee, TrackRunner.GetCurrentLane(), out enemyDist );

			if ( enemy != null && trackObstacle != null )
			{
				return ( enemyDist < trackObsDist ) ? enemy.gameObject : trackObstacle.gameObject;
			}
			
			if ( enemy != null )
			{
				return enemy.gameObject;
			}
			
			if ( trackObstacle != null )
			{
				return trackObstacle.gameObject;
			}
			
			return null;
		}

		/// <summary>
		/// When the roll ends, the runner stays rolling until it is past the nearest obstacle or
		/// bee it could roll under, ahead or behind.
		/// </summary>
		private void UpdateLeaveRolling()
		{
			// When we leave rolling we enter a state
			// where we watch what is before and after
			// us to determine when we should fall out of
			// rolling.

			// We look for tracking obstacles before and after the player
			// when this state starts. We will throw the player out of
			// rolling when they are passed.
			if ( m_rollUnderAssistObstacle == null )
			{
				// Check in front of the player first for anything that
				// might have spawned in late.
				GameObject obstacle = GetClosestObjectToRollUnder( m_playerTransform.forward, 90.0f );
				if ( obstacle != null )
				{
					// Found something in front so lets track that.
					m_rollUnderAssistObstacle = obstacle;
				}
				else
				{
					// Look behind us.
					obstacle = GetClosestObjectToRollUnder( -m_playerTransform.forward, 90.0f );
					if ( obstacle != null )
					{
						// Found something behind so lets track that.
						m_rollUnderAssistObstacle = obstacle;
					}
					else
					{
						// Nothing to track, just stop rolling.
						m_stateMachine.SetState( State.Running, false );
					}
				}
			}
			else
			{
				Vector3	playerToObstacle = m_rollUnderAssistObstacle.transform.position - m_playerTransform.position;
				
				// Check if the player has passed it or it's destroyed.
				float dot = Vector3.Dot( m_playerTransform.forward, playerToObstacle );
				// Once the tracked object is behind the runner and more than half a grid cell
				// away, the roll ends. A destroyed object is not handled here.
				if ( dot < 0 )
				{
					// Also check if it's too far away and something else had taken over.
					if ( playerToObstacle.sqrMagnitude > Mathf.Pow( ( TrackSettings.GridSize * 0.5f ), 2.0f ) )
					{
						// Passed the obstacle but it's too far.
						m_stateMachine.SetState( State.Running, false );
					}
				}
			}
		}

		private void OnCollisionEnter_Rolling( TrackCollisionController.CollisionData data )
		{
			m_stateMachine.SetState( State.DeathRebounding, false );
		}

		private float GetMovementMultiplier_Rolling() { return m_rollingPattern.Evaluate(); }

		private bool isVulnerableToEnemies_Rolling()
		{
			return false;
		}

		// Ropped off the track state callbacks
		private void Enter_RunIntoGap()
		{
			m_deathFallTimer = 0.0f;

			m_character.AnimationController.SetFall( 0.0f );
			m_character.AnimationController.TriggerFallIntoGap();

			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.Deaths,1);
		}
		
		private void Update_RunIntoGap()
		{
			LightweightTransform virtualTransform;
			CalculateVirtualTrackPosition( out virtualTransform );
			
			// Pretend we're running.
			m_playerTransform.position = virtualTransform.Location;
			
			// Increment +  check the death fall timer
			m_deathFallTimer += Time.deltaTime;
			if ( m_deathFallTimer > m_parameters.m_deathFallTime && m_character.IsAlive)
			{
				FTUEManager.Instance.FirstRunTelemetry();
				if( FTUEManager.Instance.TutorialInProgress() )
				{
					m_stateMachine.SetState( State.Rewinding , false);
				}
				else
				{
					m_causeOfDeath = CauseOfDeath.DeathFall;
					if(isAbleToResurrect())
					{
						m_stateMachine.SetState( State.DecideResurrection, false );
					}
					else 
					{
						m_character.GenerateOnPlayerDeathEvent();
						m_character.KillPlayer();
					}
				}
			}
		}

		private float GetMovementMultiplier_RunIntoGap()
		{
			return 0.0f;
		}

		// Running state callbacks
		private void UpdateInput_Running()
		{
			// Check for input changes
			UpdateInputSwitchLanes();
			
			// Have we changed to a jump?
			if ( SimpleGestureMonitor.Instance.SwipeUpDetected == true )
			{
				JumpIfPossible();
			}
			// Roll if the player swipes down
			else if ( SimpleGestureMonitor.Instance.SwipeDownDetected == true )
			{
				RollIfPossible();
			}
		}

		private void Enter_Running()
		{
			m_character.AnimationController.ExitJump();
			m_character.AnimationController.SetFall( 0.0f );
			m_playerTransform.position = this.TrackRunner.Position;

			if( m_character.JumpDetector != null )
			{
				m_character.JumpDetector.gameObject.SetActive( false );
			}
		}
		
		private void Update_Running()
		{
			// Calculate the virtual track position
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			// The new position is the virtual track position based on the track runner
			Vector3 newPosition = virtualTrackTransform.Location;
			
			// Don't resolve y values that come from jup and down obstacles,
			// BUT we still want to smooth out the player transform to the track
			// position in case they've just landed into a seg or 
			if ( Mathf.Abs( newPosition.y - m_playerTransform.position.y ) > 1.0f )
			{
				newPosition.y = m_playerTransform.position.y;
			}
			
			// If there's a state change during the update then skip it - everything
			// in this state is invalid. IF we've just added a state change, like the
			// one added from a valid right lane swipe, then we'll still be in this 
			// state in this frame, but won't process a frame of running, then
			// come back out. ALL Valid inputs must force a state change.
			if ( m_stateMachine.HasPendingState() )
			{
				// Move to either the current horizontal position or the one in the new lane
				newPosition.y = m_playerTransform.position.y;
				m_playerTransform.position = newPosition;
				m_playerTransform.rotation = virtualTrackTransform.Orientation;
				return;
			}

			// Even if we're at the top of a hill we still want to have
			// the rod length horizontally, so we can treat a bumpy railes
			// track as smooth.
			float distanceToTrack;
			FloorCheckResult result = CheckForFloor( newPosition, out distanceToTrack, false, false );
			switch ( result )
			{
				case FloorCheckResult.AboveTrack:
					m_stateMachine.SetState( State.Falling, false );
					newPosition.y = m_playerTransform.position.y;
					break;

				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					if ( m_character.TrackRunner.LaneValid && true == m_character.isOnRails() )
					{
						m_stateMachine.SetState( State.RailGrinding, false );
					}
					// Snaps onto the track surface; distanceToTrack is negative when the runner is
					// below it.
					newPosition.y -= distanceToTrack;
					break;

				case FloorCheckResult.FallingIntoGap:
					// Over a gap the position is not snapped, so the runner keeps moving into the
					// gap.
					m_stateMachine.SetState( State.RunIntoGap, false );
					break;
			}
			
			m_playerTransform.position = newPosition;
			m_playerTransform.rotation = virtualTrackTransform.Orientation;
		}
		
		private void OnCollisionEnter_Running( TrackCollisionController.CollisionData data )
		{
			m_stateMachine.SetState( State.DeathRebounding, false );
		}

		private float GetMovementMultiplier_Running() { return 1.0f; }
		
		// Slamming state callbacks
		private void Enter_Slamming()
		{
			m_slamPattern.Reset( 0.0f );
			m_character.AnimationController.ExitJump();
			m_character.AnimationController.EnterRoll();

			m_character.AnimationController.TriggerSlam();
		}

		private void Exit_Slamming()
		{
			// The roll animation is kept when a slam lands straight into a roll.
			if ( m_stateMachine.GetPendingState() != State.Rolling )
			{
				m_character.AnimationController.ExitRoll();
			}
		}

		private void UpdateInput_Slamming()
		{
			UpdateInputSwitchLanes();
		}
		
		private void Update_Slamming()
		{
			// Update the pattern
			m_slamPattern.Update();

			// Calcualte the new position
			Vector3 newPosition = m_playerTransform.position;

			// Calculate the virtual track position
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );
			
			// Work out the villain's movement delta
			Vector3 virtualTrackDelta = virtualTrackTransform.Location - m_previousVirtualTransform.Location;
			virtualTrackDelta -= Vector3.Project( virtualTrackDelta, Vector3.up );

			// Accumulate the deltas from the falling and glued to track segments
			newPosition += virtualTrackDelta;

			// Apply falling speed
			float slamSpeed = m_slamPattern.Evaluate();
			Vector3 delta = Vector3.down * slamSpeed * TimeDelta.Delta;

			// Accumulate the delta
			newPosition += delta;

			// Get the current distance to the track
			float distanceToTrack;
			switch ( CheckForFloor( newPosition, out distanceToTrack, false, false ) )
			{
				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					newPosition.y = m_trackRunner.Position.y;
					m_character.AnimationController.TriggerSlamEnd();

					// Set the character back into roll mode and generate a queued that has landed
					if ( IsRollPossible() )
					{
						RollIfPossible();
					}
					else
					{
						m_stateMachine.SetState( State.Running, false );
					}
					HLEventDispatch.GenerateEvent( "OnGroundSlam" );
					break;

				case FloorCheckResult.AboveTrack:
					break;

				case FloorCheckResult.FallingIntoGap:
					m_stateMachine.SetState( State.Falling, false );
					break;
			}
			
			// Re-assign the position
			m_playerTransform.position = newPosition;
		}
		
		private float GetMovementMultiplier_Slamming() { return 1.0f; }

		private void OnCollisionEnter_Slamming( TrackCollisionController.CollisionData data )
		{
			m_stateMachine.SetState( State.DeathRebounding, false );
		}

		private bool isVulnerableToEnemies_Slamming()
		{
			return false;
		}
		
		// Spring jump state callbacks
		private void Enter_SpringJump()
		{
			// Adjust gravity based on player size... or the parameters.
			float effectiveGravity = -9.8f * m_parameters.m_springJumpGravityMultiplier;
			m_springJumpStartPosition = m_character.transform.position;
			m_apexHeight = m_springJumpStartPosition.y + m_parameters.m_springJumpArcHeight;
			m_character.AnimationController.SetSpringToGround( true );

			// v^2 = u^2 + 2as
			// u^2 = v^2 - 2as
			m_springJumpVeriticalSpeed = Mathf.Sqrt( -2.0f * effectiveGravity * m_parameters.m_springJumpArcHeight );
		}

		private void UpdateInput_SpringJump()
		{
			// Check for lane changes
			UpdateInputSwitchLanes();

			// Check if we changed to a slam
			if ( SimpleGestureMonitor.Instance.SwipeDownDetected )
			{
				SlamIfPossible();
			}
		}
		
		private void Update_SpringJump()
		{
			float effectiveGravity = -9.8f * m_parameters.m_springJumpGravityMultiplier;

			// Calcualte the new position
			Vector3 newPosition = m_playerTransform.position;

			// Track runner should have applied our velocity for us as this point,
			// so we will just resolve the current position for the frame. We don't
			// want to move on the track infinitly.
			LightweightTransform virtualTrackTransform;
			CalculateVirtualTrackPosition( out virtualTrackTransform );

			// Work out the delta from the dancing the line.
			Vector3 virtualTrackDelta = virtualTrackTransform.Location - m_playerTransform.position;
			virtualTrackDelta -= Vector3.Project( virtualTrackDelta, Vector3.up );

			// Feel free to peel this off into a state
			newPosition += virtualTrackDelta;

			// Apply gravity
			m_springJumpVeriticalSpeed += effectiveGravity * Time.deltaTime;
			newPosition += Vector3.up * m_springJumpVeriticalSpeed * Time.deltaTime;

			if ( m_springJumpVeriticalSpeed <= 0.0f )
			{
				float baseHeight = this.TrackRunner.Position.y;

				// Scale is 1 at the apex and reaches 2 at track height, so the descent half of the
				// animation lines up with the remaining drop.
				float scale = Mathf.Abs( m_apexHeight - newPosition.y ) / Mathf.Abs( m_apexHeight - baseHeight ) + 1.0f;
				m_character.AnimationController.SetSpringJumpValue( scale );

				float distanceToGround;
				switch ( CheckForFloor( newPosition, out distanceToGround, false, false ) )
				{
				case FloorCheckResult.AboveTrack:
					break;
					
				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running, false );
					m_character.AnimationController.TriggerLanding();
					break;
					
				case FloorCheckResult.FallingIntoGap:
					m_stateMachine.SetState( State.DeathFalling, false );
					break;
				}
			}
			else
			{
				// CC the scale the initial bit of the jump.
				float scale = Mathf.Clamp01( ( newPosition.y - m_springJumpStartPosition.y ) / m_parameters.m_springJumpArcHeight);
				m_character.AnimationController.SetSpringJumpValue( scale );
			}

			// Re-assign the position
			m_playerTransform.position = newPosition;
		}

		private void Exit_SpringJump()
		{
			m_character.AnimationController.SetSpringJumpValue( 0.0f );
		}

		private float GetMovementMultiplier_SpringJump() { return 1.0f; }
	}
}
