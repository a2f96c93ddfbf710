/*
 * Runs a tutorial checkpoint: when the player enters it, game speed ramps from normal down to a
 * stop while only the configured gesture or dash stays enabled, and performing that input restores
 * speed. OnPlayerEnter arms the checkpoint, backs up the FTUEManager input flags and registers for
 * EndRunning; Update then handles the dialogue delay, the slowdown ramp, the gesture overlays and
 * the completion check on each unpaused frame. A completing swipe up or down is not acted on at
 * once; it forces a jump, roll or slam on the following active frame. If speed reaches zero while
 * rewind is set, or while a dash is required but cannot be made, the character is rewound instead,
 * and Event_EndRunning aborts everything when the run ends.
 */
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.Utils;


using UnityEngine;

namespace SonicDash.Objects
{
	public class SlowdownCheckpoint : MonoBehaviour, Visitable
	{
		/// <summary>
		/// Pool identifier looked up by name on the first Spawn and reused by every later call,
		/// whichever pool is passed then.
		/// </summary>
		private static nwPrefabPool.PoolIdentifier s_checkpointPool = null;

		/// <summary>
		/// FTUEManager input flags as they were at OnPlayerEnter, written back when the checkpoint
		/// completes or performs its forced jump or roll.
		/// </summary>
		private bool m_LeftDisabledBackup;
		private bool m_RightDisabledBackup;
		private bool m_JumpDisabledBackup;
		private bool m_RollDisabledBackup;

		[SerializeField] 
		private bool m_tutorialEndCheckpoint;

		[SerializeField] 
		private float m_slowDownTime = 2.0f;

		[SerializeField]
		private float m_DialogueBeforeSlowDownTime;
		
		[SerializeField] 
		private bool m_endOnDash = true;
		[SerializeField] 
		private bool m_endOnSwipeLeft;
		[SerializeField] 
		private bool m_endOnSwipeRight;
		[SerializeField] 
		private bool m_endOnSwipeUp;
		[SerializeField] 
		private bool m_endOnSwipeDown;
		[SerializeField] 
		private bool m_TriggerRewind;
		
		[SerializeField]
		private bool m_ignoreLane1;
		[SerializeField]
		private bool m_ignoreLane2;
		[SerializeField]
		private bool m_ignoreLane3;
		
		[SerializeField]
		private bool m_SetToMiddleLane;

		/// <summary>
		/// Set by OnPlayerEnter; while false, or while paused, Update does nothing.
		/// </summary>
		private bool m_active;
		/// <summary>
		/// Real seconds since activation, clamped to DialogueBeforeSlowDownTime plus SlowDownTime.
		/// </summary>
		private float m_timer;
		/// <summary>
		/// Set when an up or down swipe completes the checkpoint, and consumed by the next unpaused
		/// Update, which performs the move and deactivates.
		/// </summary>
		private bool m_ForceJumpNextFrame;
		private bool m_ForceRollNextFrame;

		[HideInInspector]
		public FTUEActionTelemetryEvent m_ftueEvent;
		
		public void Accept( Visitor vistior )
		{
			vistior.Visit( this );
		}

		public bool TutorialEndCheckpoint
		{
			get { return m_tutorialEndCheckpoint; }
			set { m_tutorialEndCheckpoint = value; }
		}

		public float SlowDownTime
		{
			get { return m_slowDownTime; }
			set { m_slowDownTime = value; }
		}

		public float DialogueBeforeSlowDownTime
		{
			get { return m_DialogueBeforeSlowDownTime; }
			set { m_DialogueBeforeSlowDownTime = value; }
		}

		public bool EndOnDash
		{
			get { return m_endOnDash; }
			set { m_endOnDash = value; }
		}

		public bool EndOnSwipeLeft
		{
			get { return m_endOnSwipeLeft; }
			set{ m_endOnSwipeLeft = value; }
		}

		public bool EndOnSwipeRight
		{
			get{ return m_endOnSwipeRight; }
			set{ m_endOnSwipeRight = value; }
		}

		public bool EndOnSwipeUp
		{
			get{ return m_endOnSwipeUp; }
			set{ m_endOnSwipeUp = value; }
		}

		public bool EndOnSwipeDown
		{
			get{ return m_endOnSwipeDown; }
			set{ m_endOnSwipeDown = value; }
		}

		public bool TriggerRewind
		{
			get { return m_TriggerRewind; }
			set { m_TriggerRewind = value; }
		}

		public bool IgnoreOnLane1
		{
			get{ return m_ignoreLane1; }
			set{ m_ignoreLane1 = value; }
		}

		public bool IgnoreOnLane2
		{
			get{ return m_ignoreLane2; }
			set{ m_ignoreLane2 = value; }
		}

		public bool IgnoreOnLane3
		{
			get{ return m_ignoreLane3; }
			set{ m_ignoreLane3 = value; }
		}

		public bool SetToMiddleLane
		{
			get { return m_SetToMiddleLane; }
			set { m_SetToMiddleLane = value; }
		}

		/// <summary>
		/// Takes an instance from the pool, copies each configurable setting of the template source
		/// onto it, then parents it under parent.
		/// </summary>
		public static SlowdownCheckpoint Spawn( SlowdownCheckpoint source, nwPrefabPool prefabPool, Transform parent )
		{
			if( s_checkpointPool == null )
				s_checkpointPool = prefabPool.GetPool( "SlowdownCheckpoint" );

			var pickup = prefabPool.Spawn( s_checkpointPool ).GetComponent<SlowdownCheckpoint>();

			pickup.TutorialEndCheckpoint = source.TutorialEndCheckpoint;
			pickup.SlowDownTime = source.SlowDownTime;
			pickup.DialogueBeforeSlowDownTime = source.DialogueBeforeSlowDownTime;
			pickup.EndOnDash = source.EndOnDash;
			pickup.TriggerRewind = source.TriggerRewind;
			pickup.IgnoreOnLane1 = source.IgnoreOnLane1;
			pickup.IgnoreOnLane2 = source.IgnoreOnLane2;
			pickup.IgnoreOnLane3 = source.IgnoreOnLane3;
			pickup.EndOnSwipeLeft = source.EndOnSwipeLeft;
			pickup.EndOnSwipeRight = source.EndOnSwipeRight;
			pickup.EndOnSwipeUp = source.EndOnSwipeUp;
			pickup.EndOnSwipeDown = source.EndOnSwipeDown;
			pickup.SetToMiddleLane = source.SetToMiddleLane;

			// A telemetry component is added to the spawned copy only when the template has one;
			// its step name, id and priority are copied, and it is kept in m_ftueEvent for Update
			// to fire on completion.
			var ftueE = source.gameObject.GetComponent<FTUEActionTelemetryEvent> ();
			if (ftueE != null)
			{
				var ftueObject = pickup.gameObject.AddComponent<FTUEActionTelemetryEvent> ();

				ftueObject.StepName = ftueE.StepName;
				ftueObject.StepID = ftueE.StepID;
				ftueObject.EventPriority = ftueE.EventPriority;

				pickup.m_ftueEvent = ftueObject;
			}

			pickup.transform.SetParent( parent );

			return pickup;
		}

		public void OnPlayerEnter()
		{
			// CurrentLane is nullable; a null lane matches none of the ignore checks below, so the
			// checkpoint still triggers.
			Track.TrackPiece.Lane? sonicsLane = Team.Instance.CurrentCharacter.CurrentLane;

			if(m_ignoreLane1 && (sonicsLane == Track.TrackPiece.Lane.Left))
				return;

			if(m_ignoreLane2 && (sonicsLane == Track.TrackPiece.Lane.Middle))
				return;

			if(m_ignoreLane3 && (sonicsLane == Track.TrackPiece.Lane.Right))
				return;

			// Entering while the movement controller is rewinding does nothing.
			if( Team.Instance.CurrentCharacter.MainTrackMovementController.IsRewinding() )
				return;

			if( TutorialEndCheckpoint )
			{
				FTUEManager.Instance.TutorialCompletedThisRun();
			}
			
			// With EndOnDash off, the checkpoint always activates. With it on, it activates only
			// when the player is not already dashing, and fills the dash meter first. The backups
			// and registration below happen in both cases.
			if( !EndOnDash || !Dashing.Instance.IsDashing )
			{
				if( EndOnDash )
				{
					Dashing.Instance.FillDashMeter();
				}
				m_active = true;
				m_timer = 0;
			}

			m_LeftDisabledBackup = FTUEManager.Instance.LeftDisabled;
			m_RightDisabledBackup = FTUEManager.Instance.RightDisabled;
			m_JumpDisabledBackup = FTUEManager.Instance.JumpDisabled;
			m_RollDisabledBackup = FTUEManager.Instance.RollDisabled;

			// Pairs with the UnregisterInterest calls in Update and Event_EndRunning.
			HLEventDispatch.RegisterInterest( "EndRunning", this );
		}

		public void Update()
		{
			if (m_active && !PauseSystem.Instance.IsPaused)
			{
				// Deferred jump: jump input is unblocked just long enough for ForceJump, then set
				// back to its value at entry.
				if ( m_ForceJumpNextFrame )
				{
					FTUEManager.Instance.JumpDisabled = false;
					Team.Instance.CurrentCharacter.MainTrackMovementController.ForceJump();
					FTUEManager.Instance.JumpDisabled = m_JumpDisabledBackup;
					m_active = false;
					HLEventDispatch.UnregisterInterest( "EndRunning", this );
					m_ForceJumpNextFrame = false;
					return;
				}
				else if ( m_ForceRollNextFrame )
				{
					FTUEManager.Instance.RollDisabled = false;
					// In the air the down move becomes a slam, and the slam overlay is shown
					// during the Knuckles tutorial; on the ground it is a roll.
					if( Team.Instance.CurrentCharacter.isInAir() )
					{
						Team.Instance.CurrentCharacter.MainTrackMovementController.ForceSlam();

						if (FTUEManager.Instance.GetKnucklesTutorialActive())
						{
							OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.knuckle_slam);
						}
					}
					else
					{
						Team.Instance.CurrentCharacter.MainTrackMovementController.ForceRoll();
					}
					FTUEManager.Instance.RollDisabled = m_RollDisabledBackup;
					m_active = false;
					HLEventDispatch.UnregisterInterest( "EndRunning", this );
					m_ForceRollNextFrame = false;
					return;
				}
				else
				{
					// True when the timer had not yet passed the dialogue delay before this
					// frame's increment, so the input lock and lane change below run only on the
					// frame the delay is crossed.
					bool enteringSlowdown = m_timer <= DialogueBeforeSlowDownTime;
					// Unscaled delta keeps the timer running in real time. For example, a delay of
					// 1 and a SlowDownTime of 2 clamp the timer to [0, 3].
					m_timer = Mathf.Clamp( m_timer + Time.unscaledDeltaTime, 0.0f, SlowDownTime + DialogueBeforeSlowDownTime );
					if( m_timer > DialogueBeforeSlowDownTime )
					{
						// Each direction that does not end the checkpoint is blocked until
						// completion restores the backups.
						if(enteringSlowdown)
						{
							//disable swipes
							FTUEManager.Instance.LeftDisabled = !EndOnSwipeLeft;
							FTUEManager.Instance.RightDisabled = !EndOnSwipeRight;
							FTUEManager.Instance.JumpDisabled = !EndOnSwipeUp;
							FTUEManager.Instance.RollDisabled = !EndOnSwipeDown;

							// Each check requests one lane switch toward the middle from an edge
							// lane; a runner already in the middle is not moved.
							if(SetToMiddleLane)
							{
								if (Team.Instance.CurrentCharacter.TrackRunner.GetCurrentLane () == Track.TrackPiece.Lane.Right) 
								{
									Team.Instance.CurrentCharacter.TrackRunner.SwitchLanes (Player.TrackRunner.Direction.Left, true);
								} 
								
								if ( Team.Instance.CurrentCharacter.TrackRunner.GetCurrentLane () == Track.TrackPiece.Lane.Left)
								{
									Team.Instance.CurrentCharacter.TrackRunner.SwitchLanes (Player.TrackRunner.Direction.Right, true);
								}
							}
						}
						
						// Speed falls linearly from 1 to 0 over SlowDownTime. With a delay of 1
						// and a SlowDownTime of 2, timer 2 gives 1 - (2 - 1) / 2 = 0.5 and timer 3
						// gives 0.
						TimeScaler.Game = 1f - ((m_timer - DialogueBeforeSlowDownTime) / SlowDownTime);
					}
					// The ramp reaches zero only at the timer's clamp. At that point, if rewind is
					// set or a required dash cannot be made, normal speed is restored and the
					// character is rewound instead of waiting for input.
					if (TimeScaler.Game <= 0f && (m_TriggerRewind || (EndOnDash && !Dashing.Instance.CanDash())))
					{
						m_active = false;
						HLEventDispatch.UnregisterInterest( "EndRunning", this );
						TimeScaler.Game = 1f;

						Team.Instance.CurrentCharacter.ForceRewind();
						return;
					}

				}

				// On every active frame, the overlay for each accepted gesture is shown; the dash
				// case uses the FTUE text box.
				if(EndOnSwipeLeft)
				{
					///Show left arrow
					OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.gesture_left );
				}

				if(EndOnSwipeRight)
				{
					///Show right arrow
					OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.gesture_right );
				}

				if(EndOnSwipeUp)
				{
					///Show up arrow
					OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.gesture_up );
				}

				if(EndOnSwipeDown)
				{
					///Show down arrow
					OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.gesture_down );
				}

				if(EndOnDash)
				{
					///Show dash arrow
					OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.ftue_text_box );
				}

				// Completion: any accepted gesture or dash seen this frame ends the slowdown.
				if ((EndOnDash && Dashing.Instance.IsDashing) || 
					(EndOnSwipeLeft && SimpleGestureMonitor.Instance.SwipeLeftDetected) || 
					(EndOnSwipeRight && SimpleGestureMonitor.Instance.SwipeRightDetected) || 
					(EndOnSwipeUp && SimpleGestureMonitor.Instance.SwipeUpDetected) || 
					(EndOnSwipeDown && SimpleGestureMonitor.Instance.SwipeDownDetected) )
				{
					TimeScaler.Game = 1f;
					// With &=, left and right stay disabled only if they are disabled now and were
					// also disabled at entry; jump and roll are restored outright.
					FTUEManager.Instance.LeftDisabled &= m_LeftDisabledBackup;
					FTUEManager.Instance.RightDisabled &= m_RightDisabledBackup;
					FTUEManager.Instance.JumpDisabled = m_JumpDisabledBackup;
					FTUEManager.Instance.RollDisabled = m_RollDisabledBackup;

					// Swipe up takes priority over swipe down. The matching input stays blocked
					// until the next active frame performs the forced move and deactivates.
					if(EndOnSwipeUp)
					{
						m_ForceJumpNextFrame = true;
						FTUEManager.Instance.JumpDisabled = true;
					}
					else if(EndOnSwipeDown)
					{
						m_ForceRollNextFrame = true;
						FTUEManager.Instance.RollDisabled = true;
					}
					else
					{
						m_active = false;
					}

					//Close overlays
					if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.ftue_text_box ) )
					{
						// Fetches the page by its registry id and closes it if found; Close on an
						// OverlayPage hands the page to OverlaySystem.HidePage.
						var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( 373239160 );
						if( ( null != overlayPage ) )
							overlayPage.Close();
					}

					//Close overlays
					if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_left ) )
					{
						var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( 1002433610 );
						if( ( null != overlayPage ) )
							overlayPage.Close();
					}
					
					if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_right ) )
					{
						var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( -2004409410 );
						if( ( null != overlayPage ) )
							overlayPage.Close();
					}
					
					if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_up ) )
					{
						var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( -2126985199 );
						if( ( null != overlayPage ) )
							overlayPage.Close();
					}
					
					if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_down ) )
					{
						var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( 1562876697 );
						if( ( null != overlayPage ) )
							overlayPage.Close();
					}

					// Fires the copied telemetry step, if Spawn gave this checkpoint one.
					if (m_ftueEvent != null)
					{
						m_ftueEvent.TriggerFTUEActionTelemetryEvent();
					}
				}
			}
		}
		
		/// <summary>
		/// Run-end handler for the interest registered in OnPlayerEnter: it drops the registration,
		/// returns game speed to 1, deactivates, then closes the same overlays that completion
		/// closes.
		/// </summary>
		private void Event_EndRunning( PlayerStateWriter writer, string reason )
		{
			HLEventDispatch.UnregisterInterest( "EndRunning", this );
			TimeScaler.Game = 1f;
			m_active = false;

			// Close overlays
			if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.ftue_text_box ) )
			{
				var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( 373239160 );
				if( ( null != overlayPage ) )
					overlayPage.Close();
			}

			if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_left ) )
			{
				var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( 1002433610 );
				if( ( null != overlayPage ) )
					overlayPage.Close();
			}
			
			if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_right ) )
			{
				var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( -2004409410 );
				if( ( null != overlayPage ) )
					overlayPage.Close();
			}
			
			if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_up ) )
			{
				var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( -2126985199 );
				if( ( null != overlayPage ) )
					overlayPage.Close();
			}
			
			if( OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.gesture_down ) )
			{
				var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>( 1562876697 );
				if( ( null != overlayPage ) )
					overlayPage.Close();
			}
		}
	}
}
