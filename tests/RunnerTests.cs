using NUnit.Framework;
using SonicDash;
using SonicDash.Cameras;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Player.Components;
using SonicDash.Rings;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// J10 run start, J11 runner movement, J14 scoring, J15 dash, J17 death: a run on the generated
/// track (TrackTests' s_tracks scene), started as the splash page starts it, with the first character loaded from
/// Resources by CharacterLoader.
/// </summary>
public class RunnerTests : GameTest
{
    private int m_startRunningCount;

    [SetUp]
    public void FreshLaunch()
    {
        new TrackTests().FreshLaunch();
        new GuiTests().ResetPageSystems();
        m_startRunningCount = 0;
    }

    private void Event_StartRunning()
    {
        m_startRunningCount++;
    }

    private static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }

    private static AnimationCurve Curve(params float[] timeValues)
    {
        Keyframe[] keys = new Keyframe[timeValues.Length / 2];
        for (int i = 0; i < keys.Length; i++)
        {
            keys[i] = new Keyframe(timeValues[i * 2], timeValues[i * 2 + 1]);
        }
        return new AnimationCurve(keys);
    }

    /// <summary>
    /// The game scene's run objects: the default character tuning, the team, scoring, dash, the
    /// flow and its swipe (a clip whose events call GameSwipe's two triggers).
    /// </summary>
    private static void BuildGameScene()
    {
        GameObject game = new GameObject("Game");
        CharacterDefaultParameters defaults = game.AddComponent<CharacterDefaultParameters>();
        MainTrackMovementControllerParameters movement = defaults.m_mainTrackMovementControllerParameters;
        movement.m_laneChangeRatio = Curve(0f, 0f, 0.25f, 1f);
        movement.m_laneChangeRatioRails = Curve(0f, 0f, 0.25f, 1f);
        movement.m_jumpingHeight = Curve(0f, 0f, 0.4f, 1f);
        movement.m_slamSpeed = Curve(0f, 1f, 0.3f, 1f);
        movement.m_rollingSpeedMultiplier = Curve(0f, 1f, 0.8f, 1f);
        movement.m_dashpaddingSpeedMultiplier = Curve(0f, 1.5f, 1f, 1f);
        movement.m_postEventAcceleration = Curve(0f, 0f, 1f, 1f);
        movement.m_deathReboundVelocityY = Curve(0f, 2f, 0.5f, -4f);
        movement.m_deathTripVelocityY = Curve(0f, 1f, 0.5f, -4f);
        movement.m_deathReboundZVelocity = -2f;
        defaults.m_animationControllerParameters.m_gradientAnimationMultiplier = Curve(-90f, 1f, 90f, 1f);
        defaults.m_animationControllerParameters.m_leanCurve = Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
        defaults.m_characterSwapControllerParameters.m_leavingCurve = Curve(0f, 0f, 0.5f, 1f);
        defaults.m_characterSwapControllerParameters.m_arrivingCurve = Curve(0f, 0f, 0.5f, 1f);
        defaults.m_enerbeamControllerParameters.m_enerbeamWhipModel = new GameObject("Whip");

        GameObject cameraDummy = new GameObject("CameraDummy");
        Team team = new GameObject("Team").AddComponent<Team>();
        Set(team, "m_cameraDummy", cameraDummy.transform);

        game.AddComponent<PlayerStateManager>();
        game.AddComponent<GlobalSettings>();
        game.AddComponent<SonicDash.Missions.MissionManager>();
        GameObject floatingScores = new GameObject("FloatingScores");
        Set(floatingScores.AddComponent<FloatingScoreManager>(), "m_canvas", floatingScores.AddComponent<Canvas>());
        game.AddComponent<UnbreakableComboController>();
        game.AddComponent<SpriteInventory>();
        game.AddComponent<CharacterLoader>();
        game.AddComponent<InputController>();
        game.AddComponent<CameraStateMachine>();
        Scoring scoring = game.AddComponent<Scoring>();
        float[] baseScores = new float[System.Enum.GetValues(typeof(Scoring.ScoreCriteria)).Length];
        baseScores[(int)Scoring.ScoreCriteria.DistanceCovered] = 1f;
        baseScores[(int)Scoring.ScoreCriteria.RingsCollected] = 10f;
        baseScores[(int)Scoring.ScoreCriteria.Combo] = 1f;
        Set(scoring, "m_baseScoreValues", baseScores);
        Combo combo = game.AddComponent<Combo>();
        bool[] comboCriteria = new bool[baseScores.Length];
        comboCriteria[(int)Scoring.ScoreCriteria.RingsCollected] = true;
        Set(combo, "m_isComboCriteria", comboCriteria);
        game.AddComponent<SonicDash.Analytics.Telemetry>();
        game.AddComponent<Dashing>();
        game.AddComponent<PlayerStats>();
        game.AddComponent<PauseSystem>();
        game.AddComponent<BonusReviveController>();
        GameObject ringLoss = new GameObject("RingExplosion");
        Set(ringLoss.AddComponent<RingExplosion>(), "m_ringParticles", ringLoss.AddComponent<ParticleSystem>());

        // The in-run overlays the run shows and hides.
        foreach (OverlayPageIdentifier identifier in System.Enum.GetValues(typeof(OverlayPageIdentifier)))
        {
            new GameObject(identifier.ToString()).AddComponent<OverlayPage>().Identifier = identifier.ToString();
        }

        GameObject swipe = new GameObject("GameSwipe");
        AnimationClip clip = new AnimationClip();
        clip.name = "GameSwipe";
        clip.length = 1.0f;
        clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "TriggerLoading" });
        clip.AddEvent(new AnimationEvent { time = 1.0f, functionName = "TriggerStartRunning" });
        Animation animation = swipe.AddComponent<Animation>();
        animation.playAutomatically = false;
        animation.clip = clip;
        GameSwipe gameSwipe = swipe.AddComponent<GameSwipe>();
        GameFlow flow = game.AddComponent<GameFlow>();
        Set(flow, "m_gameSwipe", gameSwipe);
    }

    /// <summary>
    /// Launches the game: the asset loaders, the tutorial manager, the track scene and the game
    /// scene, then the profile is loaded and the track pooled.
    /// </summary>
    private void Launch()
    {
        Engine.Batch(() =>
        {
            GameObject assets = new GameObject("AssetManager");
            assets.AddComponent<AssetBundleManager>();
            assets.AddComponent<AssetManager>();
            new GameObject("FTUEManager").AddComponent<FTUEManager>();
            TrackTests.LoadScene("s_tracks");
            BuildGameScene();
        });
        Engine.Step();
        HLPropertyStore.Key = "PROPERTY_STORE_KEY";
        HLPropertyStore.Load();
        Assert.IsTrue(Engine.RunUntil(() => TrackResourcesManager.IsLoaded && TracksManager.Instance != null, 600));
    }

    /// <summary>
    /// Starts a free run as SplashPage.StartGame does, for a player who went through the tutorials
    /// in an earlier launch (so every control is open), and steps until it is running.
    /// </summary>
    private Character StartRun()
    {
        Launch();
        using (PlayerStateWriter writer = new PlayerStateWriter("tutorials done"))
        {
            writer.PlayerState.SetGameplayTutorialComplete(1);
            writer.PlayerState.SetJunctionTutorialComplete(1);
            writer.PlayerState.SetEnerbeamTutorialComplete(1);
            writer.PlayerState.SetKnucklesTutorialComplete(true);
        }
        Engine.Reset();
        FreshLaunch();
        Launch();

        HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.GenerateEvent("InitialGameLoadComplete");
        // As SplashPage.Show: with no team chosen, the first character runs alone.
        CharacterLoader.Instance.SetupDefault();
        GameFlow.Instance.GameStartSelected(RunType.FreeRun);
        Assert.IsTrue(Engine.RunUntil(() => m_startRunningCount > 0, 600));
        return Team.Instance.CurrentCharacter;
    }

    // J10: the splash page's start leads through the swipe, the team and the track to StartRunning.
    [Test]
    public void GameStartSelected_LoadsTeamAndTrackThenRaisesStartRunning()
    {
        Character sonic = StartRun();

        Assert.AreEqual(1, m_startRunningCount);
        Assert.IsTrue(GameFlow.Instance.RunInProgress);
        Assert.IsNotNull(sonic);
        Assert.IsTrue(TracksManager.Instance.IsReadyForRun);
        Assert.IsTrue(sonic.IsAlive);
    }

    // J10: a run that ends leaves the track behind it; the next start builds a fresh one at the start line.
    [Test]
    public void StartAfterARunEnded_RunsOnAFreshTrack()
    {
        Character sonic = StartRun();
        Engine.Step(600);
        PauseSystem.Instance.RequestQuit();
        Assert.IsFalse(GameFlow.Instance.RunInProgress);
        Assert.IsTrue(GameFlow.Instance.HasQuitFromRun);

        GameFlow.Instance.GameStartSelected(RunType.FreeRun);
        Assert.IsTrue(Engine.RunUntil(() => m_startRunningCount == 2, 600));
        Engine.Step();

        Track main = TracksManager.Instance.GetTrack(Track.Type.Main);
        Assert.AreSame(main.m_segments[0], sonic.CurrentSegment);
        Assert.That(sonic.transform.position.z, Is.LessThan(5f));
        Assert.IsFalse(GameFlow.Instance.HasQuitFromRun);
    }

    /// <summary>As the physics engine reports the runner's collider entering a trigger.</summary>
    private static void EnterTrigger(Character character, Collider trigger)
    {
        character.SendMessage("OnTriggerEnter", trigger);
    }

    /// <summary>An obstacle as a track segment holds one: the obstacle and its collision part, in the runner's lane ahead.</summary>
    private static Collider ObstacleAhead(Character character, ObstacleCollision.Density density)
    {
        Collider collider = null;
        Engine.Batch(() =>
        {
            GameObject obstacle = new GameObject("Crate");
            obstacle.transform.position = character.transform.position + character.transform.forward * 2f;
            GameObject collision = new GameObject("Collision");
            collision.transform.SetParent(obstacle.transform, false);
            collider = collision.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            Set(collision.AddComponent<ObstacleCollision>(), "m_density", density);
        });
        return collider;
    }

    private static void Swipe(Vector2 direction)
    {
        Vector2 centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        Input.QueueSwipe(centre, centre + direction * 200f);
    }

    // J11: on the generated track the runner moves forward at the SpeedDescriptor's speed.
    [Test]
    public void Run_AdvancesAlongTheTrackAtTheDescriptorsSpeed()
    {
        Character sonic = StartRun();
        Engine.Step(30);
        float startZ = sonic.transform.position.z;
        float speed = TracksManager.Instance.m_speedDescriptor.GetSpeed();

        Engine.Step(60);

        Assert.That(sonic.transform.position.z - startZ, Is.EqualTo(speed).Within(speed * 0.05f));
        Assert.AreEqual("Running", sonic.StateText);
    }

    // J11: a left swipe moves the runner one lane left over the next frames.
    [Test]
    public void SwipeLeft_MovesOneLaneLeftOverTheNextFrames()
    {
        Character sonic = StartRun();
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

    // J11: an up swipe jumps: the runner rises along the jump curve, falls, and lands running.
    [Test]
    public void SwipeUp_JumpsAndLandsBackOnTheTrack()
    {
        Character sonic = StartRun();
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
        Character sonic = StartRun();
        Engine.Step(10);
        Swipe(Vector2.down);
        Assert.IsTrue(Engine.RunUntil(() => sonic.MainTrackMovementController.IsRolling, 10));

        sonic.MainTrackMovementController.TriggerDashpadding();
        Engine.Step();

        Assert.AreEqual("DashPadding", sonic.StateText);
        Assert.IsTrue(sonic.MainTrackMovementController.IsRolling);
    }

    // J14: distance and rings add score; a second ring within the combo window raises the combo.
    [Test]
    public void RingsAndDistance_AddScore_AndRingsInARowRaiseTheCombo()
    {
        Character sonic = StartRun();
        int rings = Scoring.Instance.CurrentHeldRings;
        int score = Scoring.Instance.GetTotalScore();

        Assert.IsTrue(Engine.RunUntil(() => Scoring.Instance.CurrentHeldRings >= rings + 2, 300));

        Assert.That(Combo.Instance.ComboCount, Is.GreaterThanOrEqualTo(2));
        Assert.That(Scoring.Instance.GetTotalScore(), Is.GreaterThan(score + 20));
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run), Is.GreaterThan(0));
    }

    // J17: a soft hit with rings held scatters them and the runner runs on.
    [Test]
    public void SoftHitWithRings_ScattersThemAndRunsOn()
    {
        Character sonic = StartRun();
        Assert.IsTrue(Engine.RunUntil(() => Scoring.Instance.CurrentHeldRings > 3, 300));
        int held = Scoring.Instance.CurrentHeldRings;

        EnterTrigger(sonic, ObstacleAhead(sonic, ObstacleCollision.Density.Soft));
        Engine.Step();

        Assert.That(Scoring.Instance.CurrentHeldRings, Is.LessThan(held));
        Assert.IsTrue(sonic.Invincibility.Invincible);
        Assert.IsFalse(sonic.MainTrackMovementController.IsDeadState);
        Assert.IsTrue(Object.FindObjectOfType<RingExplosion>().GetComponent<ParticleSystem>().isPlaying);
    }

    // J17: with no rings held a hit is fatal: the runner trips and the revive is offered.
    [Test]
    public void SoftHitWithNoRings_KillsTheRunner()
    {
        Character sonic = StartRun();
        Engine.Step(5);
        Scoring.Instance.ResetCurrentHeldRings();

        EnterTrigger(sonic, ObstacleAhead(sonic, ObstacleCollision.Density.Soft));
        Engine.Step();

        Assert.AreEqual("DeathTrip", sonic.StateText);
        Assert.IsTrue(sonic.MainTrackMovementController.IsDeadState);
    }

    // J15: a full meter and a double tap start a dash that speeds the runner up, then ends.
    [Test]
    public void FullDashMeter_DoubleTap_DashesThenEnds()
    {
        Character sonic = StartRun();
        Engine.Step(5);
        while (Dashing.Instance.GetChargeProgress() < 1f)
        {
            Dashing.Instance.IncreaseCharge(10f);
        }
        Engine.Step();

        Vector2 centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        Input.QueueTap(centre);
        Input.QueueTap(centre);
        Assert.IsTrue(Engine.RunUntil(() => Dashing.Instance.IsDashing, 20));
        Engine.Step(2);
        Assert.That(sonic.TrackRunner.CurrentModifiedSpeed, Is.EqualTo(sonic.TrackRunner.CurrentSpeed * sonic.DashingSpeedMultiplier).Within(0.01f));

        Assert.IsTrue(Engine.RunUntil(() => !Dashing.Instance.IsDashing, (int)(sonic.DashDuration * 60) + 120));
        Assert.That(Dashing.Instance.GetChargeProgress(), Is.EqualTo(0f));
    }
}
