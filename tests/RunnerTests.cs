using NUnit.Framework;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Rings;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// Run start, runner movement, scoring, dash, death: a run on the generated
/// track, in the game booted through the host's scenes, started from the landing page by a player
/// past the tutorials (the first character loaded from Resources by CharacterLoader).
/// </summary>
public class RunnerTests : GameTest
{
    private int m_startRunningCount;
    private bool m_cutsceneFinished;

    [SetUp]
    public void ListenToTheRun()
    {
        m_startRunningCount = 0;
        m_cutsceneFinished = false;
        HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.RegisterInterest("CutsceneFinished", this);
    }

    private void Event_StartRunning()
    {
        m_startRunningCount++;
    }

    private void Event_CutsceneFinished()
    {
        m_cutsceneFinished = true;
    }

    /// <summary>
    /// A run started as a player past the tutorials starts it, stepped through the run's opening
    /// cutscene until the runner is running.
    /// </summary>
    private Character RunPastTheIntro()
    {
        Character sonic = StartRunPastTheTutorial();
        Assert.IsTrue(Engine.RunUntil(() => m_cutsceneFinished && sonic.StateText == "Running", 600), "running");
        return sonic;
    }

    // A run quit leaves the track behind it; back on the landing page, the next start builds a
    // fresh one at the start line.
    [Test]
    public void StartAfterARunEnded_RunsOnAFreshTrack()
    {
        StartRunPastTheTutorial();
        Engine.Step(600);
        PauseSystem.Instance.RequestQuit();
        Assert.IsFalse(GameFlow.Instance.RunInProgress);
        Assert.IsTrue(GameFlow.Instance.HasQuitFromRun);
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is ResultsPage, 120), "results");
        ((ResultsPage)MenuSystem.Instance.CurrentPage).GotoNextScreen();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is SplashPage, 120), "landing page");

        Character sonic = StartRun();
        Engine.Step();
        Assert.AreEqual(2, m_startRunningCount);
        Track main = TracksManager.Instance.GetTrack(Track.Type.Main);
        Assert.AreSame(main.m_segments[0], sonic.CurrentSegment);
        Assert.That(sonic.transform.position.z, Is.LessThan(5f));
        Assert.IsFalse(GameFlow.Instance.HasQuitFromRun);
    }

    // On the generated track the runner moves forward at the SpeedDescriptor's speed.
    [Test]
    public void Run_AdvancesAlongTheTrackAtTheDescriptorsSpeed()
    {
        Character sonic = RunPastTheIntro();
        Engine.Step(30);
        float startZ = sonic.transform.position.z;
        float speed = TracksManager.Instance.m_speedDescriptor.GetSpeed();

        Engine.Step(60);

        Assert.That(sonic.transform.position.z - startZ, Is.EqualTo(speed).Within(speed * 0.05f));
        Assert.AreEqual("Running", sonic.StateText);
    }

    // A left swipe moves the runner one lane left over the next frames.
    [Test]
    public void SwipeLeft_MovesOneLaneLeftOverTheNextFrames()
    {
        Character sonic = RunPastTheIntro();
        Engine.Step(10);
        float middleX = sonic.transform.position.x;

        Swipe(Vector2.left);
        Assert.IsTrue(Engine.RunUntil(() => sonic.TrackRunner.ChangingLanes, 10));
        Engine.Step(2);
        Assert.That(sonic.transform.position.x, Is.LessThan(middleX));
        Assert.That(sonic.transform.position.x, Is.GreaterThan(sonic.TrackRunner.getLaneTransform(TrackPiece.Lane.Left).Location.x));

        Assert.IsTrue(Engine.RunUntil(() => !sonic.TrackRunner.ChangingLanes, 60));
        Engine.Step();
        Assert.AreEqual(TrackPiece.Lane.Left, sonic.TrackRunner.GetCurrentLane());
        Assert.That(sonic.transform.position.x, Is.EqualTo(sonic.TrackRunner.getLaneTransform(TrackPiece.Lane.Left).Location.x).Within(0.01f));
        Assert.That(middleX - sonic.transform.position.x, Is.GreaterThan(1f));

        // From the left lane there is no lane further left.
        Swipe(Vector2.left);
        Engine.Step(10);
        Assert.AreEqual(TrackPiece.Lane.Left, sonic.TrackRunner.GetTargetLane());
    }

    // An up swipe jumps: the runner rises along the jump curve, falls, and lands running.
    [Test]
    public void SwipeUp_JumpsAndLandsBackOnTheTrack()
    {
        Character sonic = RunPastTheIntro();
        Engine.Step(10);
        float groundY = sonic.transform.position.y;

        Swipe(Vector2.up);
        Assert.IsTrue(Engine.RunUntil(() => sonic.MainTrackMovementController.IsJumping, 10));
        float highest = groundY;
        Assert.IsTrue(Engine.RunUntil(() =>
        {
            highest = Mathf.Max(highest, sonic.transform.position.y);
            return sonic.StateText == "Running";
        }, 180));

        Assert.That(highest - groundY, Is.EqualTo(sonic.JumpHeight).Within(0.2f));
        Assert.AreEqual("Running", sonic.StateText);
        Assert.That(sonic.transform.position.y, Is.EqualTo(groundY).Within(0.01f));
    }

    // The state machine exits the old state before it enters the new one: Exit_Rolling clears
    // IsRolling, then Enter_DashPadding sets it, so a dash pad hit mid-roll keeps the runner rolling.
    [Test]
    public void DashpadDuringARoll_ExitsRollingBeforeEnteringDashPadding()
    {
        Character sonic = RunPastTheIntro();
        Engine.Step(10);
        Swipe(Vector2.down);
        Assert.IsTrue(Engine.RunUntil(() => sonic.MainTrackMovementController.IsRolling, 10));

        sonic.MainTrackMovementController.TriggerDashpadding();
        Engine.Step();

        Assert.AreEqual("DashPadding", sonic.StateText);
        Assert.IsTrue(sonic.MainTrackMovementController.IsRolling);
    }

    // Distance and rings add score; a second ring within the combo window raises the combo.
    [Test]
    public void RingsAndDistance_AddScore_AndRingsInARowRaiseTheCombo()
    {
        Character sonic = RunPastTheIntro();
        int rings = Scoring.Instance.CurrentHeldRings;
        int score = Scoring.Instance.GetTotalScore();

        Assert.IsTrue(Engine.RunUntil(() => Scoring.Instance.CurrentHeldRings >= rings + 2, 300));

        Assert.That(Combo.Instance.ComboCount, Is.GreaterThanOrEqualTo(2));
        Assert.That(Scoring.Instance.GetTotalScore(), Is.GreaterThan(score + 20));
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run), Is.GreaterThan(0));
    }

    // A crab hit with rings held scatters them and the runner runs on.
    [Test]
    public void SoftHitWithRings_ScattersThemAndRunsOn()
    {
        Character sonic = RunPastTheIntro();
        Assert.IsTrue(Engine.RunUntil(() => Scoring.Instance.CurrentHeldRings > 3 && sonic.MainTrackMovementController.isVulnerabletoEnemies() && !sonic.Invincibility.Invincible, 300));
        int held = Scoring.Instance.CurrentHeldRings;

        CrabAhead(sonic, 2f);
        Assert.IsTrue(Engine.RunUntil(() => Scoring.Instance.CurrentHeldRings < held, 30), "hit");

        Assert.IsTrue(sonic.Invincibility.Invincible);
        Assert.IsFalse(sonic.MainTrackMovementController.IsDeadState);
        Assert.IsTrue(Object.FindObjectOfType<RingExplosion>().GetComponent<ParticleSystem>().isPlaying);
    }

    // The blue rings on the track fill the meter; with it full a double tap starts a dash that
    // speeds the runner up, and the first character's dash attack smashes a crab ahead before the
    // runner reaches it and pays rings; then the dash ends.
    [Test]
    public void BlueRingsFillTheDashMeter_DoubleTap_DashSmashesTheCrabAheadThenEnds()
    {
        Character sonic = RunPastTheIntro();
        Assert.IsTrue(Engine.RunUntil(() => Dashing.Instance.GetChargeProgress() >= 1f, 60 * 180), "meter filled");
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Run), Is.GreaterThanOrEqualTo(10));
        Assert.IsTrue(Engine.RunUntil(() => sonic.StateText == "Running", 60 * 10), "running");

        Vector2 centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        Input.QueueTap(centre);
        Input.QueueTap(centre);
        Assert.IsTrue(Engine.RunUntil(() => Dashing.Instance.IsDashing, 20));
        int held = Scoring.Instance.CurrentHeldRings;
        long crabs = PlayerStats.Instance.GetStat(PlayerStats.Stat.CrabDestroyed_Run);
        Engine.Step(2);
        Assert.That(sonic.TrackRunner.CurrentModifiedSpeed, Is.EqualTo(sonic.TrackRunner.CurrentSpeed * sonic.DashingSpeedMultiplier).Within(0.01f));
        Enemy crab = CrabAhead(sonic, 30f);

        Assert.IsTrue(Engine.RunUntil(() => !crab.gameObject.activeSelf, 120), "crab smashed");
        Assert.That(crab.transform.position.z - sonic.transform.position.z, Is.GreaterThan(5f));
        Assert.AreEqual(crabs + 1, PlayerStats.Instance.GetStat(PlayerStats.Stat.CrabDestroyed_Run));
        Assert.That(Scoring.Instance.CurrentHeldRings, Is.GreaterThanOrEqualTo(held + 5));

        Assert.IsTrue(Engine.RunUntil(() => !Dashing.Instance.IsDashing, (int)(sonic.DashDuration * 60) + 120));
        Assert.That(Dashing.Instance.GetChargeProgress(), Is.EqualTo(0f));
    }
}
