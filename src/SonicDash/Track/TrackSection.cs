/*
 * Keeps the segments and objects of one pooled track section. OnSpawn creates the segment list on
 * first use. OnDespawn empties both lists: each RingStreak's still-active rings are counted as
 * missed, and each object goes back to the shared pools. AddObject records each object only once
 * and can also parent it to this section.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Objects;
using SonicDash.Constants;

namespace SonicDash.Track {
	public class TrackSection: MonoBehaviour {
		
		private List<TrackSegment> m_segments;
		private List<TrackObject> m_objects;
		
		public List<TrackSegment> Segments {
			get { return m_segments; }
		}
		public List<TrackObject> Objects {
			get { return m_objects; }
		}
		
		public void OnSpawn() {
			
			if (m_segments == null) {
				m_segments = new List<TrackSegment>(20);
			}
		}
		
		public void OnDespawn() {
			
			if (m_segments != null) {
				m_segments.Clear();
			}
			
			if (m_objects != null) {
				for (int i = 0; i < m_objects.Count; ++i) {
					
					RingStreak ringsAheadComponent = m_objects[i].GetComponent<RingStreak>();
					if (ringsAheadComponent) {
						MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsMissedAprox, ringsAheadComponent.GetNumOfActiveRings());
						RingStreak.Despawn(ringsAheadComponent, TrackResourcesManager.ObjectPools);
					}
					
					TrackResourcesManager.ObjectPools.Despawn(m_objects[i].gameObject);
				}
				m_objects.Clear();
			}
		}
		
		public void OnSegmentsMoved() {
			// Relies on OnSpawn having created m_segments. With no segments, for example after
			// OnDespawn, ring positions are not updated.
			if (m_segments.Count == 0) {
				return;
			}
			
			// Update items that are contained in this track section
			RingStreak.UpdateRingPositions(true, this);
		}
		
		public void AddObject(TrackObject trackObject, bool takeOwnership) {
			
			if (m_objects == null) {
				m_objects = new List<TrackObject>(10);
			}

			// protect against multiple objects
			if (!m_objects.Contains(trackObject)) {
				m_objects.Add (trackObject);
			}

			if (takeOwnership) {
				trackObject.transform.parent = this.transform;
			}
		}
		
	}
}
