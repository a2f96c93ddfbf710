/*
 * The runner's state is a segment, a lane and a distance along that lane's spline, and Position
 * and Orientation are always derived from that state in UpdatePosition. Construction calls
 * RecalculatePosition to snap onto the nearest track point. Each Update then advances the
 * distance, rolls it over segment boundaries and recomputes the pose. A lane change only records a
 * target lane and a timer; SetLane commits it once the curve's last key time has passed. Positions
 * on different lanes are matched by proportion along the segment (SplineProgress), not by raw
 * distance, so lanes of different lengths stay level.
 */
using UnityEngine;
using SonicDash.Splines;
using SonicDash.Track;
using SonicDash.Utils;
using SonicDash.Player.Components;

namespace SonicDash.Player
{
    using Track = SonicDash.Track.Track;

    /// <summary>
    /// Moves a point along a track's lanes: each segment has one piece per lane, and the runner
    /// travels its current lane's spline at the SpeedDescriptor's speed, passing on to the next
    /// segment at the spline's end. A lane change blends from the current lane to the target lane
    /// along the lane change curve.
    /// </summary>
    public class TrackRunner
    {
        /// <summary>
        /// Used only by SwitchLanes: Left subtracts one from the lane's integer value and Right
        /// adds one.
        /// </summary>
        public enum Direction
        {
            Left,
            Right
        }

        private Track               m_track;
        private SpeedDescriptor     m_speedDescriptor;
        private AnimationCurve      m_laneChangeRatio;
        private AnimationCurve      m_laneChangeRatioRails;
        /// <summary>
        /// Left at float.MaxValue by the four-argument constructor, so the height check in
        /// SwitchLanes then never rejects a change.
        /// </summary>
        private float               m_laneChangeHeightLimit = float.MaxValue;

        /// <summary>
        /// Null means the runner is not placed; GetPiece then returns null and most queries fall
        /// back to the stored pose.
        /// </summary>
        private TrackSegment        m_segment;
        private TrackPiece.Lane     m_lane = TrackPiece.Lane.Middle;
        private TrackPiece.Lane     m_targetLane = TrackPiece.Lane.Middle;
        private float               m_distance = 0.0f;             // Distance along the current lane's spline
        /// <summary>
        /// Seconds since the current lane change began, compared against the last key time of
        /// m_activeLaneChangeCurve.
        /// </summary>
        private float               m_laneChangeTime = 0.0f;
        /// <summary>
        /// Chosen once when SwitchLanes starts a change, so the rail or normal curve stays in use
        /// for the whole change.
        /// </summary>
        private AnimationCurve      m_activeLaneChangeCurve;
        private float               m_currentSpeed = 0.0f;

        /// <summary>
        /// IncreaseSpeed starts true so the first CurrentSpeed read pulls a value from the
        /// descriptor. With this constructor both lane change curves stay null, so any lane change
        /// commits on the next Update.
        /// </summary>
        public TrackRunner(Track track, TrackPiece.Lane lane, Vector3 position, SpeedDescriptor speedDescriptor)
        {
            m_speedDescriptor = speedDescriptor;
            IncreaseSpeed = true;
            Orientation = Quaternion.identity;
            RecalculatePosition(track, position, lane);
        }

        /// <summary>
        /// The chained constructor places the runner first; the curves are only read by
        /// SwitchLanes, so setting them afterwards is enough.
        /// </summary>
        public TrackRunner(Track track, TrackPiece.Lane lane, Vector3 position, SpeedDescriptor speedDescriptor, AnimationCurve laneChangeRatio, AnimationCurve laneChangeRatioRails, float laneChangeAcceptableHeightLimit)
            : this(track, lane, position, speedDescriptor)
        {
            m_laneChangeRatio = laneChangeRatio;
            m_laneChangeRatioRails = laneChangeRatioRails;
            m_laneChangeHeightLimit = laneChangeAcceptableHeightLimit;
        }

        public Vector3 Position { get; private set; }
        public Quaternion Orientation { get; private set; }

        /// <summary>
        /// The speed from the SpeedDescriptor; held at its last value while IncreaseSpeed is off.
        /// </summary>
        public float CurrentSpeed
        {
            get
            {
                // A cached speed of zero is refreshed even while IncreaseSpeed is off. After Reset
                // zeroes it, the first read therefore fetches a real speed instead of holding the
                // runner at zero. The getter writes the cache, so reading it has a side effect.
                if ((IncreaseSpeed || m_currentSpeed == 0.0f) && m_speedDescriptor != null)
                {
                    m_currentSpeed = m_speedDescriptor.GetSpeed();
                }
                return m_currentSpeed;
            }
        }

        /// <summary>
        /// The speed after the last Update's multiplier.
        /// </summary>
        public float CurrentModifiedSpeed { get; private set; }
        public bool IncreaseSpeed { get; set; }
        /// <summary>
        /// False when placement failed or the runner ran off the end of the track; Update then
        /// skips movement.
        /// </summary>
        public bool LaneValid { get; private set; }
        /// <summary>
        /// Read and cleared in Update the first time the runner crosses into a new segment.
        /// </summary>
        public bool SetToMiddleLaneOnNextSegment { get; set; }

        /// <summary>
        /// How far along the current segment the runner is, from 0 to 1.
        /// </summary>
        public float SplineProgress
        {
            get
            {
                // LaneLength recomputes the spline length on every call. A zero length, such as
                // when no piece is found, gives 0 instead of a division by zero.
                float length = LaneLength(m_lane);
                return length > 0.0f ? Mathf.Clamp01(m_distance / length) : 0.0f;
            }
        }

        public bool ChangingLanes
        {
            get { return m_targetLane != m_lane; }
        }

        public CharacterChangeLane.ChangeLaneDirection ChangingLanesDirection
        {
            // Relies on the integer order Left < Middle < Right, the same order SwitchLanes uses.
            // When no change is in progress both lanes are equal and this reports Right.
            get { return m_targetLane < m_lane ? CharacterChangeLane.ChangeLaneDirection.Left : CharacterChangeLane.ChangeLaneDirection.Right; }
        }

        public float ChangingLaneProgress
        {
            get
            {
                if (!ChangingLanes)
                {
                    return 0.0f;
                }
                // Without a usable curve the change counts as complete, so UpdatePosition places
                // the runner at the target lane straight away.
                if (m_activeLaneChangeCurve == null || m_activeLaneChangeCurve.length == 0)
                {
                    return 1.0f;
                }
                // The curve is sampled at elapsed time, and values outside 0..1 are clamped.
                return Mathf.Clamp01(m_activeLaneChangeCurve.Evaluate(m_laneChangeTime));
            }
        }

        public Track.Type TrackType
        {
            // Reports Main when no track is set.
            get { return m_track != null ? m_track.TrackType : Track.Type.Main; }
        }

        public TrackPiece.Lane GetCurrentLane()
        {
            return m_lane;
        }

        public TrackPiece.Lane GetTargetLane()
        {
            return m_targetLane;
        }

        public Track GetCurrentTrack()
        {
            return m_track;
        }

        public TrackSegment GetCurrentSegment()
        {
            return m_segment;
        }

        public TrackPiece GetCurrentPiece()
        {
            return GetPiece(m_segment, m_lane);
        }

        public void Reset()
        {
            // Cancels any pending lane change by targeting the current lane. The pose, segment and
            // LaneValid are left untouched.
            m_targetLane = m_lane;
            m_laneChangeTime = 0.0f;
            IncreaseSpeed = true;
            SetToMiddleLaneOnNextSegment = false;
            CurrentModifiedSpeed = 0.0f;
            // The zeroed cache makes the next CurrentSpeed read refresh even if IncreaseSpeed is
            // turned off meanwhile.
            m_currentSpeed = 0.0f;
        }

        public void Update(Vector3 position)
        {
            Update(position, 1.0f);
        }

        /// <summary>
        /// Moves the runner on by its speed times the multiplier for this frame.
        /// </summary>
        public void Update(Vector3 position, float speedMultiplier)
        {
            // Set before the validity check, so CurrentModifiedSpeed still reflects the speed
            // while the runner is stopped.
            CurrentModifiedSpeed = CurrentSpeed * speedMultiplier;
            if (m_segment == null || !LaneValid)
            {
                return;
            }

            // The lane timer runs first so that, if it commits, SetLane rescales m_distance to the
            // new lane before this frame's movement is added.
            UpdateLaneChange();

            // For example, a speed of 10, a multiplier of 2 and a deltaTime of 0.02 add 0.4.
            m_distance += CurrentModifiedSpeed * Time.deltaTime;
            // Loops so that several short segments can be passed in one frame. For example, with a
            // lane length of 5 and a distance of 5.4, the runner ends up 0.4 into the next
            // segment.
            while (m_distance > LaneLength(m_lane))
            {
                TrackSegment next = m_track.GetNextSegment(m_segment);
                // Moving on needs the next segment to have a usable piece on the same lane.
                if (next == null || GetPiece(next, m_lane) == null)
                {
                    // Off the end of the track: the runner is no longer on a lane.
                    m_distance = LaneLength(m_lane);
                    LaneValid = false;
                    break;
                }
                // The overshoot is reduced by the old segment's length before m_segment changes,
                // because LaneLength reads m_segment.
                m_distance -= LaneLength(m_lane);
                m_segment = next;
                // Applied only once: the lane is set to Middle and any pending lane change is
                // dropped.
                if (SetToMiddleLaneOnNextSegment)
                {
                    SetToMiddleLaneOnNextSegment = false;
                    m_lane = TrackPiece.Lane.Middle;
                    m_targetLane = m_lane;
                }
            }
            // Handles a negative distance from a negative speed or multiplier by walking back
            // through earlier segments.
            while (m_distance < 0.0f)
            {
                TrackSegment previous = m_track.GetPreviousSegment(m_segment);
                if (previous == null || GetPiece(previous, m_lane) == null)
                {
                    // Clamps at the start of the track; unlike the forward case, LaneValid stays
                    // true.
                    m_distance = 0.0f;
                    break;
                }
                m_segment = previous;
                // Added after switching m_segment, so this is the previous segment's length.
                m_distance += LaneLength(m_lane);
            }

            UpdatePosition();
        }

        private void UpdateLaneChange()
        {
            if (!ChangingLanes)
            {
                return;
            }
            m_laneChangeTime += Time.deltaTime;
            // The curve's last key time is the change duration. With no curve it is 0, so the
            // change commits on the first Update.
            float duration = (m_activeLaneChangeCurve != null && m_activeLaneChangeCurve.length > 0) ? m_activeLaneChangeCurve[m_activeLaneChangeCurve.length - 1].time : 0.0f;
            if (m_laneChangeTime >= duration)
            {
                // SetLane keeps the proportion along the segment, so the runner does not jump
                // forward or back.
                SetLane(m_targetLane);
            }
        }

        /// <summary>
        /// Starts a change to the neighbouring lane. Fails off the edge of the track, while already
        /// changing lanes, or (unless forced) when the target lane is higher above the runner than
        /// the acceptable height limit.
        /// </summary>
        public bool SwitchLanes(Direction direction, bool force, float verticalOffset = 0.0f)
        {
            // Only one change at a time, and an unplaced runner cannot change lanes.
            if (ChangingLanes || m_segment == null)
            {
                return false;
            }
            // For example, Middle with Left gives Middle's value minus one. Anything outside
            // Left..Right, or a lane with no piece on this segment, is refused.
            int target = (int)m_lane + (direction == Direction.Left ? -1 : 1);
            if (target < (int)TrackPiece.Lane.Left || target > (int)TrackPiece.Lane.Right || GetPiece(m_segment, (TrackPiece.Lane)target) == null)
            {
                return false;
            }
            // Compares the target lane's height with the runner's height plus verticalOffset. With
            // a limit of 1, a target y of 3 and a runner y of 1.5, the change is refused (1.5 >
            // 1). An offset of 0.6 lets it through (0.9).
            if (!force && getLaneTransform((TrackPiece.Lane)target).Location.y - (Position.y + verticalOffset) > m_laneChangeHeightLimit)
            {
                return false;
            }
            TrackPiece piece = GetCurrentPiece();
            // The rail curve is used only when the current piece is a rail and a rail curve was
            // given; otherwise the normal curve, which may be null.
            m_activeLaneChangeCurve = (piece != null && piece.IsRail && m_laneChangeRatioRails != null) ? m_laneChangeRatioRails : m_laneChangeRatio;
            m_laneChangeTime = 0.0f;
            m_targetLane = (TrackPiece.Lane)target;
            return true;
        }

        public void CancelSwitch()
        {
            // Drops the target and snaps the pose back onto the current lane immediately.
            m_targetLane = m_lane;
            m_laneChangeTime = 0.0f;
            UpdatePosition();
        }

        public void ForceMoveToLane(TrackPiece.Lane lane)
        {
            // Ignores Any and any lane with no piece here. It is allowed mid-change, because
            // SetLane also overwrites the target lane.
            if (lane == TrackPiece.Lane.Any || GetPiece(m_segment, lane) == null)
            {
                return;
            }
            SetLane(lane);
            UpdatePosition();
        }

        /// <summary>
        /// The track has been regenerated ahead: the next segment is looked up again from it.
        /// </summary>
        public void FindNextSpline(Track track)
        {
            // Segment and distance are kept. A runner stopped at the end of the track becomes
            // valid again if its piece exists, and its next Update retries GetNextSegment on the
            // new track.
            m_track = track;
            LaneValid = GetCurrentPiece() != null;
        }

        public void GetLanePosition(TrackPiece.Lane lane, out Vector3 position, out Quaternion orientation)
        {
            LightweightTransform laneTransform = getLaneTransform(lane);
            position = laneTransform.Location;
            orientation = laneTransform.Orientation;
        }

        /// <summary>
        /// Where the given lane is level with the runner: the same proportion along that lane's
        /// piece of the current segment.
        /// </summary>
        public LightweightTransform getLaneTransform(TrackPiece.Lane lane)
        {
            // Any stands for the runner's current lane.
            if (lane == TrackPiece.Lane.Any)
            {
                lane = m_lane;
            }
            // A lane with no piece on this segment returns the runner's own pose.
            Vector3 position = Position;
            Quaternion orientation = Orientation;
            TrackPiece piece = GetPiece(m_segment, lane);
            if (piece != null)
            {
                // For example, a current lane of length 20 at distance 10 gives progress 0.5, so a
                // target lane of length 24 is evaluated at 12.
                EvaluateSpline(piece.Spline, SplineProgress * LaneLength(lane), out position, out orientation);
            }
            return new LightweightTransform(position, orientation);
        }

        public Vector3 getLowestTrackerPosition()
        {
            // Starts from the runner's own position, so this is returned when no lane point is
            // lower.
            Vector3 lowest = Position;
            for (int i = (int)TrackPiece.Lane.Left; i <= (int)TrackPiece.Lane.Right; i++)
            {
                if (GetPiece(m_segment, (TrackPiece.Lane)i) != null)
                {
                    Vector3 lanePosition = getLaneTransform((TrackPiece.Lane)i).Location;
                    if (lanePosition.y < lowest.y)
                    {
                        lowest = lanePosition;
                    }
                }
            }
            return lowest;
        }

        /// <summary>
        /// Over a gap when the current lane's spline is between knots marked as a gap.
        /// </summary>
        public bool isOverGap()
        {
            // Checks the knot segment found at the runner's current proportion along its own lane.
            return IsLaneGapAt(m_lane, SplineProgress);
        }

        public bool IsTargetLaneCurrentPositionGap(TrackPiece.Lane lane)
        {
            return IsLaneGapAt(lane, SplineProgress);
        }

        /// <summary>
        /// Moves to the nearest lane, from the given position, that is not over a gap here.
        /// </summary>
        public void AdvanceCurrentLaneToNearestNonGap(Vector3 position)
        {
            // Compares squared distances, and the strict < keeps the earliest lane in
            // Left-to-Right order on a tie. If no lane qualifies, the current lane is kept and
            // ForceMoveToLane leaves the distance unchanged.
            float nearest = float.MaxValue;
            TrackPiece.Lane best = m_lane;
            for (int i = (int)TrackPiece.Lane.Left; i <= (int)TrackPiece.Lane.Right; i++)
            {
                TrackPiece.Lane lane = (TrackPiece.Lane)i;
                if (GetPiece(m_segment, lane) != null && !IsLaneGapAt(lane, SplineProgress))
                {
                    float distance = (getLaneTransform(lane).Location - position).sqrMagnitude;
                    if (distance < nearest)
                    {
                        nearest = distance;
                        best = lane;
                    }
                }
            }
            ForceMoveToLane(best);
        }

        public void RecalculatePosition(Vector3 position)
        {
            // Keeps the current track and lane and only re-finds the segment and distance.
            RecalculatePosition(m_track, position, m_lane);
        }

        /// <summary>
        /// Places the runner at the point of the track nearest the position: on the given lane, or
        /// on the nearest lane for Lane.Any.
        /// </summary>
        public void RecalculatePosition(Track track, Vector3 position, TrackPiece.Lane lane)
        {
            m_track = track;
            // Cleared first, so any early return leaves the runner invalid rather than at a stale
            // place.
            m_segment = null;
            LaneValid = false;
            if (track == null)
            {
                return;
            }

            TrackSegment nearestSegment = track.FindNearestSegment(position);
            if (nearestSegment == null)
            {
                return;
            }

            float nearest = float.MaxValue;
            // The previous segment is searched as well as the nearest one; a null previous segment
            // simply yields no piece through GetPiece.
            TrackSegment[] candidates = { track.GetPreviousSegment(nearestSegment), nearestSegment };
            foreach (TrackSegment segment in candidates)
            {
                for (int i = (int)TrackPiece.Lane.Left; i <= (int)TrackPiece.Lane.Right; i++)
                {
                    if (lane != TrackPiece.Lane.Any && i != (int)lane)
                    {
                        continue;
                    }
                    TrackPiece piece = GetPiece(segment, (TrackPiece.Lane)i);
                    if (piece == null)
                    {
                        continue;
                    }
                    Spline.TrafficSplinePosition splinePosition = piece.Spline.FindNearestPointOnSpline(position);
                    float distance = (splinePosition.m_position - position).sqrMagnitude;
                    // A negative knot index marks a result that is skipped.
                    if (splinePosition.m_knotIndex >= 0 && distance < nearest)
                    {
                        nearest = distance;
                        m_segment = segment;
                        m_lane = (TrackPiece.Lane)i;
                        // Converts the knot and t found into a distance from the spline's start,
                        // the form m_distance is stored in.
                        m_distance = DistanceAlong(piece.Spline, splinePosition.m_knotIndex, splinePosition.m_t);
                    }
                }
            }

            // Any lane change in progress is dropped on placement.
            m_targetLane = m_lane;
            m_laneChangeTime = 0.0f;
            // Valid only if some candidate lane matched.
            LaneValid = m_segment != null;
            UpdatePosition();
        }

        public void DrawGizmos()
        {
            // Unity's Gizmos calls only draw when made from a gizmo-drawing callback. Lanes with
            // no piece draw at the runner's position because of the getLaneTransform fallback.
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(Position, 0.25f);
            for (int i = (int)TrackPiece.Lane.Left; i <= (int)TrackPiece.Lane.Right; i++)
            {
                Gizmos.DrawWireSphere(getLaneTransform((TrackPiece.Lane)i).Location, 0.1f);
            }
        }

        private void SetLane(TrackPiece.Lane lane)
        {
            // Read before m_lane changes, because SplineProgress uses the current lane's length.
            // For example, progress 0.25 on a new lane of length 40 gives a distance of 10.
            float progress = SplineProgress;
            m_lane = lane;
            m_targetLane = lane;
            m_laneChangeTime = 0.0f;
            m_distance = progress * LaneLength(lane);
        }

        private void UpdatePosition()
        {
            // Without a current piece the previous pose is kept.
            if (GetCurrentPiece() == null)
            {
                return;
            }
            LightweightTransform current = getLaneTransform(m_lane);
            if (ChangingLanes)
            {
                LightweightTransform target = getLaneTransform(m_targetLane);
                float progress = ChangingLaneProgress;
                // Both points are taken at the same proportion along their lanes, so the blend
                // runs sideways across the track.
                Position = Vector3.Lerp(current.Location, target.Location, progress);
                Orientation = Quaternion.Slerp(current.Orientation, target.Orientation, progress);
            }
            else
            {
                Position = current.Location;
                Orientation = current.Orientation;
            }
        }

        /// <summary>
        /// The progress is a proportion and is turned into a distance along this lane's spline.
        /// </summary>
        private bool IsLaneGapAt(TrackPiece.Lane lane, float progress)
        {
            TrackPiece piece = GetPiece(m_segment, lane);
            if (piece == null)
            {
                return false;
            }
            Spline spline = piece.Spline;
            int knotIndex;
            float segmentRatio;
            FindKnot(spline, progress * LaneLength(lane), out knotIndex, out segmentRatio);
            // A knot counts as a gap only if it carries a KnotTrackType set to Gap; knots without
            // one count as solid track.
            KnotTrackType knotType = spline.Knots[knotIndex].GetComponent<KnotTrackType>();
            return knotType != null && knotType.m_type == KnotTrackType.Type.Gap;
        }

        private static TrackPiece GetPiece(TrackSegment segment, TrackPiece.Lane lane)
        {
            // Any, a null segment and indices past the pieces array all yield no piece.
            if (segment == null || lane == TrackPiece.Lane.Any || segment.Pieces == null || (int)lane >= segment.Pieces.Length)
            {
                return null;
            }
            TrackPiece piece = segment.Pieces[(int)lane];
            // A spline with fewer than two knots has no segment to travel, so it is treated as no
            // piece. Callers can therefore rely on at least one knot segment.
            return (piece != null && piece.Spline != null && piece.Spline.KnotCount > 1) ? piece : null;
        }

        private float LaneLength(TrackPiece.Lane lane)
        {
            TrackPiece piece = GetPiece(m_segment, lane);
            // Recomputed each call, not cached.
            return piece != null ? piece.Spline.CalculateTotalLength() : 0.0f;
        }

        /// <summary>
        /// The knot segment holding the given distance along the spline and how far into it.
        /// </summary>
        private static void FindKnot(Spline spline, float distance, out int knotIndex, out float segmentRatio)
        {
            // Stops at the last knot segment, so distances past the end fall in that segment with
            // the ratio clamped to 1. For example, knot lengths 4 and 6 (three knots) at a
            // distance of 7 give knot 1 with a ratio of 0.5.
            for (knotIndex = 0; knotIndex < spline.KnotCount - 2; knotIndex++)
            {
                float length = spline.Knots[knotIndex].Length;
                if (distance <= length)
                {
                    break;
                }
                distance -= length;
            }
            float segmentLength = spline.Knots[knotIndex].Length;
            // A zero-length segment gives a ratio of 0.
            segmentRatio = segmentLength > 0.0f ? Mathf.Clamp01(distance / segmentLength) : 0.0f;
        }

        private static float DistanceAlong(Spline spline, int knotIndex, float t)
        {
            // The inverse of FindKnot: the lengths of the earlier knots plus this knot's ratio
            // times its length.
            float distance = 0.0f;
            for (int i = 0; i < knotIndex; i++)
            {
                distance += spline.Knots[i].Length;
            }
            return distance + Spline.FindRatio(spline, knotIndex, t) * spline.Knots[knotIndex].Length;
        }

        /// <summary>
        /// The point and facing at a distance along the spline, the arc-length ratio turned into
        /// the bezier t through the knot's lookup table as Tracker does.
        /// </summary>
        private static void EvaluateSpline(Spline spline, float distance, out Vector3 position, out Quaternion orientation)
        {
            int knotIndex;
            float segmentRatio;
            FindKnot(spline, distance, out knotIndex, out segmentRatio);

            Knot knot = spline.Knots[knotIndex];
            // The segment ratio is scaled to a fractional table index, and the fractional part
            // weights the two neighbouring table entries.
            float index = segmentRatio * Knot.numDiv;
            int intIndex = (int)index;
            // If the table's last entry is not positive, the ratio itself is used as t.
            float t = (knot.GetLUTValue(Knot.numDiv) > 0.0f) ? Mathf.Lerp(knot.GetLUTValue(intIndex), knot.GetLUTValue(intIndex + 1), index - intIndex) : segmentRatio;

            Spline.TrafficSplinePosition splinePosition = new Spline.TrafficSplinePosition { m_valid = true, m_spline = spline, m_knotIndex = knotIndex, m_t = t, m_segmentRatio = segmentRatio };
            // Starting values, passed by reference into GetTransform.
            position = Vector3.zero;
            orientation = Quaternion.identity;
            Spline.GetTransform(ref position, ref orientation, splinePosition, false);
        }
    }
}
