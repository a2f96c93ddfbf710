/*
 * Keeps an ordered list of knots and treats each adjacent pair as one cubic Bezier segment, built
 * from the two knot positions and the tangents they expose. Awake caches the sum of the knots'
 * Length values, and PointOnSpline uses that total to turn a whole-spline ratio into a segment and
 * a local t. The search methods return TrafficSplinePosition values. Their knot index and t can go
 * back into GetTransform to get a posed position and rotation. Knot lookups throw when a knot
 * belongs to another spline or is missing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using SonicDash.Splines.Type;

namespace SonicDash.Splines
{
	/// <summary>
	/// Awake also runs in the editor, so the cached total length is available outside play mode.
	/// </summary>
	[ExecuteInEditMode]
	public class Spline : MonoBehaviour
	{
		// The amount of units from the road spline to the centre of a lane
		public const float m_laneToPavementDistance = 2.25f;

		// Min and max spline Ids of valid splines
		public const int MinSplineId = 0;
		public const int MaxSplineId = 10;

		//
		// ENUMERATIONS
		//
		public enum LaneSurfaceTag
		{
			Grass,
		}

		// Positional information about where a vehicle currently is
		public struct TrafficSplinePosition
		{
			public bool m_valid;
			public Vector3 m_position;
			/// <summary>
			/// Local-space offset; GetTransform rotates it by the spline's transform rotation
			/// before adding it to the curve point.
			/// </summary>
			public Vector3 m_offset;
			public Spline m_spline;
			public int m_knotIndex;
			/// <summary>
			/// Bezier parameter on the segment from m_knotIndex to m_knotIndex + 1.
			/// </summary>
			public float m_t;
			/// <summary>
			/// Only used by GetTransform to blend the two knots' up vectors.
			/// </summary>
			public float m_segmentRatio;
			public float m_splineDistance;
			public float m_splineRatio;		// this position in 0...1
		}
	
		//
		// MEMBERS
		//
		[SerializeField]
		public bool m_knotLengthDirtyFlag;
#pragma warning disable 0649
		[SerializeField]
		public int m_UID;
#pragma warning restore 0649
		[SerializeField]
		List<Knot> m_knots;	
		/// <summary>
		/// Set only in Awake, so TotalLength and PointOnSpline keep the lengths from that moment
		/// until CalculateTotalLength is stored again.
		/// </summary>
		float m_totalLength;
	
		//
		// PUBLIC METHODS
		//
		public void Awake()
		{
			InitSurfaceListsIfRequired();

			// Cache our length
			m_totalLength = CalculateTotalLength();
		}

		public void InitSurfaceListsIfRequired()
		{
		}	

		public static float LaneToPavementDistance { get { return m_laneToPavementDistance; } }
		public int UID { get { return m_UID; } }
		public int KnotCount { get { return m_knots.Count; } }		
		public List<Knot> Knots { get { return m_knots; } }

		/// <summary>
		/// Binary search over the knot's lookup table for the division whose interval [LUT(i),
		/// LUT(i+1)) holds t, returned as i / numDiv. A null spline or a t in the first interval
		/// gives 0. The index starts at 64 and moves by 32, 16, 8, 4, 2, 1, so seven probes are
		/// made. If none matches, the result is 1.
		/// </summary>
		public static float FindRatio(Spline spline, int knot, float t)
		{
			if (spline == null || (spline.Knots[knot].GetLUTValue(0) <= t && spline.Knots[knot].GetLUTValue(1) > t))
				return 0.0f;

			int searchindex = 64;
			int adjustment = searchindex;

			while(adjustment > 0)
			{
				adjustment /= 2;

				if (spline.Knots[knot].GetLUTValue(searchindex) <= t && spline.Knots[knot].GetLUTValue(searchindex+1) > t)
					return searchindex / (float)Knot.numDiv;

				if (spline.Knots[knot].GetLUTValue(searchindex) < t)
					searchindex += adjustment;
				else
					searchindex -= adjustment;
			}

			return 1.0f;
		}

		/// <summary>
		/// Average of the end knots' positions, not a point on the curve; needs at least one knot.
		/// </summary>
		public Vector3 GetApproximateMidPoint()
		{
			return (Knots[0].transform.position + Knots[KnotCount - 1].transform.position) * 0.5f;
		}

		/// <summary>
		/// Position comes from m_t on the segment m_knotIndex to m_knotIndex + 1, so that next knot
		/// must exist. The up vector is blended by m_segmentRatio. Reverse flips only the facing
		/// direction, not the up vector.
		/// </summary>
		public static void GetTransform(ref Vector3 position, ref Quaternion rotation, TrafficSplinePosition splinePosition, bool reverse)
		{
			Bezier.BezierControls curveControls = splinePosition.m_spline.GetBezierControlsForKnots(splinePosition.m_spline.Knots[splinePosition.m_knotIndex], splinePosition.m_spline.Knots[splinePosition.m_knotIndex + 1]);

			Vector3 tangent = Vector3.zero;
			Bezier.PointAndTangentAlongBezier(ref position, ref tangent, splinePosition.m_t, curveControls);

			Vector3 vec3Normal = Vector3.Lerp(splinePosition.m_spline.Knots[splinePosition.m_knotIndex].UpVector, splinePosition.m_spline.Knots[splinePosition.m_knotIndex + 1].UpVector, splinePosition.m_segmentRatio);
			position = position + (splinePosition.m_spline.transform.rotation * splinePosition.m_offset);

			if (reverse)
			{
				rotation = Quaternion.LookRotation(-tangent, vec3Normal);
			}
			else
			{
				rotation = Quaternion.LookRotation(tangent, vec3Normal);
			}
		}

		/// <summary>
		/// Every lane reports Grass whichever direction is asked for.
		/// </summary>
		public LaneSurfaceTag GetLaneSurfaceTag(bool reverse)
		{
			return LaneSurfaceTag.Grass;
		}

		void Start()
		{
		}

		public Knot GetHeadKnot()
		{
			if (m_knots != null && m_knots.Count > 0)
			{
				return m_knots[0];
			}

			return null;
		}

		public Knot GetTailKnot()
		{
			if (m_knots != null && m_knots.Count > 0)
			{
				return m_knots[m_knots.Count - 1];
			}

			return null;
		}
		// get the knotindex of a knot!
		public int GetKnotIndex(Knot knotToFind)
		{
			if (m_knots == null)
				throw new UnityException("No knots to search in " + gameObject.name);

			if (knotToFind.Spline != this)
				throw new UnityException("knot " + knotToFind + " is part of spline " + knotToFind.Spline + ", not us, " + this);

			int count = 0;
			foreach (Knot knot in m_knots)
			{
				if (m_knots[count] == knotToFind)
					return count;

				count += 1;
			}

			throw new UnityException("Couldn't find position of knot " + knotToFind.gameObject.name);
		}

		/// <summary>
		/// Same checks as GetKnotIndex, but answers false instead of throwing.
		/// </summary>
		public bool ContainsKnot(Knot knotToFind)
		{
			if (m_knots == null)
				return false;

			if (knotToFind.Spline != this)
				return false;

			int count = 0;
			foreach (Knot knot in m_knots)
			{
				if (m_knots[count] == knotToFind)
					return true;
				
				count += 1;
			}

			return false;
		}

		/// <summary>
		/// Null for the head knot; exceptions from GetKnotIndex pass through.
		/// </summary>
		public Knot GetKnotBefore(Knot knot)
		{
			int knotIndex = GetKnotIndex(knot);

			if (knotIndex > 0)
				return m_knots[knotIndex - 1];

			return null;
		}

		public Knot GetKnotAfter(Knot knot)
		{
			int knotIndex = GetKnotIndex(knot);

			if (knotIndex + 1 < m_knots.Count)
				return m_knots[knotIndex + 1];

			return null;
		}

		/* indexer functions */
		public Knot this[int knotIndex]
		{
			get { return m_knots[knotIndex]; }
		}

		/// <summary>
		/// Looks for where the plane through position, with forward as its normal, crosses the
		/// spline. For each segment, the signs of the two knots' offsets along forward show whether
		/// the plane lies between them. Example: forward (0,0,1), position at z 5 and knots at z 0
		/// and 10 give dots 5 and -5, so that segment is searched. Knot hits leave m_t at 0, which
		/// is the start of the returned knot's segment.
		/// </summary>
		public TrafficSplinePosition FindAdjacentPointOnSpline(Vector3 position, Vector3 forward)
		{
			for (int knotIndex = 0; knotIndex < KnotCount - 1; ++knotIndex)
			{
				Vector3 firstPoint = position - m_knots[knotIndex].GetPosition();
				Vector3 lastpoint = position - m_knots[knotIndex + 1].GetPosition();

				float firstPointDotResult = Vector3.Dot(firstPoint, forward);
				if (Mathf.Abs(firstPointDotResult) <= 0.01f)
					return new TrafficSplinePosition { m_valid = true, m_position = m_knots[knotIndex].GetPosition(), m_spline = this, m_knotIndex = knotIndex };

				float lastPointDotResult = Vector3.Dot(lastpoint, forward);
				if (Mathf.Abs(lastPointDotResult) <= 0.01f)
					return new TrafficSplinePosition { m_valid = true, m_position = m_knots[knotIndex + 1].GetPosition(), m_spline = this, m_knotIndex = knotIndex + 1 };

				// Same sign at both ends means the plane does not separate this segment's knots,
				// so the segment is skipped.
				if ((firstPointDotResult >= 0.0f && lastPointDotResult >= 0.0f) || (firstPointDotResult < 0.0f && lastPointDotResult < 0.0f))
					continue;

				Bezier.BezierControls curveControls = GetBezierControlsForKnots(m_knots[knotIndex], m_knots[knotIndex + 1]);
				float foundT = FindAdjacentPointOnSegment(forward, position, m_knots[knotIndex], curveControls);

				Vector3 foundPoint = Bezier.PointAlongBezier(foundT, ref curveControls);
				// m_splineDistance here is the straight-line distance from position to the
				// segment's end knot.
				return new TrafficSplinePosition { m_valid = true, m_position = foundPoint, m_spline = this, m_knotIndex = knotIndex, m_t = foundT, m_splineDistance = (position - m_knots[knotIndex + 1].GetPosition()).magnitude };
			}

			// No segment straddles the plane.
			return new TrafficSplinePosition { m_valid = false };
		}

		/// <summary>
		/// Halving search on t, which assumes the curve moves along forward as t grows. It samples
		/// tGuess and tGuess ± tStep, returning any sample within 0.01 of the plane. Starting at
		/// 0.5 with step 0.5, the samples stay inside 0..1, and the loop stops after about 23
		/// halvings.
		/// </summary>
		float FindAdjacentPointOnSegment(Vector3 forward, Vector3 pointOnPlane, Knot segmentKnot, Bezier.BezierControls curveControls)
		{
			float tGuess = 0.5f;

			for (float tStep = 0.5f; tStep > 0.0000001f; tStep = tStep *= 0.5f)
			{
				// point on curve
				Vector3 dlp0 = Bezier.PointAlongBezier(tGuess, ref curveControls);

				Vector3 CntrlNearPt0 = Bezier.PointAlongBezier(tGuess - tStep, ref curveControls);
				Vector3 CntrlNearPt2 = Bezier.PointAlongBezier(tGuess + tStep, ref curveControls);


				Vector3 planeToPt0 = pointOnPlane - dlp0;
				Vector3 planeToPtNear0 = pointOnPlane - CntrlNearPt0;
				Vector3 planeToPtNear2 = pointOnPlane - CntrlNearPt2;

				float dot = Vector3.Dot(planeToPt0, forward);
				if (Mathf.Abs(dot) <= 0.01f)
					return tGuess;

				float dotnear0 = Vector3.Dot(planeToPtNear0, forward);
				if (Mathf.Abs(dotnear0) <= 0.01f)
					return tGuess - tStep;	

				float dotnear2 = Vector3.Dot(planeToPtNear2, forward);
				if (Mathf.Abs(dotnear2) <= 0.01f)
					return tGuess + tStep;

				// A non-positive dot means the curve point is at or past the plane along forward,
				// so the guess moves back.
				if (dot <= 0.0f)
					tGuess -= tStep * 0.5f;
				else
					tGuess += tStep * 0.5f;
			}

			return tGuess;
		}

		/// <summary>
		/// Keeps the segment whose own nearest point is closest by squared distance; a tie keeps
		/// the earlier segment. With fewer than two knots the loop does not run, and the result has
		/// knot index -1 and the zero point.
		/// </summary>
		public TrafficSplinePosition FindNearestPointOnSpline(Vector3 position)
		{
			float nearest = float.MaxValue;
			Vector3 nearestPoint = Vector3.zero;
			int nearestKnot = -1;
			float nearestT = 0.0f;

			// find nearest point on spline
			for (int knotIndex = 0; knotIndex < KnotCount-1; ++knotIndex)
			{
				Knot from = m_knots[knotIndex];
				Knot to = m_knots[knotIndex + 1];

				Bezier.BezierControls curveControls = GetBezierControlsForKnots(from, to);

				float tApex = Bezier.FindNearestPointOnSpline(position, curveControls);
				Vector3 nearestApex = Bezier.PointAlongBezier(tApex, ref curveControls);

				if ((nearestApex - position).sqrMagnitude < nearest)
				{
					nearestPoint = nearestApex;
					nearest = (nearestApex - position).sqrMagnitude;
					nearestKnot = knotIndex;
					nearestT = tApex;				
				}
			}

			return new TrafficSplinePosition { m_valid = true, m_position = nearestPoint, m_offset = Vector3.zero, m_spline = this, m_knotIndex = nearestKnot, m_t = nearestT };
		}

		/// <summary>
		/// Knot tangents are offsets from the knot, so the inner control points are each knot's
		/// position plus its tangent: the next tangent for the start knot, the previous tangent for
		/// the end knot.
		/// </summary>
		public Bezier.BezierControls GetBezierControlsForKnots(Knot knot0, Knot knot1)
		{
			Bezier.BezierControls curveControls;

			curveControls.controlPt0 = knot0.transform.position;
			curveControls.controlPt1 = knot0.transform.position + knot0.GetTangentNext();
			curveControls.controlPt2 = knot1.transform.position + knot1.GetTangentPrev();
			curveControls.controlPt3 = knot1.transform.position;

			return curveControls;
		}

		public float PointAndTangentAlongSpline(ref Vector3 point, ref Vector3 tangent, int knot, float t)
		{
			Knot fromKnot = m_knots[knot];
			Knot toKnot = m_knots[knot + 1];

			Bezier.BezierControls curveControls = GetBezierControlsForKnots(fromKnot, toKnot);
			return Bezier.PointAndTangentAlongBezier(ref point, ref tangent, t, curveControls);
		}

        /// <summary>
        /// Reverse negates only the tangent; the point and the returned value are unchanged.
        /// </summary>
        public float PointAndTangentAlongSpline(ref Vector3 point, ref Vector3 tangent, int knot, float t, bool reverse)
		{       
			float returnValue = PointAndTangentAlongSpline(ref point, ref tangent, knot, t);            
			
			if(reverse)
			{
				tangent = -tangent;
			}
            return returnValue;
        }

		/// <summary>
		/// Sums the Length of every knot in the list.
		/// </summary>
		public float CalculateTotalLength()
		{
			float total = 0.0f;
			if (Knots == null)
			{
				return 0.0f;
			}

			for (int knotCount = 0; knotCount < Knots.Count; knotCount++)
			{
				total += Knots[knotCount].Length;
			}

			return total;
		}

		public float TotalLength
		{
			get { return m_totalLength; }
		}

		//
		// RATIO
		//
		public Vector3 PointOnSpline(float t)
		{
			if (t <= 0.0f) 
			{
				return m_knots[0].GetPosition();
			}

			if (t >= 1.0f) 
			{
				return m_knots[m_knots.Count - 1].GetPosition();
			}

			float lengthAtTime = m_totalLength * t;
			float lengthSoFar = 0.0f;

			for (int count = 0; count < m_knots.Count; count++)
			{
				lengthSoFar += m_knots[count].Length;

				if (lengthSoFar >= lengthAtTime)
				{
					float lengthAtStart = lengthSoFar - m_knots[count].Length;
					float remainingLength = lengthAtTime - lengthAtStart;

					float splineT = remainingLength / m_knots[count].Length;

					Vector3 point = Vector3.zero;
					Vector3 tangent = Vector3.zero;

                    PointAndTangentAlongSpline(ref point, ref tangent, count, splineT);

					return point;
				}
			}

			// Reached only if the running sum never reaches the target length.
			return m_knots[0].GetPosition();
		}

		/// <summary>
		/// Not read or written by this class.
		/// </summary>
		public int RouteNodeIndex { get; set; }

		/// <summary>
		/// Converts a linear t into a curve parameter through the knot's lookup table. With, for
		/// instance, numDiv 8, t 0.3 gives 2.4: entries 2 and 3 are blended at 0.4.
		/// </summary>
		Vector3 PointOnSegmentUsingLinearTime(Knot segmentStartKnot, Bezier.BezierControls curveControls, float t)
		{
			// convert t to node
			float divisionf = t * Knot.numDiv;
			int division0 = (int)divisionf;
			float stepT0 = 0.0f;
				
			// linearly interpolate for the rest
			float fract = divisionf - division0;

			stepT0 = Mathf.Lerp(segmentStartKnot.GetLUTValue(division0), segmentStartKnot.GetLUTValue(division0 + 1), fract);

			Vector3 point = Bezier.PointAlongBezier(stepT0, ref curveControls);
			return point;
		}
	}
}
