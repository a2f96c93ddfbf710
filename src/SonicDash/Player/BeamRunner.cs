/*
 * Follows the middle-lane spline of one track segment for the enerbeam. The constructor binds the
 * segment, snaps the given world point onto its spline and seeds a Tracker there. SetPosition
 * re-seeds the Tracker and copies its transform into the public m_position and m_orientation
 * fields, which callers also write directly. NextSpline holds the following segment's middle
 * spline so advancing can cross a segment boundary.
 */
using SonicDash.Splines;
using SonicDash.Track;
using UnityEngine;

namespace SonicDash.Player
{
	public class BeamRunner
	{
		private Tracker m_tracker;

		private TrackSegment m_segment;

		private TrackPiece m_piece;

		private Spline m_nextSpline;

		private Spline m_spline;

		public Vector3 m_position = Vector3.zero;

		public Quaternion m_orientation = Quaternion.identity;

		public BeamRunner(Vector3 position, SonicDash.Track.Track track, TrackSegment segment)
		{
			// Must run before FindNearestPointOnSpline, because CurrentSpline is null until a
			// segment is bound.
			SetSegment(track, segment);
			Spline.TrafficSplinePosition nearestPosition = CurrentSpline.FindNearestPointOnSpline(position);
			m_tracker = new Tracker();
			SetPosition(nearestPosition);
		}

		/// <summary>
		/// False when the segment is null or has no middle piece, since SetSegment stops early in
		/// those cases.
		/// </summary>
		public bool Valid => m_piece != null && m_segment != null && m_spline != null;

		public Tracker Tracker => m_tracker;

		public TrackSegment Segment => m_segment;

		public TrackPiece Piece => m_piece;

		public Spline NextSpline => m_nextSpline;

		public Spline CurrentSpline => m_spline;

		/// <summary>
		/// Clears every reference first, so a null segment or a missing middle piece leaves Valid
		/// false instead of keeping values from the previous segment. NextSpline is also cleared
		/// and must be looked up again.
		/// </summary>
		public void SetSegment(SonicDash.Track.Track track, TrackSegment segment)
		{
			m_spline = null;
			m_segment = null;
			m_piece = null;
			m_nextSpline = null;
			m_segment = segment;
			if (m_segment == null)
			{
				return;
			}
			m_piece = m_segment.GetPiece(TrackPiece.Lane.Middle);
			if (m_piece == null)
			{
				return;
			}
			m_spline = m_piece.Spline;
		}

		/// <summary>
		/// Leaves NextSpline null at the end of the track or when the next segment has no middle
		/// piece.
		/// </summary>
		public void FindNextSpline(SonicDash.Track.Track track)
		{
			m_nextSpline = null;
			TrackSegment nextSegment = track.GetNextSegment(Segment);
			if (nextSegment == null)
			{
				return;
			}
			TrackPiece piece = nextSegment.GetPiece(TrackPiece.Lane.Middle);
			if (piece == null)
			{
				return;
			}
			m_nextSpline = piece.Spline;
		}

		public void SetPosition(Spline.TrafficSplinePosition position)
		{
			m_tracker.Reset(position);
			Tracker.GetTransform(ref m_position, ref m_orientation);
		}
	}
}
