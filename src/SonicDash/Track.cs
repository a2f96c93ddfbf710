/*
 * Keeps an ordered chain of pooled track segments, grouped into sections, and grows it forward one
 * segment at a time. Segments are removed from the front, from the back or all at once.
 * StartSection must run before CreateNextSegmentLike, because each spawned segment joins the last
 * entry of m_sections. Every new piece is placed at a lane end point of the current last segment,
 * with its height held at the track's own y. Proximity queries look only at a given segment and
 * its immediate neighbours in m_segments. A visitor built in Start hides or shows some objects
 * during a dash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Objects;
using SonicDash.Templates;
using SonicDash.Utils;

namespace SonicDash
{
	namespace Track
	{
		public class Track : MonoBehaviour
		{
			/// <summary>
			/// Incremented once per created segment and reset only by Clear or the setter.
			/// Despawning does not lower it, so it acts as a running segment number (SegmentNumber
			/// and the name prefix), not as the size of m_segments.
			/// </summary>
			private int m_trackLength;
			[SerializeField] private Type m_trackType;
			/// <summary>
			/// Starts as a serialized reference, which LoadDecorators swaps for a hidden instance
			/// parented to this track.
			/// </summary>
			[SerializeField] private GameObject m_startDecorator;
			[SerializeField] private GameObject m_endDecorator;
			/// <summary>
			/// Created in Start, so HideObjectsWhenDashing needs Start to have run first.
			/// </summary>
			private HideVisitor m_hideVisitor;

			/// <summary>
			/// Only Main segments receive the lane-transition decorations from AddDecorations.
			/// </summary>
			public enum Type
			{
				Main,
				Rails,
				Enerbeam,
				Invalid = -1,
			}

			/// <summary>
			/// Sections are kept in creation order. The last entry is the one new segments join.
			/// </summary>
			public List<TrackSection> m_sections = new List<TrackSection>();
			/// <summary>
			/// List order is track order from front to back, and the neighbour lookups below rely
			/// on it.
			/// </summary>
			public List<TrackSegment> m_segments = new List<TrackSegment>();

			public Type TrackType { get { return m_trackType; } }
			public int TrackLength { get { return m_trackLength; } set { m_trackLength = value; } }

			/// <summary>
			/// An empty list gives IndexOf -1, which equals Count-1, so the result is null. With a
			/// non-empty list, a segment that is not in it gives index -1, so m_segments[0] is
			/// returned.
			/// </summary>
			public TrackSegment GetNextSegment(TrackSegment currentSegment)
			{
				int index = m_segments.IndexOf(currentSegment);
				TrackSegment nextSegment = (index == m_segments.Count - 1) ? null : m_segments[index+1];

				return nextSegment;
			}

			/// <summary>
			/// index &lt;= 0 covers both the first segment and a segment that is not in the list,
			/// and both return null.
			/// </summary>
			public TrackSegment GetPreviousSegment(TrackSegment currentSegment)
			{
				int index = m_segments.IndexOf(currentSegment);
				TrackSegment nextSegment = (index <= 0) ? null : m_segments[index-1];

				return nextSegment;
			}

			public TrackSegment GetLastSegment()
			{
				return (m_segments.Count == 0) ? null : m_segments[m_segments.Count-1];
			}

			/// <summary>
			/// Compares squared distance to each segment's transform origin. An empty list returns
			/// null, and on a tie the earlier segment wins because the test is a strict &lt;.
			/// </summary>
			public TrackSegment FindNearestSegment(Vector3 position) {
				TrackSegment closest = null;
				float closest_magnitude = float.MaxValue;
				for (int index = 0; index < m_segments.Count; index++) {
					Vector3 segment_pos = m_segments[index].transform.position;
					Vector3 distance = segment_pos - position;
					float magnitude = distance.sqrMagnitude;

					if (closest == null) {
						closest = m_segments[index];
						closest_magnitude = magnitude;
					} else {
						if (magnitude < closest_magnitude) {
							closest = m_segments[index];
							closest_magnitude = magnitude;
						}
					}
				}

				return closest;
			}

			/// <summary>
			/// The section is spawned from the "PooledSection" pool. It is placed at the chosen
			/// lane's end point of the last segment, or at this track's transform when there are no
			/// segments yet.
			/// </summary>
			public void StartSection(string name, TrackPiece.Lane lane)
			{
				TrackSection newSection = TrackResourcesManager.TrackPools.Spawn(TrackResourcesManager.TrackPools.GetPool("PooledSection")).GetComponent<TrackSection>();
				newSection.transform.parent = this.transform;

				if (GetLastSegment() != null)
				{
					PlaceSectionAfterSegment(newSection, GetLastSegment(), lane);
				}
				else
				{
					PlaceSection(newSection, new LightweightTransform(transform));
				}

				newSection.name = string.Format("Section: {0}", name);

				newSection.OnSpawn();

				// Becomes the last section, so segments spawned after this call are added to it.
				m_sections.Add(newSection);
			}

			/// <summary>
			/// Coroutine that needs at least one section, because SpawnSegment indexes
			/// m_sections[Count-1]. The new segment is placed before its content is filled, and the
			/// end decorator is moved only after the fill, since it reads the segment's EndPoints.
			/// </summary>
			public IEnumerator CreateNextSegmentLike(TemplateSection section, TemplateSegment template, TrackPiece.Lane lane, bool restrictGaps)
			{
				TrackSegment newSegment = SpawnSegment(section, template);

				if (m_segments.Count == 0)
				{
					PlaceSegment(newSegment, new LightweightTransform(transform));
					if (m_startDecorator != null)
					{
						m_startDecorator.transform.position = newSegment.transform.position;
						m_startDecorator.SetActive(true);
					}
				}else
				{
					PlaceSegmentAfter(newSegment, GetLastSegment(), lane);
				}

				// Waits for the segment's own content setup to finish before the track goes on.
				yield return StartCoroutine(newSegment.SetSegmentLike(template, restrictGaps));

				if (m_endDecorator != null)
				{
					// The end decorator follows the newest segment's middle-lane end point, so it
					// always sits at the far end of the track.
					m_endDecorator.transform.position = newSegment.EndPoints[(int)TrackPiece.Lane.Middle].Location;
					m_endDecorator.SetActive(true);
				}

				// This must come before AddDecorations, whose GetPreviousSegment finds the new
				// segment through IndexOf on this list.
				m_segments.Add(newSegment);

				m_trackLength++;

				if (m_trackType == Type.Main)
					yield return StartCoroutine(AddDecorations(newSegment));

				Spring.FixUp(newSegment.TrackObjects);
				// Runs after any decorations have been added, using the section the segment was
				// just registered in.
				RingStreak.FixUp(newSegment.TrackObjects, m_sections[m_sections.Count-1]);

				m_sections[m_sections.Count-1].OnSegmentsMoved();
			}

			/// <summary>
			/// Position and rotation are reset before parenting, and the real placement follows in
			/// PlaceSegment or PlaceSegmentAfter. For example, m_trackLength 7, template "Jump-02"
			/// and section "Easy" give the name "7 - Jump - Easy", because Split('-')[0] keeps only
			/// the text before the first '-'.
			/// </summary>
			private TrackSegment SpawnSegment(TemplateSection section, TemplateSegment template)
			{
				TrackSegment newSegment = TrackResourcesManager.TrackPools.Spawn(TrackResourcesManager.TrackPools.GetPool("PooledSegment")).GetComponent<TrackSegment>();
				newSegment.transform.position = Vector3.zero;
				newSegment.transform.localPosition = Vector3.zero;
				newSegment.transform.localRotation = Quaternion.identity;
				newSegment.transform.parent = transform;
				newSegment.name = m_trackLength.ToString()+" - "+template.name.Split("-"[0])[0]+" - "+section.name;
				newSegment.SegmentNumber = m_trackLength;

				// The link goes both ways: the section lists the segment, and the segment points
				// back to its section.
				m_sections[m_sections.Count-1].Segments.Add(newSegment);
				newSegment.Section = m_sections[m_sections.Count-1];

				return newSegment;
			}

			/// <summary>
			/// When the removed segment was the last one in its section, the section is also
			/// returned to its pool and dropped from m_sections. The start decorator is hidden when
			/// index 0 goes. The end decorator is hidden only once the track is empty.
			/// m_trackLength is left unchanged.
			/// </summary>
			public void DespawnSegmentAtIndex(int index)
			{
				TrackSection section = m_segments[index].Section;

				section.Segments.Remove(m_segments[index]);
				if (section.Segments.Count == 0)
				{
					TrackResourcesManager.TrackPools.Despawn(section.gameObject);
					section.OnDespawn();
					m_sections.Remove(section);
				}

				m_segments[index].Despawn();
				m_segments.RemoveAt(index);

				if (index == 0 &&  m_startDecorator != null)
				{
					m_startDecorator.SetActive(false);
				}

				if (m_segments.Count == 0 &&  m_endDecorator != null)
				{
					m_endDecorator.SetActive(false);
				}
			}

			/// <summary>
			/// remaining is counted from startSegment's index. For example, with startSegment at
			/// index 3, remaining 2 and 10 segments, indices 0 to 4 are kept, and segments are
			/// removed from index 9 downward while they are Tunnel segments. If startSegment is not
			/// found, remaining becomes an absolute count from the front.
			/// </summary>
			public void RemoveTunnelSegmentsUntil(int remaining, TrackSegment startSegment)
			{
				for (int i = 0; i < m_segments.Count; i++)
				{
					if (m_segments[i] == startSegment)
					{
						remaining += i;
						break;
					}
				}

				// Each pass removes the current last element, so i-1 always stays in step with the
				// shrinking list.
				for(int i = m_segments.Count; i > remaining; i--)
				{
					if (m_segments[i-1].SegmentType != TrackSegment.Type.Tunnel)
					{
						break;
					}

					DespawnSegmentAtIndex(i-1);
				}
			}

			/// <summary>
			/// y is forced to the track's height, so only the end point's horizontal position and
			/// its orientation are used.
			/// </summary>
			private void PlaceSection(TrackSection section, LightweightTransform endPoint)
			{
				Vector3 location = endPoint.Location;
				location.y = this.transform.position.y;
				section.transform.position = location;
				section.transform.rotation = endPoint.Orientation;
			}

			private void PlaceSegment(TrackSegment segment, LightweightTransform endPoint)
			{
				Vector3 location = endPoint.Location;
				location.y = this.transform.position.y;
				segment.transform.position = location;
				segment.transform.rotation = endPoint.Orientation;
			}

			/// <summary>
			/// The lane is cast to an index into the reference segment's EndPoints.
			/// </summary>
			public void PlaceSegmentAfter(TrackSegment segmentToPlace, TrackSegment reference, TrackPiece.Lane lane)
			{
				PlaceSegment(segmentToPlace, reference.EndPoints[(int)lane]);
			}

			public void PlaceSectionAfterSegment(TrackSection sectionToPlace, TrackSegment reference, TrackPiece.Lane lane)
			{
				PlaceSection(sectionToPlace, reference.EndPoints[(int)lane]);
			}

			/// <summary>
			/// Always removing index 0 hides the start decorator on the first pass and the end
			/// decorator on the last. The counter is then reset, so the next segment is numbered 0.
			/// </summary>
			public void Clear()
			{
				while(m_segments.Count > 0)
				{
					DespawnSegmentAtIndex(0);
				}

				m_trackLength = 0;
			}

			/// <summary>
			/// Stops once a Tunnel segment is at the front. If no segment is a tunnel, every
			/// segment is removed, but m_trackLength is not reset.
			/// </summary>
			public void DespawnEverythingBeforeTunnel()
			{
				while(m_segments.Count > 0 && m_segments[0].SegmentType != TrackSegment.Type.Tunnel)
				{
					DespawnSegmentAtIndex(0);
				}
			}

			/// <summary>
			/// Searches every lane within the given distance of position, in the segment and its
			/// two neighbours. An object that has both an Enemy and an EnemyAttack component gets
			/// Banish called twice.
			/// </summary>
			public void BanishPlaceablesAround(TrackSegment segment, Vector3 position, float distance, bool inFront, bool inBack)
			{
				List<TrackObject> objects = new List<TrackObject>();
				List<TrackObstacle> obstacles = new List<TrackObstacle>();

				GetObjectsNear(segment, position, distance, TrackPiece.Lane.Any, inFront, inBack, ref objects);
				GetObstaclesNear(segment, position, distance, TrackPiece.Lane.Any, inFront, inBack, ref obstacles);

				for (int i = 0; i < objects.Count; i++)
				{
					Enemy enemy = objects[i].GetComponent<Enemy>();
					if (enemy)
					{
						objects[i].Banish();
					}
					EnemyAttack attack = objects[i].GetComponent<EnemyAttack>();
					if (attack)
					{
						objects[i].Banish();
					}
				}

				// Gap blockers and the three decoration types that AddDecorations places are left
				// in place. Every other obstacle in range is banished.
				for (int i = 0; i < obstacles.Count; i++)
				{
					if (obstacles[i].m_type != TrackObstacle.Type.HalfHeightGapBlocker &&
					    obstacles[i].m_type != TrackObstacle.Type.HeightGapBlocker &&
					    obstacles[i].m_type != TrackObstacle.Type.DecorationNormalEndFall &&
					    obstacles[i].m_type != TrackObstacle.Type.DecorationNormalToRail &&
					    obstacles[i].m_type != TrackObstacle.Type.DecorationRailToNormal)
					{
						obstacles[i].Banish();
					}
				}
			}

			/// <summary>
			/// The caller's list is cleared first, so it can be reused between calls. Results come
			/// in the order previous, current, next segment.
			/// </summary>
			public void GetObjectsNear(TrackSegment currentSegment, Vector3 charPosition, float distance, TrackPiece.Lane lane, bool inFront, bool inBack, ref List<TrackObject> objects)
			{
				objects.Clear();

				float sqrDistance = distance*distance;
				TrackSegment prevSegment = GetPreviousSegment(currentSegment);
				TrackSegment nextSegment = GetNextSegment(currentSegment);

				Vector3 vecToChar;

				if (prevSegment)
				{
					for (int i = 0; i < prevSegment.TrackObjects.Count; i++)
					{
						vecToChar = prevSegment.TrackObjects[i].transform.position - charPosition;

						if (vecToChar.sqrMagnitude <= sqrDistance)
						{
							// Despite the variable name, this is the world z component of the
							// offset, not an angle and not the character's facing. A z of 0 or
							// more counts as in front.
							float angleWithCharForward = Vector3.Dot(Vector3.forward, vecToChar);

							if ((angleWithCharForward < 0 && inBack) ||
								(angleWithCharForward >= 0 && inFront))
							{
								if (prevSegment.TrackObjects[i].m_lane == lane || lane == TrackPiece.Lane.Any)
								{
									objects.Add(prevSegment.TrackObjects[i]);
								}
							}
						}
					}
				}

				for (int i = 0; i < currentSegment.TrackObjects.Count; i++)
				{
					vecToChar = currentSegment.TrackObjects[i].transform.position - charPosition;

					if (vecToChar.sqrMagnitude <= sqrDistance)
					{
						float angleWithCharForward = Vector3.Dot(Vector3.forward, vecToChar);

						if ((angleWithCharForward < 0 && inBack) ||
						    (angleWithCharForward >= 0 && inFront))
						{
							if (currentSegment.TrackObjects[i].m_lane == lane || lane == TrackPiece.Lane.Any)
							{
								objects.Add(currentSegment.TrackObjects[i]);
							}
						}
					}
				}

				if (nextSegment)
				{
					for(int i = 0; i < nextSegment.TrackObjects.Count; i++)
					{
						vecToChar = nextSegment.TrackObjects[i].transform.position - charPosition;

						if (vecToChar.sqrMagnitude <= sqrDistance)
						{
							float angleWithCharForward = Vector3.Dot(Vector3.forward, vecToChar);

							if ((angleWithCharForward < 0 && inBack) ||
								(angleWithCharForward >= 0 && inFront))
							{
								if (nextSegment.TrackObjects[i].m_lane == lane || lane == TrackPiece.Lane.Any)
								{
									objects.Add(nextSegment.TrackObjects[i]);
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Returns null when nothing passes the filters. The smallest squared distance is
			/// carried across all three segments through the ref parameters, and earlier segments
			/// win ties.
			/// </summary>
			public TrackObject GetNearestObject(TrackSegment currentSegment, Vector3 charPosition, float distance, TrackPiece.Lane lane, bool inFront, bool inBack)
			{
				float sqrDistance = distance*distance;
				float closestDist = float.MaxValue;
				TrackObject closestObject = null;
				TrackSegment prevSegment = GetPreviousSegment(currentSegment);
				TrackSegment nextSegment = GetNextSegment(currentSegment);

				if (prevSegment)
				{
					GetNearestObjectSegmentHelper(prevSegment, charPosition, sqrDistance, lane, inFront, inBack, ref closestDist, ref closestObject);
				}

				GetNearestObjectSegmentHelper(currentSegment, charPosition, sqrDistance, lane, inFront, inBack, ref closestDist, ref closestObject);

				if (nextSegment)
				{
					GetNearestObjectSegmentHelper(nextSegment, charPosition, sqrDistance, lane, inFront, inBack, ref closestDist, ref closestObject);
				}

				return closestObject;
			}

			private void GetNearestObjectSegmentHelper(TrackSegment segment, Vector3 charPosition, float sqrDistance, TrackPiece.Lane lane, bool inFront, bool inBack, ref float closestDist, ref TrackObject closestObject)
			{
				for (int i = 0; i < segment.TrackObjects.Count; i++)
				{
					Vector3 vecToChar = segment.TrackObjects[i].transform.position - charPosition;

					// Also requiring strict < closestDist means later objects replace the current
					// best only when they are strictly nearer.
					if (vecToChar.sqrMagnitude <= sqrDistance && vecToChar.sqrMagnitude < closestDist)
					{
						float angleWithCharForward = Vector3.Dot(Vector3.forward, vecToChar);

						if ((angleWithCharForward < 0 && inBack) ||
							(angleWithCharForward >= 0 && inFront))
						{
							if (segment.TrackObjects[i].m_lane == lane || lane == TrackPiece.Lane.Any)
							{
								closestDist = vecToChar.sqrMagnitude;
								closestObject = segment.TrackObjects[i];
							}
						}
					}
				}
			}

			/// <summary>
			/// Same filtering as GetObjectsNear, applied to TrackObstacles. Here the lane is
			/// matched by plain equality and placement is ignored.
			/// </summary>
			public void GetObstaclesNear(TrackSegment currentSegment, Vector3 charPosition, float distance, TrackPiece.Lane lane, bool inFront, bool inBack, ref List<TrackObstacle> obstacles)
			{
				obstacles.Clear();

				float sqrDistance = distance*distance;
				TrackSegment prevSegment = GetPreviousSegment(currentSegment);
				TrackSegment nextSegment = GetNextSegment(currentSegment);

				Vector3 vecToChar;

				if (prevSegment)
				{
					for (int i = 0; i < prevSegment.TrackObstacles.Count; i++)
					{
						vecToChar = prevSegment.TrackObstacles[i].transform.position - charPosition;

						if (vecToChar.sqrMagnitude <= sqrDistance)
						{
							float angleWithCharForward = Vector3.Dot(Vector3.forward, vecToChar);

							if ((angleWithCharForward < 0 && inBack) ||
								(angleWithCharForward >= 0 && inFront))
							{
								if (prevSegment.TrackObstacles[i].m_lane == lane || lane == TrackPiece.Lane.Any)
								{
									obstacles.Add(prevSegment.TrackObstacles[i]);
								}
							}
						}
					}
				}

				for (int i = 0; i < currentSegment.TrackObstacles.Count; i++)
				{
					vecToChar = currentSegment.TrackObstacles[i].transform.position - charPosition;

					if (vecToChar.sqrMagnitude <= sqrDistance)
					{
						float angleWithCharForward = Vector3.Dot(Vector3.forward, vecToChar);

						if ((angleWithCharForward < 0 && inBack) ||
							(angleWithCharForward >= 0 && inFront))
						{
							if (currentSegment.TrackObstacles[i].m_lane == lane || lane == TrackPiece.Lane.Any)
							{
								obstacles.Add(currentSegment.TrackObstacles[i]);
							}
						}
					}
				}

				if (nextSegment)
				{
					for(int i = 0; i < nextSegment.TrackObstacles.Count; i++)
					{
						vecToChar = nextSegment.TrackObstacles[i].transform.position - charPosition;

						if (vecToChar.sqrMagnitude <= sqrDistance)
						{
							float angleWithCharForward = Vector3.Dot(Vector3.forward, vecToChar);

							if ((angleWithCharForward < 0 && inBack) ||
								(angleWithCharForward >= 0 && inFront))
							{
								if (nextSegment.TrackObstacles[i].m_lane == lane || lane == TrackPiece.Lane.Any)
								{
									obstacles.Add(nextSegment.TrackObstacles[i]);
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Passing Vector3.zero as arcDir turns off the arc test in the helper. When nothing is
			/// found, closestDistance comes out as Sqrt(float.MaxValue), about 1.84e19.
			/// </summary>
			public TrackObstacle GetNearestObstacle(TrackSegment currentSegment, Vector3 charPosition, float distance, TrackPiece.Lane lane, BitFlags32 typeFlags, out float closestDistance)
			{
				float sqrDistance = distance*distance;
				float closestDist = float.MaxValue;
				TrackObstacle closestObstacle = null;
				TrackSegment prevSegment = GetPreviousSegment(currentSegment);
				TrackSegment nextSegment = GetNextSegment(currentSegment);

				if (prevSegment)
				{
					GetNearestObstacleSegmentHelper(prevSegment, charPosition, Vector3.zero, 0f, sqrDistance, lane, typeFlags, ref closestDist, ref closestObstacle);
				}

				GetNearestObstacleSegmentHelper(currentSegment, charPosition, Vector3.zero, 0f, sqrDistance, lane, typeFlags, ref closestDist, ref closestObstacle);

				if (nextSegment)
				{
					GetNearestObstacleSegmentHelper(nextSegment, charPosition, Vector3.zero, 0f, sqrDistance, lane, typeFlags, ref closestDist, ref closestObstacle);
				}

				closestDistance = Mathf.Sqrt(closestDist);
				return closestObstacle;
			}

			/// <summary>
			/// arcAngle is in degrees, measured on either side of arcDir. For example, 30 admits
			/// obstacles within a 60-degree cone.
			/// </summary>
			public TrackObstacle GetNearestObstacleInArc(TrackSegment currentSegment, Vector3 charPosition, Vector3 arcDir, float arcAngle, float distance, TrackPiece.Lane lane, BitFlags32 typeFlags, out float closestDistance)
			{
				float sqrDistance = distance*distance;
				float closestDist = float.MaxValue;
				TrackObstacle closestObstacle = null;
				TrackSegment prevSegment = GetPreviousSegment(currentSegment);
				TrackSegment nextSegment = GetNextSegment(currentSegment);

				if (prevSegment)
				{
					GetNearestObstacleSegmentHelper(prevSegment, charPosition, arcDir, arcAngle, sqrDistance, lane, typeFlags, ref closestDist, ref closestObstacle);
				}

				GetNearestObstacleSegmentHelper(currentSegment, charPosition, arcDir, arcAngle, sqrDistance, lane, typeFlags, ref closestDist, ref closestObstacle);

				if (nextSegment)
				{
					GetNearestObstacleSegmentHelper(nextSegment, charPosition, arcDir, arcAngle, sqrDistance, lane, typeFlags, ref closestDist, ref closestObstacle);
				}

				closestDistance = Mathf.Sqrt(closestDist);
				return closestObstacle;
			}

			private void GetNearestObstacleSegmentHelper(TrackSegment segment, Vector3 charPosition, Vector3 arcDir, float arcAngle, float sqrDistance, TrackPiece.Lane lane, BitFlags32 typeFlags, ref float closestDist, ref TrackObstacle closestObstacle)
			{
				if (arcDir != Vector3.zero)
				{
					arcDir.Normalize();
				}

				for (int i = 0; i < segment.TrackObstacles.Count; i++)
				{
					// Each obstacle type's integer value is used as a bit index in typeFlags.
					if (!typeFlags.isIndexSet((int)segment.TrackObstacles[i].m_type))
					{
						continue;
					}

					if (lane != TrackPiece.Lane.Any)
					{
						// For the double placements, only the obstacle's own lane is checked and
						// the requested lane is not compared. Single placement needs an exact lane
						// match. Placements not listed here pass through.
						switch(segment.TrackObstacles[i].m_placement)
						{
						case TrackObstacle.Placement.DoubleLeft:
							if (segment.TrackObstacles[i].m_lane == TrackPiece.Lane.Right)
							{
								continue;
							}
							break;
						case TrackObstacle.Placement.DoubleRight:
							if (segment.TrackObstacles[i].m_lane == TrackPiece.Lane.Left)
							{
								continue;
							}
							break;
						case TrackObstacle.Placement.DoubleSides:
							if (segment.TrackObstacles[i].m_lane == TrackPiece.Lane.Middle)
							{
								continue;
							}
							break;
						case TrackObstacle.Placement.Single:
							if (segment.TrackObstacles[i].m_lane != lane)
							{
								continue;
							}
							break;
						}
					}

					Vector3 vecToChar = segment.TrackObstacles[i].transform.position - charPosition;
					// The distance test ignores height, but the arc test below uses the full 3D
					// direction.
					vecToChar.y = 0f;
					float sqrMagnitude = vecToChar.sqrMagnitude;

					if (sqrMagnitude <= sqrDistance && sqrMagnitude < closestDist)
					{
						if (arcDir != Vector3.zero)
						{
							Vector3 direction = segment.TrackObstacles[i].transform.position - charPosition;
							float arcCentralAngle = Vector3.Angle(direction, arcDir);

							if (arcCentralAngle > arcAngle)
							{
								continue;
							}
						}

						closestObstacle = segment.TrackObstacles[i];
						closestDist = sqrMagnitude;
					}
				}
			}

			/// <summary>
			/// Visits every object on every segment that has a Visitable component. Accept
			/// dispatches to the handler registered in Start for its type. true shows these
			/// objects, false hides them.
			/// </summary>
			public void HideObjectsWhenDashing(bool revealing)
			{
				for (int h = 0; h < m_segments.Count; h++)
				{
					for (int i = 0; i < m_segments[h].TrackObjects.Count; i++)
					{
						GameObject obstacleObject = m_segments[h].TrackObjects[i].gameObject;
						Visitable obstacleElement = obstacleObject.GetComponent(typeof(Visitable)) as Visitable;

						if (obstacleElement != null)
						{
							m_hideVisitor.Revealing = revealing;
							obstacleElement.Accept(m_hideVisitor);
						}
					}
				}
			}

			/// <summary>
			/// Registers one handler each for Spring, Dashpad and PowerUp.
			/// </summary>
			void Start()
			{
				LoadDecorators();

				m_hideVisitor = new HideVisitor();

				m_hideVisitor.AddVisitor(typeof(Spring), HideSpring);
				m_hideVisitor.AddVisitor(typeof(Dashpad), HideDashpad);
				m_hideVisitor.AddVisitor(typeof(PowerUp), HidePowerup);
			}

			/// <summary>
			/// The reference is replaced by an instance, so later SetActive and position changes
			/// affect the copy placed in this track's hierarchy.
			/// </summary>
			private void LoadDecorators()
			{
				if (m_startDecorator != null)
				{
					m_startDecorator = Instantiate(m_startDecorator.gameObject) as GameObject;
					m_startDecorator.transform.parent = transform;
					m_startDecorator.SetActive(false);
				}
				if (m_endDecorator != null)
				{
					m_endDecorator = Instantiate(m_endDecorator.gameObject) as GameObject;
					m_endDecorator.transform.parent = transform;
					m_endDecorator.SetActive(false);
				}
			}

			private void HideSpring(Visitable element, Visitor visitor)
			{
				(element as Spring).gameObject.SetActive((visitor as HideVisitor).Revealing);
			}

			private void HideDashpad(Visitable element, Visitor visitor)
			{
				(element as Dashpad).gameObject.SetActive((visitor as HideVisitor).Revealing);
			}

			/// <summary>
			/// Only Bumper power-ups are hidden or shown.
			/// </summary>
			private void HidePowerup(Visitable element, Visitor visitor)
			{
				if ((element as PowerUp).PowerUpType == PowerUp.PowerUpNames.Bumper)
				{
					(element as PowerUp).gameObject.SetActive((visitor as HideVisitor).Revealing);
				}
			}

			/// <summary>
			/// Walks the lane indices below Lane.Any. Without a previous segment it stops on the
			/// first pass. For each lane, at most one decoration is added, and a positive level
			/// difference takes priority over the rail checks. The coroutine yields a frame after
			/// each addition.
			/// </summary>
			private System.Collections.IEnumerator AddDecorations(TrackSegment segment)
			{
				TrackSegment previous = GetPreviousSegment(segment);

				for (int i = 0; i < (int)TrackPiece.Lane.Any; i++)
				{
					int diff = 0;

					if (previous != null)
					{
						diff = segment.DiffLevelWithPrevious(previous, i);
					}
					else
					{
						yield break;
					}

					if (diff > 0 && !previous.Pieces[i].IsRail)
					{
						// The position is the previous segment's lane end point expressed relative
						// to that segment's position.
						previous.AddObstacleByParametersOnRuntime(TrackObstacle.Type.DecorationNormalEndFall, TrackObstacle.Placement.Single,
							(TrackPiece.Lane)i, previous.EndPoints[i].Location - previous.transform.position, previous.Pieces[i]);
						yield return null;
					}
					else if (previous.Pieces[i].IsRail && !segment.Pieces[i].IsRail)
					{
						segment.AddObstacleByParametersOnRuntime(TrackObstacle.Type.DecorationRailToNormal, TrackObstacle.Placement.Single,
							(TrackPiece.Lane)i, segment.Pieces[i].transform.localPosition, segment.Pieces[i]);
						yield return null;
					}
					else if (!previous.Pieces[i].IsRail && segment.Pieces[i].IsRail)
					{
						segment.AddObstacleByParametersOnRuntime(TrackObstacle.Type.DecorationNormalToRail, TrackObstacle.Placement.Single,
							(TrackPiece.Lane)i, segment.Pieces[i].transform.localPosition, segment.Pieces[i]);
						yield return null;
					}
				}
			}

			/// <summary>
			/// Carries the Revealing flag to the handlers, which receive only the element and the
			/// visitor.
			/// </summary>
			private class HideVisitor : Visitor
			{
				public HideVisitor() : base() { }

				public bool Revealing { get; set; }
			}
		}
	}
}
