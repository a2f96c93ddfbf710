/*
 * Moves a track object along the track once the player comes within its activation distance.
 * Initialize and Start resolve the track from the grandparent transform; Initialize also builds a
 * TrackRunner for the object's lane. When active, Update advances the speed descriptor each frame,
 * steps the runner and copies its position to the transform, moving the placeable between segments
 * as it crosses them. Enemies need an outside confirmation before they start moving. The component
 * also records whether the player distance grew since the last frame, and re-syncs the runner on a
 * reset-to-origin event.
 */
using UnityEngine;


namespace SonicDash.Track
{
public class TrackMovable : MonoBehaviour
{
	[SerializeField]
	private SonicDash.Utils.SpeedDescriptor m_speedDescriptor;

	[SerializeField]
	private float m_activationDistance = 0.0f;

	private bool m_active = false;

	private SonicDash.Player.TrackRunner m_trackRunner;
	private Track m_track;

	/// <summary>
	/// Kept squared so Update can compare against sqrMagnitude; it is recomputed only in Initialize
	/// and Start, so EnforceMaxActivationDistance takes effect after one of those runs.
	/// </summary>
	private float m_squaredDistanceToActivate = 0.0f;

	private TrackSegment m_previousSegment = null;

	private SonicDash.Objects.Enemy m_enemy;
	/// <summary>
	/// Starts at infinity so the first measured frame never reports moving away.
	/// </summary>
	private float m_squaredPreviousDistance = float.PositiveInfinity;

    public SonicDash.Utils.SpeedDescriptor SpeedDescriptor
    {
        get { return m_speedDescriptor; }
        set { m_speedDescriptor = value; }
    }

    public float ActivationDistance
    {
        get { return m_activationDistance; }
        set { m_activationDistance = value; }
    }

    public bool IsMovingAwayFromCharacter { get; set; }

    /// <summary>
    /// For enemies, an in-range frame without this set calls DistanceActivated, and a later
    /// in-range frame with it set starts movement; active frames clear it.
    /// </summary>
    public bool HaveConfirmation { get; set; }

	public void Initialize()
	{
		m_active = false;

		// The object must sit two levels under the object holding the Track.
		m_track = transform.parent.parent.GetComponent<Track>();
		TrackPlaceable placeable = GetComponent<TrackPlaceable>();

		m_enemy = GetComponent<SonicDash.Objects.Enemy>();
		m_speedDescriptor = GetComponent<SonicDash.Utils.SpeedDescriptor>();
		
		m_squaredDistanceToActivate = Mathf.Pow( m_activationDistance, 2 );

		// Uses the lane from the TrackPlaceable component, which must be present.
		m_trackRunner = new SonicDash.Player.TrackRunner( m_track, placeable.m_lane, transform.position, m_speedDescriptor );
	}

	public void Clear()
	{
		m_trackRunner = null;
		m_active = false;
		if( m_speedDescriptor != null )
		{
			m_speedDescriptor.ResetProgress();
		}
	}

	public void EnforceMaxActivationDistance(float maxDistance)
	{
		if(m_activationDistance > maxDistance)
		{
			m_activationDistance = maxDistance;
		}
	}

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset, filling in the
	/// descriptor reference.
	/// </summary>
	void Reset()
	{
		m_speedDescriptor = GetComponent<SonicDash.Utils.SpeedDescriptor>();
	}

	void Start()
	{
		m_squaredDistanceToActivate = Mathf.Pow(m_activationDistance, 2);
        IsMovingAwayFromCharacter = false;

		m_speedDescriptor = GetComponent<SonicDash.Utils.SpeedDescriptor>();
		m_track = transform.parent.parent.GetComponent<Track>();

		// Registers interest in ResetToOrigin events.
		HLEventDispatch.RegisterInterest("ResetToOrigin", this);
	}

	void Update()
	{
		// Until the track manager is running and a current character exists, nothing moves and the
		// moving-away state is not updated.
		if( TracksManager.Instance == null || TracksManager.Instance.IsRunning == false ) return;

		if( SonicDash.Player.Team.Instance == null || SonicDash.Player.Team.Instance.CurrentCharacter == null ) return;

		Vector3 vectorToPlayer = transform.position - SonicDash.Player.Team.Instance.CurrentCharacter.transform.position;

		if( m_active == false )
		{
			// Example: an activation distance of 10 squares to 100; a player 9 units away gives
			// 81, which is below it, so the object activates.
			if(vectorToPlayer.sqrMagnitude < m_squaredDistanceToActivate )
			{
				if( m_enemy != null )
				{
					if( HaveConfirmation == false )
					{
						m_enemy.DistanceActivated();
					}
					else
					{
						m_active = true;
						m_trackRunner.RecalculatePosition( m_track, transform.position, TrackPiece.Lane.Any );
					}
				}
				else
				{
					m_active = true;
					m_trackRunner.RecalculatePosition( m_track, transform.position, TrackPiece.Lane.Any );
				}
			}
		}
		else
		{
            // The confirmation is consumed on every active frame.
            HaveConfirmation = false;
			// While the character is dead, the object stops in place.
			if(SonicDash.Player.Team.Instance.CurrentCharacter.MainTrackMovementController.IsDeadState)
			{
				return;
			}

			m_speedDescriptor.IncreaseProgress( Time.deltaTime );
			m_trackRunner.Update( transform.position );
			transform.position = m_trackRunner.Position;

			TrackSegment currentSegment = m_trackRunner.GetCurrentSegment();
			// The placeable moves only when the runner enters a different, non-null segment; the
			// first active frame just records the segment.
			if( m_previousSegment != null && m_previousSegment != currentSegment && currentSegment != null )
			{
				TrackSegment.TransferPlaceable( m_previousSegment, currentSegment, GetComponent<TrackPlaceable>() );
			}
			
			m_previousSegment = currentSegment;
		}

        // Compares squared distances, so the result matches comparing real distances without a
        // square root.
        if (vectorToPlayer.sqrMagnitude > m_squaredPreviousDistance)
        {
            IsMovingAwayFromCharacter = true;
        }
        else
        {
            IsMovingAwayFromCharacter = false;
        }
        m_squaredPreviousDistance = vectorToPlayer.sqrMagnitude;
		
	}

	void Event_ResetToOrigin( Matrix4x4 resetTransform )
	{
		// Skipped for inactive objects and after Clear has dropped the runner.
		if( gameObject.activeInHierarchy && m_trackRunner != null )
		{
			m_trackRunner.RecalculatePosition( transform.position );
		}
	}
}

} // namespace SonicDash.Track
