using NUnit.Framework;
using SonicDash;
using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.UI;
using UnityEngine;

/// <summary>
/// Pickups and the other track objects, met as the program meets them: the host's scenes
/// boot, the landing page's start begins a run, and the main track's generator places the
/// "Pickups" section (TrackTemplatesMain part 1: a magnet, a random power-up, a dash pad, a spring,
/// a crab, then a gap in the right lane) among the others; the runner keeps to the middle lane and
/// the engine's trigger messages hand each object to TrackCollisionController.
/// </summary>
public class PickupTests : GameTest
{
    // The Pickups section comes within the first pass over the main sections.
    private const int c_maxFramesToContent = 3600;

    private int m_magnetActivated, m_magnetEnded, m_playerDeaths;
    private float m_magnetActivatedAt;

    [SetUp]
    public void ListenToTheRun()
    {
        m_magnetActivated = m_magnetEnded = m_playerDeaths = 0;
        foreach (string name in new[] { "OnMagnetActivated", "OnMagnetEnded", "OnPlayerDeath" })
        {
            HLEventDispatch.RegisterInterest(name, this);
        }
    }

    private void Event_OnMagnetActivated(Magnetizer.MagneticObject magnetType)
    {
        m_magnetActivated++;
        m_magnetActivatedAt = Time.time;
    }

    private void Event_OnMagnetEnded() { m_magnetEnded++; }

    private void Event_OnPlayerDeath(PlayerStateWriter writer) { m_playerDeaths++; }

    private static float Stat(PlayerStats.Stat stat)
    {
        return (float)PlayerStats.Instance.GetStat(stat);
    }

    // The magnet pickup starts the magnet: the Magnetizer pulls in the side lanes' rings, and
    // the magnet ends when its time runs out (counted from the last magnet picked up: the random
    // power-up or the section's next pass may bring another).
    [Test]
    public void MagnetPickup_PullsSideLaneRingsUntilItsTimerEnds()
    {
        Character sonic = StartRunPastTheTutorial();
        Assert.IsTrue(Engine.RunUntil(() => m_magnetActivated > 0, c_maxFramesToContent), "magnet picked up");
        int held = Scoring.Instance.CurrentHeldRings;
        Assert.IsTrue(sonic.IsInMagnetMode());
        Assert.AreEqual(1f, Stat(PlayerStats.Stat.CollectedMagnet_Run));

        // Half a second to reach the runner; the 16 rings beside the middle lane come in.
        Engine.Step(45);
        Assert.AreEqual(TrackPiece.Lane.Middle, sonic.CurrentLane);
        Assert.That(Scoring.Instance.CurrentHeldRings, Is.GreaterThanOrEqualTo(held + 16));

        Assert.IsTrue(Engine.RunUntil(() => m_magnetEnded > 0, 60 * 40), "magnet ended");
        Assert.IsFalse(sonic.IsInMagnetMode());
        Assert.That(Time.time - m_magnetActivatedAt, Is.EqualTo(CharacterDefaultParameters.Instance.m_characterParameters.m_magnetModeDuration).Within(0.1f));
    }

    // A spring launches the runner in an arc to its apex height; it lands running further
    // on, and the spring scores.
    [Test]
    public void Spring_LaunchesTheRunnerWhichLandsRunning()
    {
        Character sonic = StartRunPastTheTutorial();
        Assert.IsTrue(Engine.RunUntil(() => sonic.MainTrackMovementController.IsSpringJumping, c_maxFramesToContent), "spring");
        float groundY = sonic.TrackRunner.Position.y, highest = groundY;
        int springSegment = sonic.CurrentSegment.SegmentNumber;
        Assert.AreEqual(1f, Stat(PlayerStats.Stat.UsedSpring_Run));

        Assert.IsTrue(Engine.RunUntil(() =>
        {
            highest = Mathf.Max(highest, sonic.transform.position.y);
            return !sonic.MainTrackMovementController.IsSpringJumping;
        }, 300), "landed");

        Assert.AreEqual("Running", sonic.StateText);
        Assert.That(highest - groundY, Is.EqualTo(sonic.MainTrackMovementController.SpringJumpHeight).Within(1f));
        Assert.That(sonic.transform.position.y, Is.EqualTo(groundY).Within(0.01f));
        Assert.That(sonic.CurrentSegment.SegmentNumber, Is.GreaterThan(springSegment));
    }

    // An ordinary run reaches grinding: the ground rails on the main track and, from a rail
    // spring, the Rails track raised above it; and an enerbeam power-up lifts the runner onto the
    // Enerbeam track. Each ends back running on the main track. (The sections come in a random
    // order; a launch that comes while another is up is hidden.)
    [Test]
    public void GroundRailsRailSpringAndEnerbeam_ReachedInARun()
    {
        Character sonic = StartRunPastTheTutorial();
        bool groundRails = false, railsTrack = false, enerbeam = false;
        Assert.IsTrue(Engine.RunUntil(() =>
        {
            Track.Type track = sonic.CurrentTrack.TrackType;
            groundRails |= sonic.StateText == "RailGrinding" && sonic.isOnRails() && track == Track.Type.Main;
            railsTrack |= sonic.StateText == "RailGrinding" && track == Track.Type.Rails;
            enerbeam |= sonic.isOnEnerbeam() && track == Track.Type.Enerbeam;
            return groundRails && railsTrack && enerbeam && sonic.StateText == "Running" && track == Track.Type.Main;
        }, 60 * 240), string.Format("ground rails {0}, rails track {1}, enerbeam {2}", groundRails, railsTrack, enerbeam));
        Assert.AreEqual(0f, Stat(PlayerStats.Stat.Deaths_Run));
    }

    // A swipe into the lane where the track stops: the runner runs into the gap and dies,
    // and the run stops there while the revive is offered.
    [Test]
    public void SwipeIntoAGap_RunnerFallsAndTheRunStops()
    {
        Character sonic = StartRunPastTheTutorial();
        Assert.IsTrue(Engine.RunUntil(() => sonic.CurrentSegment.GetPiece(TrackPiece.Lane.Right).PieceType == TrackPiece.Type.Gap
            && sonic.StateText == "Running", c_maxFramesToContent), "gap ahead");
        Swipe(Vector2.right);

        Assert.IsTrue(Engine.RunUntil(() => sonic.MainTrackMovementController.IsDeadState, 120), "fell");
        Assert.AreEqual(TrackPiece.Lane.Right, sonic.CurrentLane);
        Assert.IsTrue(sonic.isOverGap());
        Assert.IsTrue(Engine.RunUntil(() => m_playerDeaths > 0, 300), "OnPlayerDeath");
        float distance = Stat(PlayerStats.Stat.DistanceRun_Run);
        Engine.Step(60);
        Assert.AreEqual("DecideResurrection", sonic.StateText);
        Assert.AreEqual(distance, Stat(PlayerStats.Stat.DistanceRun_Run));
        Assert.AreEqual("revive", DialogSystem.Instance.CurrentPage.Identifier);
        Assert.AreEqual(1f, Stat(PlayerStats.Stat.Deaths_Run));
    }
}
