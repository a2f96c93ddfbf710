using UnityEngine;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.AgeLimit;
using SonicDash.Analytics;
using SonicDash.Audio;
using SonicDash.Cameras;
using SonicDash.DebugToggle;
using SonicDash.Events;
using SonicDash.Flow;
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Loaders;
using SonicDash.Missions;
using SonicDash.Objects;
using SonicDash.Particles;
using SonicDash.Player;
using SonicDash.Rings;
using SonicDash.Skybox;
using SonicDash.Sprites;
using SonicDash.Track;
using SonicDash.Vip;
using SonicDash.XP;

/// <summary>The game's scenes other than the GUI: managers and the content objects the jobs read.</summary>
public static partial class Scenes
{
    /// <summary>
    /// The build's first scene: the entry point, the loading screen, the canvas cameras and the
    /// loaders that EntryPoint waits on before it loads the other scenes (asset bundles, strings).
    /// </summary>
    private static void BuildBoot()
    {
        Set(Make<EntryPoint>(), "m_entryMode", EntryPoint.Mode.Boot);

        GameObject loadingScreen = Make("Loading Screen");
        Canvas bootCanvas = Make<Canvas>("Boot Canvas");
        BootFlow bootFlow = Make<BootFlow>();
        Set(bootFlow, "m_canvas", bootCanvas);
        Set(bootFlow, "m_objectsToDestroy", new[] { loadingScreen });

        Make("Background Camera", null, "Background Camera").AddComponent<Camera>();
        Make("Menu Camera", null, "Menu Camera").AddComponent<Camera>();
        Make("Dialog Camera", null, "Dialog Camera").AddComponent<Camera>();

        GameObject assets = Make("AssetManager");
        assets.AddComponent<AssetBundleManager>();
        assets.AddComponent<AssetManager>();

        GameObject language = Make("Language");
        language.AddComponent<HLLanguageState>();
        Set(language.AddComponent<HLLanguageStrings>(), "m_stringFile", "Strings");
        HLLanguageUtilities utilities = language.AddComponent<HLLanguageUtilities>();
        Set(utilities, "m_separatorStringID", "NUMBER_SEPARATOR");
        Set(utilities, "m_decimalSeparatorStringID", "DECIMAL_SEPARATOR");

        Make<AlleLorController>();
        Make<SupportedDevices>();
        Make<SupportedFeatures>();
    }

    /// <summary>
    /// The managers every part of the game shares: profile, server, inventory, settings, audio,
    /// analytics, sprites and events.
    /// </summary>
    private static void BuildCommon()
    {
        Make<PlayerStateManager>();
        Make<SpriteDatabase>();
        Make<ServerDispatch>();
        Make<ServerDispatchEvents>();
        Make<Telemetry>();
        Make<NotificationManager>();
        Make<BootNotificationHandler>();
        Make<GlobalSettings>();
        Make<AgeLimitManager>();
        Make<TimeScaler>();

        GameObject music = Make("MusicManager");
        Set(music.AddComponent<MusicManager>(), "m_audioPlayer", music.AddComponent<AudioSource>());
        CommonAudio commonAudio = Make<CommonAudio>();
        Set(commonAudio, "m_audio", new[] { new AudioClip { name = "ButtonPositive" }, new AudioClip { name = "ButtonNegative" } });
        AddPool(commonAudio.gameObject.AddComponent<nwPrefabPool>(), "AudioSource", 4, typeof(AudioSource));

        Make<Currency>();
        Make<CharacterUnLocks>();
        Make<CharacterAbilityLevels>();
        Make<CharacterUnLockCosts>();
        Make<SpriteInventory>();
        Make<SpritePackManager>();
        Make<SpriteDropManager>();
        Make<InboxManager>();
        Make<TicketManager>();
        Make<VipManager>();
        Make<XPManager>();
        Make<EventsController>();
        Make<PlayerStats>();
        Make<AchievementsManager>();
        Make<FTUEManager>();
        Make<DebugToggleManager>();
    }

    /// <summary>The track: its manager, generators, resources, scenery, lighting and power-ups.</summary>
    private static void BuildTracks()
    {
        Make<TrackResourcesManager>();
        Make<TracksManager>();
        Make<ScenicGenerator>();
        Make<SkyboxController>();
        LightingManager lighting = Make<LightingManager>();
        ZoneLighting tunnelLight = Make<ZoneLighting>("Tunnel Lighting", lighting.transform);
        SetEntries(tunnelLight, "m_lightingData", 1);
        tunnelLight.gameObject.SetActive(false);
        Set(lighting, "m_tunnelLight", tunnelLight);

        Animation bend = Make("Global Bend").AddComponent<Animation>();
        bend.playAutomatically = false;
        for (int difficulty = TracksManager.MaxDifficultyLevel; difficulty >= 1; --difficulty)
        {
            bend.clip = new AnimationClip { name = "Bend_" + difficulty, length = 8f };
        }
        bend.gameObject.AddComponent<GlobalBendShader>();
        Make<PowerUpManager>();
        Make<BoundsExtenderManager>();
    }

    /// <summary>The vendor and the products it sells (found by Vendor.Load with FindObjectsOfType).</summary>
    private static void BuildVendor()
    {
        Make<Vendor>();
        Make<CurrencyShop>();
    }

    /// <summary>
    /// The run: the flow that starts and ends it (with the game swipe), the team and its loader,
    /// scoring, gameplay controllers, the camera and the cutscene.
    /// </summary>
    private static void BuildGame()
    {
        GameSwipe swipe = Make<GameSwipe>("Game Swipe");
        Animation animation = swipe.gameObject.AddComponent<Animation>();
        animation.playAutomatically = false;
        animation.clip = SwipeClip();
        swipe.gameObject.SetActive(false);
        Set(Make<GameFlow>(), "m_gameSwipe", swipe);

        GameObject team = Make("Team");
        Set(team.AddComponent<Team>(), "m_cameraDummy", Make("Camera Dummy", team.transform).transform);
        Make<CharacterLoader>();
        Make<CharacterDefaultParameters>();
        Make<Scoring>();
        Make<Combo>();
        Make<StageScoreMultiplier>();
        Make<Magnetizer>();
        Make<Dashing>();
        Make<DashAttackController>();
        Make<UnbreakableComboController>();
        Make<BonusReviveController>();
        Make<RingExplosion>();
        Make<SpriteLoader>();
        Make<PauseSystem>();
        Make<IntroCutscene>();
        Make<InputController>();
        Make("ParticleManager").AddComponent(typeof(EntryPoint).Assembly.GetType("SonicDash.Particles.ParticleManager"));

        GameObject camera = Make("Main Camera", null, "MainCamera");
        Set(camera.AddComponent<CameraController>(), "m_mainCamera", camera.AddComponent<Camera>());
        Make<CameraStateMachine>();
    }

    /// <summary>
    /// The swipe across the screen between menu and run: it covers the screen at its middle
    /// (TriggerLoading, where GameFlow holds it while the run is made ready) and starts the run as
    /// it clears (TriggerStartRunning).
    /// </summary>
    private static AnimationClip SwipeClip()
    {
        AnimationClip clip = new AnimationClip();
        clip.name = "GameSwipe";
        clip.length = 1.0f;
        clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "TriggerLoading" });
        clip.AddEvent(new AnimationEvent { time = 1.0f, functionName = "TriggerStartRunning" });
        return clip;
    }

    /// <summary>The missions: children of the "MissionManager" object (Mission.cs finds it by name).</summary>
    private static void BuildMissions()
    {
        Make<MissionManager>("MissionManager");
    }

    /// <summary>The daily login bonus manager and its days, "DLV_&lt;day&gt;" objects carrying Rewards.</summary>
    private static void BuildDailyLoginBonuses()
    {
        Make<DailyLoginBonusManager>();
    }

    /// <summary>The prize managers and the prize boxes they award.</summary>
    private static void BuildPrizes()
    {
        Make<PrizeManager>();
        Make<PrizeBoxManager>();
        Make<DistancePrizeManager>();
    }
}
