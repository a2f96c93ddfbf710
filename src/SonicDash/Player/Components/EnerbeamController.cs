/*
 * Moves a character hanging from an enerbeam. A BeamRunner travels along the enerbeam track's
 * middle-lane splines while the character swings below it on spring-damped angle and distance
 * values, steered by tilt or roll input. Initialise chooses parameters and builds the whip model.
 * SetUpHanger must run before updates to create the runner and seed the springs from the
 * character's current offset. Update then advances the runner, hops segments and places the
 * character, and LateUpdate stretches the whip toward the beam point. When the track runs out, the
 * tutorial is completed and EnerbeamFinished is sent to the character.
 */
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.Splines;
using SonicDash.SpriteBehaviour;
using SonicDash.Track;
using SonicDash.Utils;
using SonicDash.UI;
using System;
using UnityEngine;

namespace SonicDash.Player.Components
{
	[Serializable]
	public class EnerbeamController
	{
		private EnerbeamControllerParameters m_parameters;

		/// <summary>
		/// Swing angle in degrees about the beam's forward axis; zero hangs straight down.
		/// </summary>
		private float m_CurrentAngle;

		private float m_AngleSpringSpeed;

		private Vector3 m_LagPullVelocity;

		/// <summary>
		/// Trailing point that chases the beam position; its sideways gap from the beam pushes the
		/// swing.
		/// </summary>
		private Vector3 m_LagBeamPos;

		private Character m_character;

		private GameObject m_whipModel;

		private OverlayPageIdentifier m_enerbeamTutorialPage;

		private float m_characterRotation;

		private float m_characterRotationVelocity;

		private SonicDash.Track.Track m_parentTrack;

		private BeamRunner m_beamTracker;

		private SpeedDescriptor m_movementSpeedDescriptor;

		private bool m_enabled;

		/// <summary>
		/// Rest length for the distance spring; m_CurrentDistance is pulled toward it.
		/// </summary>
		private float m_hangingDistance;

		private float m_CurrentDistance;

		private float m_DistanceSpringSpeed;

		public Vector3 Position
		{
			get;
			private set;
		}

		public Quaternion Orientation
		{
			get;
			private set;
		}

		public Vector3 Up
		{
			get;
			private set;
		}

		public Vector3 Forward
		{
			get;
			private set;
		}

		public Vector3 Right
		{
			get;
			private set;
		}

		public float CurrentSpeed
		{
			get;
			private set;
		}

		public float CurrentDistance => m_CurrentDistance;

		public SonicDash.Track.Track.Type TrackType => m_parentTrack.TrackType;

		public BeamRunner Runner => m_beamTracker;

		public float EnerbeamHangingDistance => m_parameters.m_enerbeamHangingDistance;

		public float EnerbeamLaunchTime => m_parameters.m_enerbeamLaunchTime;

		public float EnerbeamMaxAngle => m_parameters.m_enerbeamMaxAngle;

		public float SplineProgress => m_beamTracker.Tracker.SplineRatio;

		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			// The equipped sprite effect is switched only on a real off-to-on or on-to-off change,
			// so repeated sets do not toggle it again.
			set
			{
				SpriteInstance currentlyEquippedSpriteInstance;
				EnerbeamDurationBehaviour equippedBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<EnerbeamDurationBehaviour>(out currentlyEquippedSpriteInstance);
				if ((bool)equippedBehaviour && currentlyEquippedSpriteInstance != null)
				{
					if (!Enabled && value)
					{
						currentlyEquippedSpriteInstance.SetEffectActive(true);
					}
					else if (Enabled && !value)
					{
						currentlyEquippedSpriteInstance.SetEffectActive(false);
					}
				}
				m_enabled = value;
				if (m_whipModel != null)
				{
					m_whipModel.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Minimum length plus any extra from the equipped duration behaviour. For example, a
		/// minimum of 10 and an extra of 3 gives 13.
		/// </summary>
		public int CalcEnerbeamTrackLength()
		{
			int extraDuration = 0;
			SpriteInstance currentlyEquippedSpriteInstance;
			EnerbeamDurationBehaviour equippedBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<EnerbeamDurationBehaviour>(out currentlyEquippedSpriteInstance);
			if ((bool)equippedBehaviour)
			{
				extraDuration = equippedBehaviour.GetExtraDuration(currentlyEquippedSpriteInstance, false);
			}
			return m_parameters.m_enerbeamMinLength + extraDuration;
		}

		public void Initialise(Character character, SpeedDescriptor speedDescriptor)
		{
			// An override component on the character takes precedence over the shared defaults.
			EnerbeamControllerParametersOverride componentInChildren = character.GetComponentInChildren<EnerbeamControllerParametersOverride>();
			m_parameters = ((null == componentInChildren) ? MonoSingleton<CharacterDefaultParameters>.Instance.m_enerbeamControllerParameters : componentInChildren.m_enerbeamParameters);
			m_character = character;
			// The whip is instantiated only once, so calling Initialise again reuses the existing
			// model.
			if (m_whipModel == null)
			{
				m_whipModel = (GameObject)UnityEngine.Object.Instantiate(m_parameters.m_enerbeamWhipModel);
			}
			if (m_character.HandBone != null)
			{
				m_whipModel.transform.SetParent(m_character.HandBone.transform);
				m_whipModel.transform.localPosition = Vector3.zero;
				m_whipModel.transform.localRotation = Quaternion.identity;
				m_whipModel.transform.localScale = Vector3.one;
				Transform transform = m_whipModel.transform.Find("enerbeam_mesh");
				transform.gameObject.renderer.material.SetColor("enerbeam_color", m_character.EnerbeamWhipColour);
			}
			m_movementSpeedDescriptor = speedDescriptor;
			m_hangingDistance = m_parameters.m_enerbeamHangingDistance;
			m_CurrentDistance = m_parameters.m_enerbeamHangingDistance;
			// Reset reads m_character.transform, so it has to come after m_character is assigned.
			Reset();
		}

		public void Reset()
		{
			m_characterRotation = 0f;
			if (m_whipModel != null)
			{
				m_whipModel.SetActive(false);
			}
			Up = Vector3.up;
			Forward = Vector3.forward;
			Right = Vector3.right;
			Position = m_character.transform.position;
			Orientation = Quaternion.identity;
			// Also switches off the equipped sprite effect if the beam was enabled.
			Enabled = false;
			m_parentTrack = TracksManager.Instance.GetTrack(SonicDash.Track.Track.Type.Enerbeam);
		}

		public void Shutdown()
		{
			UnityEngine.Object.Destroy(m_whipModel);
			m_whipModel = null;
		}

		public void Update(float timeDelta)
		{
			// Skips the step entirely when the beam is disabled or the time step is zero or
			// negative.
			if (Enabled && !(timeDelta <= 0f))
			{
				Update(timeDelta, 1f);
			}
		}

		public void Update(float timeDelta, float speedMultiplier)
		{
			CurrentSpeed = m_movementSpeedDescriptor.GetSpeed();
			// For example, a speed of 20 with multiplier 1 and a parameter of 1.5 gives 30.
			float beamSpeed = CurrentSpeed * speedMultiplier * m_parameters.m_enerbeamSpeedMultiplier;
			if (m_beamTracker != null && m_beamTracker.Valid)
			{
				// The next spline is looked up once per segment, because SetSegment clears it.
				if (m_beamTracker.NextSpline == null)
				{
					m_beamTracker.FindNextSpline(m_parentTrack);
				}
				bool reachedEnd = m_beamTracker.Tracker.AdvanceAlongSpline(beamSpeed, m_beamTracker.NextSpline);
				m_beamTracker.Tracker.GetTransform(ref m_beamTracker.m_position, ref m_beamTracker.m_orientation);
				// At the end of the last segment, the beam sequence ends and the method returns
				// before the character is placed.
				if (reachedEnd && !MoveOntoNextSegment(m_beamTracker))
				{
					if (!MonoSingleton<FTUEManager>.Instance.IsEnerbeamTutorialComplete)
					{
						OverlaySystem.Instance.HidePage(m_enerbeamTutorialPage);
					}
					MonoSingleton<FTUEManager>.Instance.CompleteEnerbeamTutorial();
					m_character.AnimationController.LeaveEnerbeam();
					m_character.transform.gameObject.SendMessage("EnerbeamFinished");
					return;
				}
			}
			UpdateCharacterPosition(timeDelta);
			UpdateTransform();
		}

		public void LateUpdate()
		{
			UpdateWhipModel();
		}

		public void RecalculatePosition(SonicDash.Track.Track parentTrack, Vector3 newPosition)
		{
			m_parentTrack = parentTrack;
			Spline.TrafficSplinePosition position = default(Spline.TrafficSplinePosition);
			float nearestDistance = float.MaxValue;
			int nearestIndex = 0;
			// Scans every non-null segment's piece at index 1 and keeps the nearest spline point.
			// If nothing is closer than float.MaxValue, index 0 and a default position are used.
			for (int i = 0; i < m_parentTrack.m_segments.Count; i++)
			{
				TrackSegment trackSegment = m_parentTrack.m_segments[i];
				if (!(trackSegment == null))
				{
					TrackPiece trackPiece = trackSegment.Pieces[1];
					Spline.TrafficSplinePosition trafficSplinePosition = trackPiece.Spline.FindNearestPointOnSpline(newPosition);
					if (Vector3.Distance(trafficSplinePosition.m_position, newPosition) < nearestDistance)
					{
						position = trafficSplinePosition;
						nearestDistance = Vector3.Distance(trafficSplinePosition.m_position, newPosition);
						nearestIndex = i;
					}
				}
			}
			if (nearestIndex < m_parentTrack.m_segments.Count)
			{
				m_beamTracker.SetSegment(m_parentTrack, m_parentTrack.m_segments[nearestIndex]);
				m_beamTracker.SetPosition(position);
			}
		}

		public SonicDash.Track.Track GetCurrentTrack()
		{
			return m_parentTrack;
		}

		public TrackSegment GetCurrentSegment()
		{
			return (m_beamTracker == null) ? null : m_beamTracker.Segment;
		}

		public TrackPiece GetCurrentPiece()
		{
			return (m_beamTracker == null) ? null : m_beamTracker.Piece;
		}

		public TrackPiece.Lane GetCurrentLane()
		{
			return TrackPiece.Lane.Middle;
		}

		private void UpdateTransform()
		{
			Vector3 beamPos = m_beamTracker.m_position;
			Quaternion beamOrientation = m_beamTracker.m_orientation;
			Vector3 targetPosition = beamPos;
			Quaternion targetOrientation = beamOrientation;
			Up = targetOrientation * Vector3.up;
			Forward = targetOrientation * Vector3.forward;
			Right = targetOrientation * Vector3.right;
			// Adding the offset leaves Position equal to the beam position.
			Vector3 offset = targetPosition - Position;
			Position += offset;
			Orientation = targetOrientation;
		}

		private void UpdateCharacterPosition(float timeDelta)
		{
			Quaternion trackRotation = TracksManager.Instance.GetTrackRotation(SonicDash.Track.Track.Type.Enerbeam);
			Vector3 normal = trackRotation * Vector3.forward;
			// The distance spring adds error times pull, then halves its speed on every call. For
			// example, with a rest length of 3, a current length of 2 and a pull of 10, the speed
			// becomes 10, is halved to 5, and a 0.02 time step gives a length of 2.1.
			float distanceError = m_hangingDistance - m_CurrentDistance;
			m_DistanceSpringSpeed += distanceError * m_parameters.m_enerbeamLaunchPull;
			m_DistanceSpringSpeed -= m_DistanceSpringSpeed * 0.5f;
			m_CurrentDistance += m_DistanceSpringSpeed * timeDelta;
			float steer = SimpleGestureMonitor.Instance.TiltLeftRight * m_parameters.m_enerbeamTiltSensitivity;
			float roll = SimpleGestureMonitor.Instance.RollLeftRight * m_parameters.m_enerbeamRollSensitivity;
			// Whichever of tilt and roll has the larger magnitude steers.
			if (Mathf.Abs(roll) > Mathf.Abs(steer))
			{
				steer = roll;
			}
			// A stretched beam steers less. For example, a steer of 0.8 with a rest length of 3
			// and a current length of 4 gives 0.6, so a maximum angle of 40 targets 24 degrees.
			float distanceRatio = m_hangingDistance / m_CurrentDistance;
			steer *= distanceRatio;
			steer = Mathf.Clamp(steer, -1f, 1f);
			float targetAngle = m_parameters.m_enerbeamMaxAngle * steer;
			float angleError = targetAngle - m_CurrentAngle;
			// The lag is taken only within the track's cross-section, because its component along
			// track forward is removed.
			Vector3 lag = m_beamTracker.m_position - m_LagBeamPos;
			lag -= normal * Vector3.Dot(normal, lag);
			Vector3 characterRight = m_character.transform.right;
			float lagSideways = Vector3.Dot(characterRight, lag);
			// The trailing point's velocity decays by 5% and gains a sixth of the lag on each
			// call.
			m_LagPullVelocity -= m_LagPullVelocity * 0.05f;
			m_LagPullVelocity += lag * 1f / 6f;
			m_LagBeamPos += m_LagPullVelocity * timeDelta;
			// The angle spring is damped, pulled toward the input target, and pushed by the
			// sideways lag.
			m_AngleSpringSpeed -= m_AngleSpringSpeed * m_parameters.m_enerbeamAngleDampening;
			m_AngleSpringSpeed += angleError * m_parameters.m_enerbeamUserPull;
			m_AngleSpringSpeed += lagSideways * m_parameters.m_enerbeamFlowPull;
			if (m_CurrentAngle > m_parameters.m_enerbeamMaxAngle)
			{
				m_AngleSpringSpeed -= (m_CurrentAngle - m_parameters.m_enerbeamMaxAngle) * m_parameters.m_enerbeamMaxAnglePush;
				m_AngleSpringSpeed -= m_AngleSpringSpeed * m_parameters.m_enerbeamMaxAngleDampening;
			}
			else if (m_CurrentAngle < 0f - m_parameters.m_enerbeamMaxAngle)
			{
				m_AngleSpringSpeed -= (m_parameters.m_enerbeamMaxAngle + m_CurrentAngle) * m_parameters.m_enerbeamMaxAnglePush;
				m_AngleSpringSpeed -= m_AngleSpringSpeed * m_parameters.m_enerbeamMaxAngleDampening;
			}
			m_CurrentAngle += m_AngleSpringSpeed * timeDelta;
			Vector3 position = m_beamTracker.m_position;
			// The character first hangs straight below the beam point, then RotateAround swings it
			// about the beam by the current angle.
			position.y -= m_CurrentDistance;
			// Body yaw eases toward the angle error scaled by the rotation factor.
			m_characterRotation = Mathf.SmoothDamp(m_characterRotation, angleError * m_parameters.m_enerbeamCharacterRotationFactor, ref m_characterRotationVelocity, m_parameters.m_enerbeamCharacterRotationSmoothing);
			Quaternion characterTurn = Quaternion.AngleAxis(m_characterRotation, Vector3.up);
			m_character.transform.position = position;
			m_character.transform.rotation = m_beamTracker.m_orientation * characterTurn;
			m_character.transform.RotateAround(m_beamTracker.m_position, m_character.transform.rotation * Vector3.forward, m_CurrentAngle);
			// Lag adds at most ±0.5 to the animation direction, and the total is clamped to ±1.
			float lagInfluence = lagSideways;
			lagInfluence = Mathf.Min(lagInfluence, 0.5f);
			lagInfluence = Mathf.Max(lagInfluence, -0.5f);
			float direction = steer + lagInfluence;
			direction = Mathf.Min(direction, 1f);
			direction = Mathf.Max(direction, -1f);
			m_character.AnimationController.SetEnerbeamDirection(direction);
			RingStreak.MagnetizeRingsAtDistanceFromCharacter(m_character.transform.position, m_parameters.m_enerbeamMagnetRange, m_parameters.m_enerbeamMagnetAttractionTime, Magnetizer.MagneticObject.All);
		}

		private void UpdateWhipModel()
		{
			if (!Enabled)
			{
				return;
			}
			// Needs the whip to be attached to the hand bone; Initialise attaches it only when a
			// HandBone exists.
			if (m_whipModel != null && m_whipModel.transform.parent != null)
			{
				Quaternion trackRotation = TracksManager.Instance.GetTrackRotation(SonicDash.Track.Track.Type.Enerbeam);
				Vector3 normal = trackRotation * Vector3.forward;
				Vector3 position = m_whipModel.transform.parent.position;
				Vector3 toBeam = m_beamTracker.m_position - position;
				Vector3 lookTarget = m_beamTracker.m_position;
				// Projects the beam point onto the plane through the hand perpendicular to track
				// forward, so the whip points only within the cross-section.
				lookTarget += normal * Vector3.Dot(position - lookTarget, normal);
				m_whipModel.transform.LookAt(lookTarget);
				Vector3 localScale = m_whipModel.transform.localScale;
				// The z scale is half the hand-to-beam distance; for example, 6 units gives 3.
				localScale.z = Vector3.Magnitude(toBeam) * 0.5f;
				m_whipModel.transform.localScale = localScale;
			}
		}

		/// <summary>
		/// Returns false at the end of the track, which ends the beam sequence in Update.
		/// </summary>
		private bool MoveOntoNextSegment(BeamRunner tracker)
		{
			TrackSegment nextSegment = m_parentTrack.GetNextSegment(tracker.Segment);
			if (nextSegment == null)
			{
				return false;
			}
			tracker.SetSegment(m_parentTrack, nextSegment);
			return true;
		}

		public bool SetUpHanger(SonicDash.Track.Track parentTrack, OverlayPageIdentifier tutorialPage)
		{
			m_parentTrack = parentTrack;
			// Position here is normally the character position set by Reset. The method returns
			// false when no segment is found, leaving the runner unchanged.
			TrackSegment trackSegment = m_parentTrack.FindNearestSegment(Position);
			if (trackSegment == null)
			{
				return false;
			}
			m_beamTracker = new BeamRunner(Position, m_parentTrack, trackSegment);
			Position = m_beamTracker.m_position;
			Orientation = m_beamTracker.m_orientation;
			Quaternion trackRotation = TracksManager.Instance.GetTrackRotation(SonicDash.Track.Track.Type.Enerbeam);
			Vector3 forward = trackRotation * Vector3.forward;
			Vector3 right = trackRotation * Vector3.right;
			Vector3 up = trackRotation * Vector3.up;
			m_LagBeamPos = Position;
			// The trailing point starts at the beam position with its component along track
			// forward removed.
			m_LagBeamPos -= forward * Vector3.Dot(forward, m_LagBeamPos);
			m_LagPullVelocity.Set(0f, 0f, 0f);
			Vector3 offset = Position - m_character.transform.position;
			offset -= forward * Vector3.Dot(forward, offset);
			// The angle comes from atan2 of the right and up parts of the cross-section offset,
			// converted to degrees. For example, a beam directly above the character gives 0.
			m_CurrentAngle = 57.29578f * Mathf.Atan2(Vector3.Dot(right, offset), Vector3.Dot(up, offset));
			m_CurrentDistance = offset.magnitude;
			m_AngleSpringSpeed = 0f;
			m_DistanceSpringSpeed = 0f;
			// A page id of zero means no tutorial page. The page is stored so Update can hide it
			// when the beam ends.
			if (tutorialPage != 0 && !MonoSingleton<FTUEManager>.Instance.IsEnerbeamTutorialComplete)
			{
				OverlaySystem.Instance.ShowPage(tutorialPage);
				m_enerbeamTutorialPage = tutorialPage;
			}
			return true;
		}
	}
}
