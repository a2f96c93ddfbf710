using NUnit.Framework;
using SonicDash;
using SonicDash.Cameras;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Player;
using SonicDash.Player.Components;
using SonicDash.Rings;
using SonicDash.Sprites;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.Utils;
using UnityEngine;

/// <summary>
/// J10 run start, J11 runner movement, J14 scoring, J15 dash, J17 death: a run on the generated
/// track (TrackTests' s_tracks scene), started as the splash page starts it, with Sonic loaded from
/// Resources by CharacterLoader.
/// </summary>
public class RunnerTests : GameTest
{
    private int m_startRunningCount;

    [SetUp]
    public void FreshLaunch()
    {
        new TrackTests().FreshLaunch();
        m_startRunningCount = 0;
    }

    private void Event_StartRunning()
    {
        m_startRunningCount++;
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
        movement.m_jumpingHeight = Curve(0f, 0f, 0.3f, 1f, 0.6f, 0f);
        movement.m_slamSpeed = Curve(0f, 1f, 0.3f, 1f);
        movement.m_rollingSpeedMultiplier = Curve(0f, 1f, 0.8f, 1f);
        movement.m_dashpaddingSpeedMultiplier = Curve(0f, 1.5f, 1f, 1f);
        movement.m_postEventAcceleration = Curve(0f, 0f, 1f, 1f);
        movement.m_deathReboundVelocityY = Curve(0f, 2f, 0.5f, -4f);
        movement.m_deathTripVelocityY = Curve(0f, 1f, 0.5f, -4f);
        movement.m_deathReboundZVelocity = -2f;
        defaults.m_characterSwapControllerParameters.m_leavingCurve = Curve(0f, 0f, 0.5f, 1f);
        defaults.m_characterSwapControllerParameters.m_arrivingCurve = Curve(0f, 0f, 0.5f, 1f);
        defaults.m_enerbeamControllerParameters.m_enerbeamWhipModel = new GameObject("Whip");

        GameObject cameraDummy = new GameObject("CameraDummy");
        Team team = new GameObject("Team").AddComponent<Team>();
        typeof(Team).GetField("m_cameraDummy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(team, cameraDummy.transform);

        game.AddComponent<PlayerStateManager>();
        game.AddComponent<SpriteInventory>();
        game.AddComponent<CharacterLoader>();
        game.AddComponent<CameraStateMachine>();
        game.AddComponent<Scoring>();
        game.AddComponent<Combo>();
        game.AddComponent<Dashing>();
        game.AddComponent<PlayerStats>();
        game.AddComponent<PauseSystem>();
        game.AddComponent<BonusReviveController>();
        game.AddComponent<RingExplosion>();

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
        typeof(GameFlow).GetField("m_gameSwipe", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(flow, gameSwipe);
    }

    /// <summary>
    /// Boots the track and the game scene, then starts a free run as SplashPage.StartGame does and
    /// steps until it is running.
    /// </summary>
    private Character StartRun()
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
        HLEventDispatch.RegisterInterest("StartRunning", this);
        Engine.Step();
        HLPropertyStore.Key = "PROPERTY_STORE_KEY";
        HLPropertyStore.Load();
        Assert.IsTrue(Engine.RunUntil(() => TrackResourcesManager.IsLoaded && TracksManager.Instance != null, 600));
        HLEventDispatch.GenerateEvent("InitialGameLoadComplete");

        // As SplashPage.Show: with no team chosen, Sonic runs alone.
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
}
