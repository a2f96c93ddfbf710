/*
 * Moves the assigned object along a spline. Start places a Tracker at the spline point nearest the
 * object and copies the tracker's transform onto it. Each frame, Update calls AdvanceAlongSpline
 * with m_speed and copies the resulting position and rotation again.
 */
using UnityEngine;

using SonicDash.Splines;

public class SplineFollowTest : MonoBehaviour
{
	public GameObject m_sonic;
	public Spline m_theSpline;

	private Tracker m_splineTracker;

	public float m_speed = 2.0f;

	void Start()
	{
		Spline.TrafficSplinePosition tsp = m_theSpline.FindNearestPointOnSpline( m_sonic.transform.position );
		m_splineTracker = new Tracker();
		m_splineTracker.Reset( tsp );

		UpdateSonic();
	}
	
	void Update()
	{
		m_splineTracker.AdvanceAlongSpline( m_speed, null );

		UpdateSonic();
	}

	void UpdateSonic()
	{
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;

		m_splineTracker.GetTransform( ref position, ref rotation );

		m_sonic.transform.position = position;
		m_sonic.transform.rotation = rotation;
	}
}
