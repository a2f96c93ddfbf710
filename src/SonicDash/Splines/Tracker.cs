/*
 * Moves a position along a Spline made of Bezier segments, one per pair of adjacent knots, and can
 * hand over to a next spline at either end. Reset seeds the position and derives the distance into
 * the current segment; AdvanceAlongSpline adds speed times frame time, lets
 * HandleEndOfSplineSegment step knots or switch splines, and turns the distance fraction into t
 * through the knot's lookup table. The cached controls in m_curveControls must be rebuilt whenever
 * the knot index or spline changes, since GetTransform evaluates them at t.
 */
using UnityEngine;
using SonicDash.Splines;

namespace SonicDash.Splines
{
	public class Tracker
	{
        private const float MaxLookAheadDistance = 90.0f;
        
        private const int c_invalidConectionIndex = -1;
        private const int c_invalidLaneIndex  = -100;
        
	    /// <summary>
	    /// Holds the spline, knot index, t, distance and ratio along the whole spline, and ratio
	    /// within the current segment; each move updates these together.
	    /// </summary>
	    private Spline.TrafficSplinePosition m_position;
		/// <summary>
		/// Distance into the segment that starts at the current knot, in Knot.Length units; it can
		/// briefly fall below 0 or exceed the segment length before HandleEndOfSplineSegment folds
		/// it back.
		/// </summary>
		private float m_segmentDistance = 0.0f;
		/// <summary>
		/// When true, movement subtracts from the segment distance, so the tracker runs toward
		/// lower knot indices.
		/// </summary>
		private bool m_reverse          = false;
        private bool m_isPlayer;
        /// <summary>
        /// Bezier controls for the current segment, reused by GetTransform; they must be refreshed
        /// after any change of knot index or spline.
        /// </summary>
        private SonicDash.Splines.Type.Bezier.BezierControls m_curveControls;
		
		///Make a new tracker for an existing traffic spline system
        public Tracker(Vector3 point, bool sendMessages, bool isPlayer)
		{
		    m_isPlayer = isPlayer;
        }
        
        public Tracker()
		{
		}
				
		public Tracker(Spline.TrafficSplinePosition position)
		{
			Reset(position);
		}

        public Spline PreviousSpline { get; private set;}

        public int KnotIndex
		{
			get { return m_position.m_knotIndex; }
		}

		public float T
		{
			get { return m_position.m_t; }
		}

		public float SegmentDistance
		{
			get { return m_segmentDistance; }
		}

        public float SplineDistance
        {
            get { return m_position.m_splineDistance; }
        }

        public float SplineRatio
        {
            get { return m_position.m_splineRatio; }
        }

        public Spline.TrafficSplinePosition GetSplinePosition()
        {
            return m_position;
        }
		
		//Move the tracker
		public void Reset(Spline.TrafficSplinePosition position)
	    {
	        m_position = position;
	        // The segment ratio must be derived before ResetParameters multiplies it by the
	        // segment length: ratio 0.25 on an 8-unit segment gives a segment distance of 2.
	        m_position.m_segmentRatio = Spline.FindRatio(m_position.m_spline, m_position.m_knotIndex, m_position.m_t);
	        UpdateCurveControls();

	        ResetParameters();
	    }

		//Reset tracker variables so it is ready to start along a new spline
		void ResetParameters()
		{
	        m_reverse = false;

	        float l = GetCurrentSplineSegmentLength();
	        m_segmentDistance = m_position.m_segmentRatio * l;
		}

        /// <summary>
        /// Builds the controls from the current knot and the next one; on the last knot or past the
        /// end it returns early and the previous controls stay in use.
        /// </summary>
        void UpdateCurveControls()
        {
            // Check we have a valid index
            if(m_position.m_knotIndex >= m_position.m_spline.Knots.Count)
            {
                return;
            }
            
            // Near the end of the spline?
            if(m_position.m_knotIndex + 1 >= m_position.m_spline.Knots.Count)
            {
                // Our track position is already within the last segment, so carry on using it as we are
                return;
            }

            // Use the knot positions to control the same bezier curve we will be using for the beizer curve.
            m_curveControls = m_position.m_spline.GetBezierControlsForKnots(m_position.m_spline.Knots[m_position.m_knotIndex], m_position.m_spline.Knots[m_position.m_knotIndex + 1]);
        }

        /// <summary>
        /// Builds a segment joining the end of the cached curve to the current spline, which
        /// m_position must already point at with a valid next knot. The join point is pt0 when
        /// leaving off the old curve's beginning, else pt3, and its handle points straight out of
        /// the old curve so the direction carries over without a kink.
        /// </summary>
        void UpdateCurveControlsBlend(bool previousSplineOffBeginning, bool newSplineReverse)
        {
            // Calulate points for blending position between spline position and one of new spline knot points
            Vector3 blendOriginPoint = previousSplineOffBeginning ? m_curveControls.controlPt0 : m_curveControls.controlPt3;
            Vector3 blendOriginControlPoint = previousSplineOffBeginning ? m_curveControls.controlPt1 : m_curveControls.controlPt2;
            
            Vector3 dir = (blendOriginPoint - blendOriginControlPoint).normalized;

            var knot0 = m_position.m_spline.Knots[m_position.m_knotIndex];
            var knot1 = m_position.m_spline.Knots[m_position.m_knotIndex + 1];
            
            // Reverse: the curve runs from knot0 and ends at the join point, with a handle as long
            // as knot1's previous tangent; forward: it starts at the join point and ends at knot1,
            // with a handle as long as knot0's previous tangent.
            if (newSplineReverse)
            {
                float length = knot1.GetTangentPrev().magnitude;

                m_curveControls.controlPt0 = knot0.transform.position;
                m_curveControls.controlPt1 = knot0.ControlPointNextWorld;
                m_curveControls.controlPt2 = blendOriginPoint + dir *length;
                m_curveControls.controlPt3 = blendOriginPoint;
            }
            else
            {
                float length = knot0.GetTangentPrev().magnitude;

                m_curveControls.controlPt0 = blendOriginPoint;
                m_curveControls.controlPt1 = blendOriginPoint + dir * length;
                m_curveControls.controlPt2 = knot1.ControlPointPrevWorld;
                m_curveControls.controlPt3 = knot1.transform.position;
            }
        }

        /// <summary>
        /// Same construction as UpdateCurveControlsBlend, but the join point is the given position
        /// and the handle direction comes from currentOrientation.
        /// </summary>
        void UpdateCurveControlsBlendFromCurrentPosition(Vector3 currentPosition, Vector3 currentOrientation, bool newSplineReverse)
        {
            const float previousPositionWorldDistance = 0.01f; // 0.01Unity = 1cm, arbitary choice 
            
            Vector3 blendOriginPoint = currentPosition;

            // The 0.01 offset cancels when dir is normalized, so dir equals the normalized
            // orientation; a zero orientation gives a zero dir and a handle collapsed onto the
            // join point.
            Vector3 blendOriginControlPoint = currentPosition - (currentOrientation.normalized * previousPositionWorldDistance);
            
            Vector3 dir = (blendOriginPoint - blendOriginControlPoint).normalized;

            var knot0 = m_position.m_spline.Knots[m_position.m_knotIndex];
            var knot1 = m_position.m_spline.Knots[m_position.m_knotIndex + 1];
            
            if (newSplineReverse)
            {
                float length = knot1.GetTangentPrev().magnitude;

                m_curveControls.controlPt0 = knot0.transform.position;
                m_curveControls.controlPt1 = knot0.ControlPointNextWorld;
                m_curveControls.controlPt2 = blendOriginPoint + dir *length;
                m_curveControls.controlPt3 = blendOriginPoint;
            }
            else
            {
                float length = knot0.GetTangentPrev().magnitude;

                m_curveControls.controlPt0 = blendOriginPoint;
                m_curveControls.controlPt1 = blendOriginPoint + dir * length;
                m_curveControls.controlPt2 = knot1.ControlPointPrevWorld;
                m_curveControls.controlPt3 = knot1.transform.position;
            }
            
        }
        
                /// <summary>
                /// Builds the join like UpdateCurveControlsBlendFromCurrentPosition, then resets
                /// both inner handles to 40% of the straight distance between the curve's ends,
                /// keeping their directions.
                /// </summary>
                void UpdateCurveControlsBlendFromCurrentPositionToDestinationLanePosition(Vector3 currentPosition, Vector3 currentOrientation, bool newSplineReverse)
        {
            const float previousPositionWorldDistance = 0.01f; // 0.01Unity = 1cm, arbitary choice 
            
            Vector3 startPoint = currentPosition;
            Vector3 startControlPoint = currentPosition - (currentOrientation.normalized * previousPositionWorldDistance);
            Vector3 startDir = (startPoint - startControlPoint).normalized;

            var knot0 = m_position.m_spline.Knots[m_position.m_knotIndex];
            var knot1 = m_position.m_spline.Knots[m_position.m_knotIndex + 1];
            
            if (newSplineReverse)
            {
                float length = knot1.GetTangentPrev().magnitude;

                m_curveControls.controlPt0 = knot0.transform.position;
                m_curveControls.controlPt1 = knot0.ControlPointNextWorld;
                m_curveControls.controlPt2 = startPoint + startDir *length;
                m_curveControls.controlPt3 = startPoint;
            }
            else
            {
                float length = knot0.GetTangentPrev().magnitude;

                m_curveControls.controlPt0 = startPoint;
                m_curveControls.controlPt1 = startPoint + startDir * length;
                m_curveControls.controlPt2 = knot1.ControlPointPrevWorld;
                m_curveControls.controlPt3 = knot1.transform.position;
            }
            
            // Example: ends 10 units apart give handles 4 units long; a handle of zero length
            // normalizes to zero and stays on its end point.
            var startToEndDist = (m_curveControls.controlPt3 - m_curveControls.controlPt0).magnitude;
            var controlPointDistRatio = 0.4f;
            var controlPointDist = startToEndDist* controlPointDistRatio;
            
            Vector3 startScaleDir = (m_curveControls.controlPt1 - m_curveControls.controlPt0).normalized;
            Vector3 endScaleDir = (m_curveControls.controlPt2 - m_curveControls.controlPt3).normalized;
            
            m_curveControls.controlPt1 = m_curveControls.controlPt0 + (startScaleDir*controlPointDist);
            m_curveControls.controlPt2 = m_curveControls.controlPt3 + (endScaleDir*controlPointDist);
            
        }

        // Get the current Spline
        public Spline GetSpline()
        {
            return m_position.m_spline;
        }

		public bool IsPlayer
		{
			get
			{
				return m_isPlayer;
			}
		}
		// Reverses tracker, used for turning around
		public bool IsReverse
		{
			get { return m_reverse;}
			set { m_reverse = value;}
		}
        
        /// <summary>
        /// Only tracker0's direction matters: going forward, a higher knot index is in front, and
        /// within one segment a larger t; in reverse both comparisons flip. No spline is compared,
        /// only knot index and t.
        /// </summary>
        public static bool IsInFront(Tracker tracker0, Tracker tracker1)
        {
            if(tracker0.IsReverse)
            {
                if (tracker0.m_position.m_knotIndex < tracker1.m_position.m_knotIndex)
                    return true;
                if (tracker0.m_position.m_knotIndex > tracker1.m_position.m_knotIndex)
                    return false;
            
                // Within the same segment, compare the positions
                return (tracker0.m_position.m_t < tracker1.m_position.m_t);
            }
            else
            {
                if (tracker0.m_position.m_knotIndex > tracker1.m_position.m_knotIndex)
                    return true;
                if (tracker0.m_position.m_knotIndex < tracker1.m_position.m_knotIndex)
                    return false;
            
                // Within the same segment, compare the positions
                return (tracker0.m_position.m_t > tracker1.m_position.m_t);
            }
        }
        
        /// <summary>
        /// Same ordering as the other overload, with the second position given as a knot index and
        /// t.
        /// </summary>
        public static bool IsInFront(Tracker tracker0, Spline spline1, int knotIndex1, float t1, bool reverse1)
        {
            if(tracker0.IsReverse)
            {
                if (tracker0.m_position.m_knotIndex < knotIndex1)
                    return true;
                if (tracker0.m_position.m_knotIndex > knotIndex1)
                    return false;
            
                // Within the same segment, compare the positions
                return (tracker0.m_position.m_t < t1);
            }
            else
            {
                if (tracker0.m_position.m_knotIndex > knotIndex1)
                    return true;
                if (tracker0.m_position.m_knotIndex < knotIndex1)
                    return false;
            
                // Within the same segment, compare the positions
                return (tracker0.m_position.m_t > t1);
            }
        }
        
        public float CurrentPositionRatio
		{
			get { return m_position.m_segmentRatio; }
		}

        public Spline.LaneSurfaceTag CurrentLaneSurfaceTag
        {
            get
            {
                return m_position.m_spline.GetLaneSurfaceTag(m_reverse);
            }
        }
		
		//Get the world space transformation including position and rotation of this tracker
		public void GetTransform(ref Vector3 position, ref Quaternion rotation)
		{
            // Use cached curve control points
            var controls = m_curveControls;

            // We use a temporary direction here, since we always want to return a normalized value
            Vector3 unusedDirection = Vector3.zero;
            // Position and tangent both come from the cached controls at t; the tangent then sets
            // the forward axis of the rotation.
            SonicDash.Splines.Type.Bezier.PointAndTangentAlongBezier(ref position, ref unusedDirection, m_position.m_t, controls);

            Vector3 up = Vector3.zero;
            // On the last knot or beyond there is no next knot to blend with, so the last knot's
            // up vector is used.
            if (m_position.m_knotIndex >= m_position.m_spline.Knots.Count ||
                m_position.m_knotIndex + 1 >= m_position.m_spline.Knots.Count)
            {
                up = m_position.m_spline.Knots[m_position.m_spline.Knots.Count - 1].UpVector;
            }
            else
            {
                // Up is blended by the distance ratio, not by t: halfway along the segment's
                // length gives an even mix of the two knots' UpVector values.
                up = Vector3.Lerp(m_position.m_spline.Knots[m_position.m_knotIndex].UpVector,
                    m_position.m_spline.Knots[m_position.m_knotIndex + 1].UpVector, m_position.m_segmentRatio);
            }
            
            rotation = Quaternion.LookRotation(unusedDirection, up);
		}
        
        /// <summary>
        /// Moves by speed times frame time and returns the end flag set by
        /// HandleEndOfSplineSegment; with no spline it does nothing and returns false.
        /// </summary>
        public bool AdvanceAlongSpline(float speed, Spline nextSpline)
        {
            bool tracker_end = false;
            
            if (m_position.m_spline != null)
            {
                float distanceTravelled = speed * Time.deltaTime;
                // Whole-spline distance grows by the signed step, while the segment distance below
                // follows m_reverse.
                m_position.m_splineDistance += distanceTravelled;
                m_position.m_splineRatio = m_position.m_splineDistance / m_position.m_spline.TotalLength;
                
                if (m_reverse)
                {
                    m_segmentDistance -= distanceTravelled;
                }
                else
                {
                    m_segmentDistance += distanceTravelled;
                }

                // The returned length is that of the segment occupied after any knot step or
                // spline switch, so the ratio below is taken against the right segment.
                float l = HandleEndOfSplineSegment(ref tracker_end, (speed < 0), distanceTravelled, nextSpline);

                m_position.m_segmentRatio = m_segmentDistance / l;
                
                // Strictly inside the segment the ratio becomes t through the knot's table: ratio
                // 0.503 gives 64.384, so t lies 38.4% of the way from entry 64 to entry 65.
                if (m_position.m_segmentRatio > 0.0f && m_position.m_segmentRatio < 1.0f)
                {
                    float floatLengthIndex = m_position.m_segmentRatio * (Knot.numDiv);
                    int   intLengthIndex   = (int)floatLengthIndex;

                    float t1 = 0.0f;
                    
                    float segmentFrac   = floatLengthIndex - intLengthIndex;

                    t1 = Mathf.Lerp(m_position.m_spline.Knots[m_position.m_knotIndex].GetLUTValue(intLengthIndex),
                                    m_position.m_spline.Knots[m_position.m_knotIndex].GetLUTValue(intLengthIndex + 1),   
                                    segmentFrac);

                    m_position.m_t = t1;
                }
                else
                {
                    // At or beyond the ends t is clamped, so a tracker left past the end with no
                    // next spline sits at t = 1, and one before the start at t = 0.
                    m_position.m_t = Mathf.Clamp(m_position.m_segmentRatio, 0.0f, 1.0f);
                }
            }   
            
            return tracker_end;
        }
        
        /// <summary>
        /// Jumps to the start of the next segment, or to the start of nextSpline when on the last
        /// segment, and returns true only on a spline switch.
        /// </summary>
        public bool AdvanceToNextKnot(Spline nextSpline)
        {
            bool tracker_end = false;

            // KnotCount - 2 is the start knot of the last segment, since each segment spans a knot
            // and its successor.
            if (m_position.m_knotIndex < m_position.m_spline.KnotCount - 2)
            {
                m_position.m_knotIndex++;
                m_segmentDistance = 0.0f;
                
                // These need recalculating every time the curve changes
                UpdateCurveControls();
                
                // Recalculate spline distance
                float splineLength = 0.0f;
                // Each knot's Length is its outgoing segment, so summing the knots before the new
                // index gives the distance to it: lengths 5 and 7 give 12 at knot 2.
                for(int i = 0; i < m_position.m_knotIndex; i++)
                {
                    splineLength += m_position.m_spline.Knots[i].Length;
                }
                
                m_position.m_splineDistance = splineLength;
            }
            else if (nextSpline != null)
            {
                m_position.m_spline = nextSpline;
                m_position.m_knotIndex = 0;
                m_reverse = false;
                UpdateCurveControls();
                
                GetCurrentSplineSegmentLength();
                m_segmentDistance = 0.0f;
                m_position.m_splineDistance = 0.0f;
                tracker_end = true;
            }
            
            // In every case t returns to 0 and the stored position becomes the current knot's
            // world position.
            m_position.m_splineRatio = m_position.m_splineDistance/m_position.m_spline.TotalLength;
            m_position.m_position = m_position.m_spline.Knots[m_position.m_knotIndex].GetPosition();
            m_position.m_t = 0.0f;

            return tracker_end;
        }
        
        float GetCurrentSplineSegmentLength()
        {
            return m_position.m_spline.Knots[m_position.m_knotIndex].Length;
        }
        
        /// <summary>
        /// Folds an out-of-range segment distance back into range, stepping at most one knot per
        /// call, and switches to nextSpline when the spline's end is hit. It sets end when no
        /// segment is left in the direction of travel, and returns the length of the segment now
        /// current.
        /// </summary>
        public float HandleEndOfSplineSegment(ref bool end, bool goingBackwards, float distanceTravelled, Spline nextSpline)
        {
            float l = GetCurrentSplineSegmentLength();
            
            if (m_segmentDistance < 0.0f || m_segmentDistance > l) //We have gone past the start or end of this segment
            {
				if (m_segmentDistance < 0.0f) //if we are traveling backwards
                {
                    if (m_position.m_knotIndex > 0)
                    {
                        // Moving back one segment adds that segment's length: a distance of -1.5
                        // with a previous segment of 10 becomes 8.5.
                        m_position.m_knotIndex--;
                        
                        UpdateCurveControls();

                        l = GetCurrentSplineSegmentLength();
                        m_segmentDistance += l;
                    }
                    else
                    {
                        // At knot 0 the negative distance is kept, so without a next spline the
                        // ratio stays below 0.
                        end = true;
                    }
                }
                else
                {
                    // On the last segment the subtraction runs only when a next spline is given, so
                    // the leftover carries into it.
                    if (nextSpline != null || m_position.m_knotIndex < m_position.m_spline.KnotCount - 2)
                    {
                        m_segmentDistance -= l;
                    }
                    // Past the end of a middle segment, 10.7 on a 10-unit segment becomes 0.7 on
                    // the next one.
                    if (m_position.m_knotIndex < m_position.m_spline.KnotCount - 2)
                    {
                        m_position.m_knotIndex++;
                        
                        UpdateCurveControls();
                        l = GetCurrentSplineSegmentLength();
                    }
                    else
                    {
                        // On the last segment with no next spline the distance stays beyond the
                        // length, so the tracker remains pinned at the end.
                        end = true;
                    }
                }
            }
            
            // We've hit the end or beginning of a spline, can we switch to the new one?
            if (end && nextSpline != null)
            {
                // Which end of the new spline to enter is taken from m_reverse, not from which
                // boundary was crossed.
                bool goingForward = !m_reverse;
                bool awaitRelease = false;
                
                m_position.m_spline = nextSpline;

                if (goingForward) // From the begining of the splines
                {
                    m_position.m_knotIndex = 0;
                    m_reverse = false;
                    l = GetCurrentSplineSegmentLength();

                    if (awaitRelease)
                    {
                        m_segmentDistance = m_reverse ? l - distanceTravelled : distanceTravelled;
                    }
                    else
                    {
                        // Forward entry: the leftover past the old end becomes the distance into
                        // the first segment, e.g. 0.7.
                        m_segmentDistance = Mathf.Abs(m_segmentDistance);
                    }
                }
                else // From the end of the splines
                {
                    // Reverse entry starts on the last segment; a leftover of -0.7 on a 12-unit
                    // last segment gives 11.3.
                    m_position.m_knotIndex = m_position.m_spline.KnotCount - 2;
                    m_reverse = true;
                    
                    l = GetCurrentSplineSegmentLength();
                    if (awaitRelease)
                    {
                        m_segmentDistance = m_reverse ? l - distanceTravelled : distanceTravelled;
                    }
                    else
                    {
                        l = GetCurrentSplineSegmentLength();
                        m_segmentDistance = l - Mathf.Abs(m_segmentDistance);
                    }
                }
                
                // Reverse entry puts the whole-spline distance at TotalLength minus the last
                // segment plus the distance into it: 11.3 into a 12-unit last segment of a 50-unit
                // spline gives 49.3.
                m_position.m_splineDistance = goingForward ? m_segmentDistance : m_position.m_spline.TotalLength - l + m_segmentDistance;
                m_position.m_splineRatio = m_position.m_splineDistance/m_position.m_spline.TotalLength;

                UpdateCurveControls();
            }
            
            return l;
        }
    }
}
