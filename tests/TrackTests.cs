using NUnit.Framework;
using SonicDash.Player;
using SonicDash.Splines;
using SonicDash.Track;
using UnityEngine;

/// <summary>
/// Track generation and rings: the s_tracks scene (Assets/Scenes/s_tracks.json) over the
/// template bundles and zone data under Assets/, in the game booted through the host's scenes.
/// </summary>
public class TrackTests : GameTest
{
    /// <summary>Launches the program; steps until the track InitialGameLoadComplete spawns is ready for the run.</summary>
    private static TracksManager BootToTheTrack()
    {
        Boot();
        Assert.IsTrue(Engine.RunUntil(() => TracksManager.Instance.IsReadyForRun, 600));
        return TracksManager.Instance;
    }

    [Test]
    public void InitialGameLoadComplete_SpawnsMainTrackAheadOfStart()
    {
        TracksManager tracks = BootToTheTrack();

        // The start section's 3 segments, then 7 more: the visible count of 8 counted on top of it.
        Track main = tracks.GetTrack(Track.Type.Main);
        Assert.AreEqual(3 + 7, main.m_segments.Count);
        for (int i = 0; i < main.m_segments.Count; i++)
        {
            Assert.AreEqual(i, main.m_segments[i].SegmentNumber);
            Assert.AreEqual(20.0f * i, main.m_segments[i].transform.position.z, 0.001f);
            Assert.AreEqual(3, System.Array.FindAll(main.m_segments[i].Pieces, p => p != null && p.Spline != null).Length);
        }
        StringAssert.Contains("Start", main.m_segments[0].name);
    }

    /// <summary>
    /// A tracker walking a spawned piece's spline: the distance travelled along the baked knot
    /// lengths and arc-length table lands on the point of the cubic at that distance.
    /// </summary>
    [Test]
    public void Tracker_PointAlongSegmentAtKnownDistance()
    {
        TracksManager tracks = BootToTheTrack();
        TrackSegment segment = tracks.GetTrack(Track.Type.Main).m_segments[2];
        Spline spline = segment.GetPiece(TrackPiece.Lane.Left).Spline;

        Spline.TrafficSplinePosition start = spline.FindNearestPointOnSpline(segment.transform.position + new Vector3(-1.5f, 0.0f, 0.2f));
        Assert.AreEqual(0, start.m_knotIndex);
        Assert.AreEqual(40.2f, start.m_position.z, 0.01f);

        Tracker tracker = new Tracker(new Spline.TrafficSplinePosition { m_valid = true, m_spline = spline });
        Engine.Step(0.25f);
        tracker.AdvanceAlongSpline(30.0f, null);    // 7.5 along the 10-long first knot segment
        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;
        tracker.GetTransform(ref position, ref rotation);
        Assert.AreEqual(new Vector3(-2.0f, 0.0f, 47.5f).ToString(), position.ToString());
        Assert.AreEqual(Vector3.forward.ToString(), (rotation * Vector3.forward).ToString());
        Assert.AreEqual(45.0f, spline.PointOnSpline(0.25f).z, 0.001f);    // a quarter of the 20 long spline
    }

    [Test]
    public void Running_GeneratesSegmentsAheadAndDespawnsPassedOnes()
    {
        Character sonic = StartRunPastTheTutorial();
        Track main = TracksManager.Instance.GetTrack(Track.Type.Main);
        int lastNumber = main.GetLastSegment().SegmentNumber;

        Assert.IsTrue(Engine.RunUntil(() => sonic.CurrentSegment.SegmentNumber >= 6 && sonic.CurrentSegmentProgression > 0.6f, 1200));
        Engine.Step(10);

        // Despawned one a frame down to the runner's segment; topped up to 8 ahead of it.
        Assert.AreSame(sonic.CurrentSegment, main.m_segments[0]);
        Assert.AreEqual(8, main.m_segments.Count);
        Assert.That(main.GetLastSegment().SegmentNumber, Is.GreaterThan(lastNumber));
        Assert.AreEqual(main.m_segments[0].EndPoints[1].Location.ToString(), main.m_segments[1].transform.position.ToString());
    }
}
