using UnityEngine;
using System.Collections.Generic;

namespace SonicDash.Splines
{
	/// <summary>
	/// Object pool to store and manage multiple splines within the game. Design intent is to avoid
	/// lots of coroutines starting/stopping, to remove the need for an object pool within each class
	/// and ease in updating a lot of splines without having to consciously add an update call to
	/// each class.
	/// </summary>
	public class Pool : MonoBehaviour
	{
		/// <summary>
		/// Holds a single spline/animation curve/position pair.
		/// </summary>
		private class Pair
		{
			/// <summary>
			/// Null marks the pair as free; FindFreePair reuses any pair whose object is null.
			/// </summary>
			public GameObject m_object		= null;
			public Spline m_spline			= null;
			public AnimationCurve m_curve	= null;
			public float m_time				= 0.0f;
			public float m_endTime			= 0.0f;
		}

		//
		// Member variables
		//
		private static Pool s_poolObject					= null;	/// static block to keep a persistent object living on a scene
		/// <summary>
		/// Grows on demand in FindFreePair and is never shrunk, so pair objects are reused rather
		/// than reallocated.
		/// </summary>
		private static List<Pair> s_splinePool;						/// collection of spline data pairs

		/// <summary>
		/// Constructor is private, pool object is self discovered/initialised
		/// </summary>
		private Pool()
		{
			s_poolObject = this;

			// Starts with ten free pairs; the loop fills up to Capacity so the first ten Adds
			// allocate no new pairs.
			s_splinePool = new List<Pair>( 10 );
			for ( int i = 0; i < s_splinePool.Capacity; ++i )
			{
				s_splinePool.Add( new Pair() );
			}
		}

		/// <summary>
		/// Start traversal of a spline
		/// </summary>
		/// <param name="poolObject">The game object to move along the spline.</param>
		/// <param name="spline">The spline to move the object along.</param>
		/// <param name="curve">The curve to interpolate with. This should also encode the duration of the traversal.</param>
		public static void Add( GameObject poolObject, Spline spline, AnimationCurve curve )
		{
			// Lazily creates the pool GameObject so callers need not place one in the scene first.
			if ( s_poolObject == null )
			{
				InitialisePool();
			}

			Pair pair		= FindFreePair();
			pair.m_object	= poolObject;
			pair.m_spline	= spline;
			pair.m_curve	= curve;
			pair.m_time		= 0.0f;
			// The traversal lasts until the time of the curve's last key; a curve with no keys
			// would fail here.
			pair.m_endTime	= pair.m_curve[pair.m_curve.length-1].time;
		}

		/// <summary>
		/// Terminate and object traversing a spline.
		/// </summary>
		/// <param name="poolObject">The game object to cancel traversal on.</param>
		public static void Remove( GameObject poolObject )
		{
			if ( s_splinePool == null )
			{
				InitialisePool();
			}

			// Only the first pair holding this object is freed; an unknown object is ignored.
			Pair pair = s_splinePool.Find( x => x.m_object == poolObject );
			if ( pair != null )
			{
				pair.m_object = null;
			}
		}

		/// <summary>
		/// Initialises the pool by instantiating a new Spline Pool object.
		/// </summary>
		private static void InitialisePool()
		{
			GameObject obj = new GameObject( "Spline Pool" );
			obj.AddComponent<Pool>();
		}

		/// <summary>
		/// Move the game object a bit more along the spline based on the animation curve that it
		/// was given.
		/// </summary>
		/// <param name="pair">The Spline/Curve/Object associations to move along the spline.</param>
		private static void UpdatePair( Pair pair )
		{
			// Time counts from zero, so the curve's time axis is seconds since Add.
			pair.m_time += Time.deltaTime;

			// evaluate the point where we are in the animation
			// figure out where we should be
			float position			= pair.m_curve.Evaluate( pair.m_time );
			Vector3 positionNew		= pair.m_spline.PointOnSpline( position );

			// The position is set before the end check, so the object lands on the final curve
			// value on its last frame.
			pair.m_object.transform.position = positionNew;

			// if spline has finished then remove from the pool
			if ( pair.m_time >= pair.m_endTime )
			{
				// The pair is freed after the message, so the receiver can call Add again and may
				// reuse this same pair.
				pair.m_object.SendMessage( "SplinePoolTraversalFinished" );
				pair.m_object = null;
			}
		}

		/// <summary>
		/// Finds a free spline/object/curve pair in the pool.
		/// </summary>
		/// <returns>The free spline/object/curve pair.</returns>
		private static Pair FindFreePair()
		{
			// try and return a free pair
			for ( int i = 0; i < s_splinePool.Count; ++i )
			{
				if ( s_splinePool[i].m_object == null )
				{
					return s_splinePool[i];
				}
			}

			// pool is full
			// create a new pair
			s_splinePool.Add( new Pair() );
			// The new pair is the last element because it was just appended.
			return s_splinePool[ s_splinePool.Count - 1 ];	// return the last object added to the pool (which should be a freshly created pair)
		}
	
		// Update is called once per frame
		void Update()
		{
			// for all active pairs...
			for ( int i = 0; i < s_splinePool.Count; ++i )
			{
				// if active
				if( s_splinePool[i].m_object != null )
				{
					UpdatePair( s_splinePool[i] );
				}
			}
		}
	}
}
