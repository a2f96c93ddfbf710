/*
 * Base component for objects placed on track lanes, holding the lane, the enerbeam hang angle and
 * anchor, and an optional spline. Despawn cleans up attached components before returning the
 * object to the track pool for obstacles, or to the object pool otherwise. CopyMovability and
 * SetLaneLike copy movement and lane settings from a template. UpdateHangPosition and
 * RotateIfNeeded adjust placement for hanging objects and spline-aligned ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Splines;
using SonicDash.Objects;

namespace SonicDash.Track
{

public class TrackPlaceable : MonoBehaviour
{
    [SerializeField] public TrackPiece.Lane m_lane;
    [SerializeField] public bool m_laneValid = false;
    [SerializeField] public float m_enerbeamAngle = 0.0f;
    [SerializeField] public Spline m_spline = null;
	[SerializeField] public Vector3 m_enerbeamAnchorPoint = Vector3.zero;
    
    public void Banish()
    {
        gameObject.SetActive( false );
    }

    public void Despawn()
    {
		// Each attached component is cleaned up before the object goes back to its pool.
		TrackMovable movable = GetComponent<TrackMovable>();
		if( movable != null ) movable.Clear();

		Spring spring = GetComponent<Spring>();
		if( spring != null ) Spring.Despawn(spring, TrackResourcesManager.ObjectPools);

		Enemy enemy = GetComponent<Enemy>();
		if( enemy != null ) enemy.Clear();

        PowerUp powerUp = GetComponent<PowerUp>();
        if (powerUp != null && powerUp.PowerUpType == PowerUp.Type.RedStarRing)
        {
            // A red star ring counts as missed only if it was still active when despawned;
            // RSRDespawned is reported either way.
            if (powerUp.gameObject.activeSelf)
            {
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RSRMissedAprox, 1);
            }
            PowerUpManager.Instance.RSRDespawned();
        }

		// Obstacles go back to TrackPools; everything else goes back to ObjectPools.
		if( this as TrackObstacle != null )
		{
			TrackResourcesManager.TrackPools.Despawn( this.gameObject );
		}
		else
		{
			TrackResourcesManager.ObjectPools.Despawn( this.gameObject );
		}
    }

	public void CopyMovability( TrackMovable originalMovable )
	{
		// This component is used without a null check whenever originalMovable is non-null.
		TrackMovable currentMovable = transform.GetComponent<TrackMovable>();
		if( originalMovable != null )
		{
			originalMovable.SpeedDescriptor = originalMovable.GetComponent<SonicDash.Utils.SpeedDescriptor>();
			currentMovable.SpeedDescriptor = currentMovable.GetComponent<SonicDash.Utils.SpeedDescriptor>();
			// If either side lacks a speed descriptor, the copy is disabled instead of
			// initialized.
			if(originalMovable.SpeedDescriptor == null)
			{
				currentMovable.enabled = false;
				return;
			}

			if(currentMovable.SpeedDescriptor == null)
			{
				currentMovable.enabled = false;
				return;
			}

			currentMovable.enabled = originalMovable.enabled;

			// The descriptor and activation distance are copied before Initialize, which squares
			// the distance and builds the runner from them.
			Utilities.DeepCopy<SonicDash.Utils.SpeedDescriptor>(originalMovable.SpeedDescriptor, currentMovable.SpeedDescriptor);
			currentMovable.ActivationDistance = originalMovable.ActivationDistance;
			currentMovable.Initialize();
		}
		else if( currentMovable != null )
		{
			currentMovable.enabled = false;
		}
	}

	public void SetLaneLike(TrackPlaceable original)
	{
		// For Any, the lane comes from the sign of local x: -1.5 gives Left, 2 gives Right, and
		// exactly 0 gives Middle.
		if(original.m_lane == TrackPiece.Lane.Any)
		{
			if( transform.localPosition.x < 0.0f ) 
			{
				m_lane = TrackPiece.Lane.Left;
			} 
			else if( transform.localPosition.x > 0.0f )
			{
				m_lane = TrackPiece.Lane.Right;
			}
			else
			{
				m_lane = TrackPiece.Lane.Middle;
			}
		}
		else
		{
			m_lane = original.m_lane;
		}
	}

    public void RemoveModel()
    {
        // Walks backwards because DestroyImmediate removes each child at once, which would shift
        // the indices still ahead.
        for(int count = this.transform.childCount - 1; count >= 0 ; --count)
        {
            DestroyImmediate(transform.GetChild(count).gameObject);
        }
    }

    public void UpdateHangPosition(float hangDistance)
    {
        // Rotates a straight-down offset of hangDistance around forward by m_enerbeamAngle, then
        // adds it, so repeated calls add up. Example: angle 0 and distance 2 add (0,-2,0); angle
        // 90 adds (2,0,0).
        Vector3 enerbeamOffset = Quaternion.AngleAxis(m_enerbeamAngle, Vector3.forward) * (-(Vector3.up * hangDistance));
        transform.localPosition = transform.localPosition + enerbeamOffset;
    }

    public void RotateIfNeeded() 
    {
        if (m_spline == null)
        {
            return;
        }

        // Nothing changes unless a valid spline point is found.
        Spline.TrafficSplinePosition splinePosition = m_spline.FindAdjacentPointOnSpline(transform.position, Vector3.forward);

        if (!splinePosition.m_valid)
        {
            return;
        }

        TrackObstacle obstacle = this as TrackObstacle;
        TrackObject sectionObject = this as TrackObject;

        // Only trap and low obstacles, or track objects carrying a Dashpad, are snapped to the
        // spline's position and rotation.
        if ((obstacle != null && (obstacle.m_type == TrackObstacle.Type.Trap || obstacle.m_type == TrackObstacle.Type.Low))
            || (sectionObject != null && sectionObject.GetComponent<Dashpad>() != null))
        {
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;

            Spline.GetTransform(ref position, ref rotation, splinePosition, false);
            transform.position = position;
            transform.rotation = rotation;
        }
    }

    /// <summary>
    /// Coroutine that waits one frame, then destroys the object immediately.
    /// </summary>
    private IEnumerator DelayedDestroy()
    {
        yield return null;
        DestroyImmediate(this.gameObject);
    }
}

}
