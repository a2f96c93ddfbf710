/*
 * Spring track objects come in two types: Arcing springs only carry their settings, while
 * Directional springs move a bounced object in a straight line toward a target object. Spawn
 * copies a template onto a pooled instance and keeps it in a static list until Despawn. FixUp then
 * remaps each directional target from the template's object to the spawned copy in the same
 * section. BounceObject starts a bounce that Update advances each frame until the next step would
 * no longer bring the object closer, at which point the object is told the traversal finished.
 */
using SonicDash.Templates;
using SonicDash.Track;
using SonicDash.Utils;

using System.Collections.Generic;

using UnityEngine;

namespace SonicDash.Objects
{
	public class Spring : MonoBehaviour, Visitable
	{
		public enum Type
		{
			Arcing,
			Directional
		}

		private static nwPrefabPool.PoolIdentifier s_springPool = null;
		/// <summary>
		/// Every spawned spring not yet despawned, scanned by FixUp.
		/// </summary>
		private static List< Spring > s_springList = new List<Spring>( 10 );

		private float m_directionalBounceTime;
		private GameObject m_directionalBounceTarget;
		private Vector3 m_directionalBounceDirection = Vector3.zero;
		private TrackObject m_trackObject;

		[SerializeField]
		private Type m_type = Type.Directional;
		[SerializeField]
		private GameObject m_directionalTarget;
		[SerializeField]
		private Track.Track.Type m_targetLevel;
		[SerializeField]
		private int m_numSegmentsToSpawn = 1;
		[SerializeField]
		private TemplateSection m_sectionToSpawn;
		[SerializeField]
		private AnimationCurve m_travelPattern;

		public void Accept( Visitor vistior )
		{
			vistior.Visit( this );
		}

		public int NumSegmentsToSpawn
		{
			get { return this.m_numSegmentsToSpawn; }
		}

		public TemplateSection SectionToSpawn
		{
			get { return this.m_sectionToSpawn; }
		}

		public static Spring Spawn( Spring source, nwPrefabPool prefabPool, Transform parent, TrackSection trackSection )
		{
			if( s_springPool == null )
				s_springPool = prefabPool.GetPool( "Spring" );

			var spring = prefabPool.Spawn( s_springPool ).GetComponent<Spring>();

			Utilities.DeepCopy( source, spring );

			spring.transform.parent = parent.transform;
			spring.transform.localPosition = Vector3.zero;
			spring.transform.localRotation = Quaternion.identity;
			// OnSpawned is given the template object and the section, which FixUp later compares
			// against.
			spring.m_trackObject = spring.GetComponent< TrackObject >();
			spring.m_trackObject.OnSpawned( source.gameObject, trackSection );

			s_springList.Add( spring );

			return spring;
		}

		public static void Despawn( Spring spring, nwPrefabPool prefabPool )
		{
			spring.Reset();

			s_springList.Remove( spring );
		}

		/// <summary>
		/// Skips springs already fixed up and arcing springs. A directional target is replaced only
		/// by a track object from the spring's own section whose Source is that target, and the
		/// spring is then marked fixed up.
		/// </summary>
		public static void FixUp( List<TrackObject> trackObjects )
		{
			for( int i = 0; i < s_springList.Count; i++ )
			{
				Spring spring = s_springList[ i ];

				if( spring.m_trackObject.FixedUp )
					continue;

				if( spring.m_type == Type.Arcing )
					continue;

				for( int j = 0; j < trackObjects.Count; j++ )
				{
					if( trackObjects[ j ].Section != spring.m_trackObject.Section )
						continue;

					if(( spring.m_directionalTarget != null ) && ( spring.m_directionalTarget.gameObject == trackObjects[ j ].Source ))
					{
						spring.m_directionalTarget = trackObjects[ j ].gameObject;
						spring.m_trackObject.FixedUp = true;
					}
				}
			}
		}

		public Track.Track.Type TargetLevel
		{
			get { return m_targetLevel; } 
		}

		public Type SpringType
		{
			get { return this.m_type; }
		}

		public void BounceObject( GameObject bouncedObject )
		{
			if( this.m_type == Type.Arcing )
			{
				return;
			}

			this.m_directionalBounceTime = 0.0f;
			this.m_directionalBounceTarget = bouncedObject;
			// The direction is fixed here and is not recomputed while the object travels.
			this.m_directionalBounceDirection = ( this.m_directionalTarget.transform.position - bouncedObject.transform.position ).normalized;
		}

		public LightweightTransform GetEndOfSpringBounce()
		{
			LightweightTransform result = new LightweightTransform(this.transform);

			Vector3 localPositionSpawnRails = TracksManager.Instance.GetRelativePointToSpawnRails();
			// Keeps the copied transform but sets its location to x 0, the rails point's y, and
			// this spring's z plus the rails point's z.
			result.Location = new Vector3(0f, localPositionSpawnRails.y, result.Location.z + localPositionSpawnRails.z);

			return result;
		}

		public void Reset()
		{
			this.m_directionalBounceTarget = null;
		}

		private void Update()
		{
			if( this.m_type != Type.Directional )
			{
				return;
			}

			if( this.m_directionalBounceTarget == null )
			{
				return;
			}

			// Frames without a positive game delta leave both the position and the curve time
			// untouched.
			if( TimeDelta.Delta <= 0.0f )
			{
				return;
			}

			// Curve time advances by TimeDelta.Independent, while the distance moved uses
			// TimeDelta.Delta.
			this.m_directionalBounceTime += TimeDelta.Independent;

			float speed = this.m_travelPattern.Evaluate( this.m_directionalBounceTime );
			float sqrDist = ( this.m_directionalTarget.transform.position - this.m_directionalBounceTarget.transform.position ).sqrMagnitude;

			Vector3 positionStep = this.m_directionalBounceTarget.transform.position + 
				this.m_directionalBounceDirection * ( speed * TimeDelta.Delta );
			float sqrDistStep = ( this.m_directionalTarget.transform.position - positionStep ).sqrMagnitude;

			// Moves only when the step ends closer to the target. For example, with 0.2 units
			// left, a step of 0.5 would land 0.3 beyond, which is farther, so the object stays put
			// and is told it finished.
			if( sqrDistStep < sqrDist )
			{
				this.m_directionalBounceTarget.transform.position = positionStep;
			}
			else
			{
				this.m_directionalBounceTarget.SendMessage( "DirectionalSpringTraversalFinished" );

				this.Reset();
			}
		}

		private void OnDrawGizmos() 
		{
			if( this.m_type != Type.Directional )
			{
				return;
			}

			if( this.m_directionalTarget == null )
			{
				return;
			}

			// In play mode, the line is drawn only after FixUp has pointed the target at the
			// spawned object.
			if( Application.isPlaying && !this.m_trackObject.FixedUp )
				return;

			Gizmos.color = Color.white;
			Gizmos.DrawLine( this.transform.position, this.m_directionalTarget.transform.position );
		}
	}
}
