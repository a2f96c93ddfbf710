using System.IO;
using UnityEngine;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.AgeLimit;
using SonicDash.Analytics;
using SonicDash.Audio;
using SonicDash.Cameras;
using SonicDash.Constants;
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
using SonicDash.Player.Components;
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
        DeviceFeatures(Make<SupportedFeatures>());
        // Shader LOD per SupportedDevices.Type: 300 for the iOS types and AndroidHi, 200 mid, 100 low.
        int[] shaderLods = new int[System.Enum.GetValues(typeof(SupportedDevices.Type)).Length];
        for (int i = 0; i < shaderLods.Length; ++i)
        {
            shaderLods[i] = i == (int)SupportedDevices.Type.AndroidLo ? 100 : i == (int)SupportedDevices.Type.AndroidMid ? 200 : 300;
        }
        Set(Make<SupportedShaderLOD>(), "m_shaderLods", shaderLods);
    }

    /// <summary>
    /// The device tiers' features: each feature with the Android tiers that have it (Hi, Mid, Lo).
    /// </summary>
    private static void DeviceFeatures(SupportedFeatures features)
    {
        const string H = "H", M = "M", L = "L";
        var table = new (SupportedFeatures.FeatureType, string[])[]
        {
            (SupportedFeatures.FeatureType.HiResTextures, new[] { H }),
            (SupportedFeatures.FeatureType.Target60FPS, new[] { H }),
            (SupportedFeatures.FeatureType.ProjectorShadows, new[] { H }),
            (SupportedFeatures.FeatureType.DenseScenics, new[] { H, M }),
            (SupportedFeatures.FeatureType.AmbientLighting, new[] { H, M }),
            (SupportedFeatures.FeatureType.LowEndParticles, new[] { L }),
            (SupportedFeatures.FeatureType.HighEndParticles, new[] { H }),
            (SupportedFeatures.FeatureType.TrackBendShader, new[] { H, M, L }),
            (SupportedFeatures.FeatureType.MediumQualitySetting, new[] { M }),
            (SupportedFeatures.FeatureType.HighQualitySetting, new[] { H }),
            (SupportedFeatures.FeatureType.Ads, new[] { H, M, L }),
            (SupportedFeatures.FeatureType.SkyboxEnabled, new[] { H, M }),
        };
        System.Collections.IList list = (System.Collections.IList)Field(features, "m_features").GetValue(features);
        System.Type entryType = Field(features, "m_features").FieldType.GetGenericArguments()[0];
        foreach (var (feature, tiers) in table)
        {
            BitFlags32 devices = new BitFlags32();
            devices.setIndex((int)SupportedDevices.Type.AndroidHi, System.Array.IndexOf(tiers, H) >= 0);
            devices.setIndex((int)SupportedDevices.Type.AndroidMid, System.Array.IndexOf(tiers, M) >= 0);
            devices.setIndex((int)SupportedDevices.Type.AndroidLo, System.Array.IndexOf(tiers, L) >= 0);
            object entry = System.Activator.CreateInstance(entryType, true);
            Set(entry, "m_featureType", feature);
            Set(entry, "m_supportedDevices", devices);
            list.Add(entry);
        }
    }

    /// <summary>
    /// The managers every part of the game shares: profile, server, inventory, settings, audio,
    /// analytics, sprites and events.
    /// </summary>
    private static void BuildCommon()
    {
        Make<PlayerStateManager>();
        // A sold sprite pays rings by its level (durable, Level1 to Level15) or its rank (consumable).
        SpriteSellPrices sellPrices = Make<SpriteDatabase>().gameObject.AddComponent<SpriteSellPrices>();
        Set(sellPrices, "m_durableSellPrices", new[] { 50, 100, 150, 200, 250, 300, 350, 400, 450, 500, 550, 600, 650, 700, 750 });
        Set(sellPrices, "m_consumableSellPrices", new[] { 25, 50, 100 });
        Make<ServerDispatch>();
        Make<ServerDispatchEvents>();
        Make<Telemetry>();
        Make<NotificationManager>();
        Make<BootNotificationHandler>();
        Make<GlobalSettings>();
        Make<AgeLimitManager>();
        Make<TimeScaler>();

        GameObject music = Make("MusicManager");
        MusicManager musicManager = Set(music.AddComponent<MusicManager>(), "m_audioPlayer", music.AddComponent<AudioSource>());
        Set(musicManager, "m_menuClip", new AudioClip { name = "MenuMusic", length = 90f });
        Set(musicManager, "m_junctionClip", new AudioClip { name = "JunctionMusic", length = 30f });
        nwPrefabPool audioSources = Make<nwPrefabPool>("CommonAudio");
        AddPool(audioSources, Prefab("AudioSource", typeof(AudioSource)), 4);
        Set(audioSources.gameObject.AddComponent<CommonAudio>(), "m_audio", new[] { new AudioClip { name = "ButtonPositive" }, new AudioClip { name = "ButtonNegative" } });

        Make<Currency>();
        Make<CharacterUnLocks>();
        CharacterAbilities(Set(Make<CharacterAbilityLevels>(), "m_characterUpgradeProductIDs", Vendor.Constants.CharacterUpgradeName));
        // A scene's string array holds empty strings, never null: None and the first character have no unlock product.
        string[] unlockProducts = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(string.Empty, System.Enum.GetValues(typeof(CharacterDefines.Type)).Length));
        unlockProducts[(int)CharacterDefines.Type.Tails] = Vendor.Constants.CharacterTailsName;
        unlockProducts[(int)CharacterDefines.Type.Knuckles] = Vendor.Constants.CharacterKnucklesName;
        unlockProducts[(int)CharacterDefines.Type.Amy] = Vendor.Constants.CharacterAmyName;
        unlockProducts[(int)CharacterDefines.Type.Sticks] = Vendor.Constants.CharacterSticksName;
        Set(Make<CharacterUnLockCosts>(), "CharacterUnlockProducts", unlockProducts);
        Make<SpriteInventory>();
        Make<SpritePackManager>();
        // Buying the drop early costs by the minutes left: the SpriteDrop product's price 0 from 0, 1 from 2, 2 from 4 minutes.
        Set(Make<SpriteDropManager>(), "m_priceThresholdsInMinutes", new[] { 0, 2, 4 });
        Make<InboxManager>();
        Make<TicketManager>();
        Make<VipManager>();
        // The XP to go from each level to the next (the player's level rises as the XP passes their sum).
        Set(Make<XPManager>(), "m_xpThresholds", new[] { 100, 200, 400, 800, 1600, 3200, 6400, 12800, 25600, 51200 });
        Make<EventsController>();
        Make<PlayerStats>();
        Achievements(Make<AchievementsManager>());
        // The tutorial's end is saved when reached (a finished or skipped tutorial stays finished on the next launch).
        FTUEManager ftue = Set(Make<FTUEManager>(), "m_SaveOnPhaseStart", new[] { "FTUE_Final" });
        // The tutorial steps it logs to telemetry: the first run's death, the third character bought.
        Set(ftue, "m_firstRunDeathTelemetry", FTUEStep(ftue.transform, "FTUE_FirstRunDeath", "First run death"));
        Set(ftue, "m_purchase3rdCharacterTelemetry", FTUEStep(ftue.transform, "FTUE_Purchase3rdCharacter", "Third character purchased"));
        Make<DebugToggleManager>();
        Make<FrameTime>();
        Make<TimeDelta>();
    }

    /// <summary>A tutorial step's telemetry event, logged once.</summary>
    private static FTUEActionTelemetryEvent FTUEStep(Transform parent, string id, string name)
    {
        FTUEActionTelemetryEvent step = Make<FTUEActionTelemetryEvent>(id, parent);
        step.StepID = id;
        step.StepName = name;
        return step;
    }

    /// <summary>
    /// The platform achievements, the manager's children (each saved under its object's name): one
    /// per kind, with its ids, its target (0: the first time completes it) and its strings.
    /// </summary>
    private static void Achievements(AchievementsManager manager)
    {
        var table = new (Achievement.AchievementType Type, int Target, bool Partial, bool Maximum)[]
        {
            (Achievement.AchievementType.UnlockCharacter, 0, false, false),
            (Achievement.AchievementType.UpgradeCharacter, 0, false, false),
            (Achievement.AchievementType.UnlockSprite, 0, false, false),
            (Achievement.AchievementType.EvolveSprite, 1, true, false),
            (Achievement.AchievementType.PlayEvent, 0, false, true),
            (Achievement.AchievementType.IncreaseRanking, 0, false, false),
            (Achievement.AchievementType.ReachRankingLevel, 1, false, false),
            (Achievement.AchievementType.ReachXPLevel, 10, false, false),
            (Achievement.AchievementType.CompleteMission, 10, false, false),
        };
        for (int i = 0; i < table.Length; ++i)
        {
            Achievement achievement = Make<Achievement>("Achievement_" + table[i].Type, manager.transform);
            Set(achievement, "m_AchievementID", "achievement_" + i);
            Set(achievement, "m_AchievementID_Google", "achievement_" + i);
            Set(achievement, "m_Type", table[i].Type);
            Set(achievement, "m_NumericalTarget", table[i].Target);
            Set(achievement, "m_Partial", table[i].Partial);
            Set(achievement, "m_Maximum", table[i].Maximum);
            achievement.SetTitleStringId((LanguageStringIdentifier)System.Enum.Parse(typeof(LanguageStringIdentifier), "ACHIEVEMENT_" + i + "_TITLE"));
            achievement.SetInfoStringId((LanguageStringIdentifier)System.Enum.Parse(typeof(LanguageStringIdentifier), "ACHIEVEMENT_" + i + "_INFO"));
        }
    }

    /// <summary>
    /// Each character's upgradable ability, beside the levels that read them: a score multiplier
    /// on one criterion, one value per upgrade level.
    /// </summary>
    private static void CharacterAbilities(CharacterAbilityLevels levels)
    {
        CharacterDefines.Type[] characters = { CharacterDefines.Type.Sonic, CharacterDefines.Type.Tails, CharacterDefines.Type.Knuckles, CharacterDefines.Type.Amy, CharacterDefines.Type.Sticks };
        Scoring.ScoreCriteria[] criteria = { Scoring.ScoreCriteria.DistanceCovered, Scoring.ScoreCriteria.RingsCollected, Scoring.ScoreCriteria.EnemiesDestroyed, Scoring.ScoreCriteria.Combo, Scoring.ScoreCriteria.NearMiss };
        for (int i = 0; i < characters.Length; ++i)
        {
            ScoreMultiplier ability = levels.gameObject.AddComponent<ScoreMultiplier>();
            ability.AffectsCharacterType = characters[i];
            Set(ability, "m_affectsScoreModifier", criteria[i]);
            Set(ability, "m_multipliers", new[] { 1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f, 1.8f, 1.9f });
            // The text the multiplier's percentage fills in: the ability's long description (its name, SCORE_MULTIPLIER_<CHARACTER>, is shown as it is).
            Set(ability, "m_abilityMultiplierStringID", "SCORE_MULTIPLIER_" + characters[i].ToString().ToUpperInvariant() + "_LONG");
            Set(ability, "m_abilityNameShortStringID", "SCORE_MULTIPLIER_" + characters[i].ToString().ToUpperInvariant() + "_SHORT");
        }
    }

    /// <summary>
    /// The track: the track owner's scene file (Assets/Scenes/s_tracks.json: pools, resources,
    /// generators, TracksManager and the sections its fields name), whose root is instantiated, and
    /// the zone's lighting and the track bend.
    /// </summary>
    private static void BuildTracks()
    {
        WWW file = new WWW(Path.Combine(Application.dataPath, "Scenes", "s_tracks.json"));
        Object.Instantiate(file.assetBundle.mainAsset).name = "s_tracks";

        LightingManager lighting = Make<LightingManager>();
        ZoneLighting tunnelLight = Make<ZoneLighting>("Tunnel Lighting", lighting.transform);
        SetEntries(tunnelLight, "m_lightingData", 1);
        // One entry, for shader LOD 100 and up (ZoneLighting picks the nearest LOD at or below the maximum).
        Set(((System.Array)Field(tunnelLight, "m_lightingData").GetValue(tunnelLight)).GetValue(0), "m_shaderLOD", 100);
        tunnelLight.gameObject.SetActive(false);
        Set(lighting, "m_tunnelLight", tunnelLight);

        Animation bend = Make("Global Bend").AddComponent<Animation>();
        bend.playAutomatically = false;
        for (int difficulty = TracksManager.MaxDifficultyLevel; difficulty >= 1; --difficulty)
        {
            bend.clip = new AnimationClip { name = "Bend_" + difficulty, length = 8f };
        }
        bend.gameObject.AddComponent<GlobalBendShader>();
        Make<BoundsExtenderManager>();
    }

    /// <summary>
    /// The run: the flow that starts and ends it (with the game swipe), the team, its loader and
    /// the characters' default tuning, scoring, the gameplay controllers, the camera and the cutscene.
    /// </summary>
    private static void BuildGame()
    {
        GameSwipe swipe = Make<GameSwipe>("Game Swipe");
        Animation animation = swipe.gameObject.AddComponent<Animation>();
        animation.playAutomatically = false;
        animation.clip = SwipeClip();
        Set(swipe.gameObject.AddComponent<MusicChangeController>(), "targetVolume", 1f);
        Set(swipe.gameObject.AddComponent<SonicDash.UI.OpenOverlayPage>(), "m_pageToOpen", OverlayPageIdentifier.ingameHUD);
        Set(Make<GameFlow>(), "m_gameSwipe", swipe);

        GameObject team = Make("Team");
        Set(team.AddComponent<Team>(), "m_cameraDummy", Make("Camera Dummy").transform);
        Make<CharacterLoader>();
        DefaultTuning(Make<CharacterDefaultParameters>());
        // Points per metre, ring, orb, enemy, obstacle, dash pad, spring, near miss, combo, hoop.
        Set(Make<Scoring>(), "m_baseScoreValues", new float[] { 1f, 10f, 10f, 100f, 50f, 10f, 10f, 25f, 0f, 50f });
        // Rings collected in a row chain into the combo (the criteria that count toward it, by ScoreCriteria).
        bool[] comboCriteria = new bool[System.Enum.GetValues(typeof(Scoring.ScoreCriteria)).Length];
        comboCriteria[(int)Scoring.ScoreCriteria.RingsCollected] = true;
        Set(Make<Combo>(), "m_isComboCriteria", comboCriteria);
        // One description per stage criterion (rings, enemies, distance, combo), as the scene lists them beside the criteria.
        Set(Make<StageScoreMultiplier>(), "m_possibleCriteriasDescriptions", new[] { LanguageStringIdentifier.SCORE_MULTIPLIER_SHORT_SONIC,
            LanguageStringIdentifier.SCORE_MULTIPLIER_SHORT_ENEMIES, LanguageStringIdentifier.SCORE_MULTIPLIER_SHORT_DISTANCE, LanguageStringIdentifier.SCORE_MULTIPLIER_SHORT_COMBO });
        Make<Magnetizer>();
        Make<Dashing>();
        // The first character's signature ability: while it dashes, enemies ahead are smashed and pay rings.
        Set(Make<DashAttackController>(), "m_characterSetups", new[] { new DashAttackController.DashAttackCharacterSetup
            { m_character = CharacterDefines.Type.Sonic, m_abilityNameStringID = "SIGNATURE_ABILITY_SONIC" } });
        Make<UnbreakableComboController>();
        Make<BonusReviveController>();
        // The rings a hit knocks loose burst from the runner: its particle system.
        RingExplosion ringExplosion = Make<RingExplosion>();
        Set(ringExplosion, "m_ringParticles", ringExplosion.gameObject.AddComponent<ParticleSystem>());
        Make<SpriteLoader>();
        Make<PauseSystem>();
        Set(Make<IntroCutscene>(), "m_cutscenePrefab", CutscenePrefab());
        Make<InputController>();
        Make("ParticleManager").AddComponent(typeof(EntryPoint).Assembly.GetType("SonicDash.Particles.ParticleManager"));

        GameObject camera = Make("Main Camera", null, "MainCamera");
        Set(camera.AddComponent<CameraController>(), "m_mainCamera", camera.AddComponent<Camera>());
        // Its draw distances, on every device type: the far clip at 200 m, each layer culled at 1000 m.
        camera.AddComponent<CameraDrawDistanceConfiguration>();
        Make<CameraStateMachine>();
    }

    /// <summary>
    /// The run's opening cutscene: a camera shot from one proxy, the camera and Eggman animators,
    /// 3 seconds long (the short version skips the first 2).
    /// </summary>
    private static Cutscene CutscenePrefab()
    {
        GameObject prefab = Prefab("Intro Cutscene", typeof(Cutscene));
        Cutscene cutscene = prefab.GetComponent<Cutscene>();
        Set(cutscene, "m_cameraProxies", new[] { PrefabChild<CameraProxy>(prefab, "Camera Proxy") });
        Set(cutscene, "m_cameraAnimators", new[] { PrefabChild<Animator>(prefab, "Cutscene Camera") });
        Set(cutscene, "m_eggmanAnimator", PrefabChild<Animator>(prefab, "Eggman"));
        return cutscene;
    }

    /// <summary>
    /// The characters' shared tuning, as the runner's owner set it: lane change, jump, slam, roll,
    /// dash pad, death and revive curves, the animation's lean and gradient curves, the team swap's curves, the enerbeam whip
    /// and the runner's colliders.
    /// </summary>
    private static void DefaultTuning(CharacterDefaultParameters defaults)
    {
        MainTrackMovementControllerParameters movement = defaults.m_mainTrackMovementControllerParameters;
        movement.m_laneChangeRatio = Curve(0f, 0f, 0.25f, 1f);
        movement.m_laneChangeRatioRails = Curve(0f, 0f, 0.25f, 1f);
        // A lane change on the rails hops from rail to rail: up 1 unit halfway across, down at the end.
        movement.m_railsLaneChangeJumpHeight = Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
        movement.m_jumpingHeight = Curve(0f, 0f, 0.3f, 1f, 0.6f, 0f);
        // A slam drops the runner at 30 units a second (half a second from a spring's apex).
        movement.m_slamSpeed = Curve(0f, 30f, 0.3f, 30f);
        movement.m_rollingSpeedMultiplier = Curve(0f, 1f, 0.8f, 1f);
        movement.m_dashpaddingSpeedMultiplier = Curve(0f, 1.5f, 1f, 1f);
        movement.m_postEventAcceleration = Curve(0f, 0f, 1f, 1f);
        movement.m_deathReboundVelocityY = Curve(0f, 2f, 0.5f, -4f);
        movement.m_deathTripVelocityY = Curve(0f, 1f, 0.5f, -4f);
        movement.m_deathReboundZVelocity = -2f;
        // After a revive the runner picks up from half speed to full over two seconds.
        movement.m_speedMultiplierOnRevive = new SonicDash.Utils.SpeedDescriptor.SpeedHolder { m_ProgressCurve = Curve(0f, 0f, 1f, 1f), m_minSpeed = 0.5f, m_MaxSpeed = 1f, m_Duration = 2f };
        // Each blue ring adds 10 to the dash meter of 100: ten fill it.
        defaults.m_characterParameters.m_dashingChargePerRing = 10f;
        defaults.m_animationControllerParameters.m_leanCurve = Curve(0f, 0f, 1f, 0f);
        defaults.m_animationControllerParameters.m_gradientAnimationMultiplier = Curve(0f, 1f, 360f, 1f);
        defaults.m_characterSwapControllerParameters.m_leavingCurve = Curve(0f, 0f, 0.5f, 1f);
        defaults.m_characterSwapControllerParameters.m_arrivingCurve = Curve(0f, 0f, 0.5f, 1f);
        defaults.m_enerbeamControllerParameters.m_enerbeamWhipModel = Make("Enerbeam Whip", defaults.transform);
        // The runner's body as the track's triggers meet it: standing (capsule) and rolling (sphere).
        GameObject collidables = Prefab("Character Collidables", typeof(CapsuleCollider), typeof(SphereCollider));
        CapsuleCollider standing = collidables.GetComponent<CapsuleCollider>();
        standing.center = new Vector3(0f, 0.5f, 0f);
        standing.radius = 0.3f;
        standing.height = 1f;
        SphereCollider rolling = collidables.GetComponent<SphereCollider>();
        rolling.center = new Vector3(0f, 0.3f, 0f);
        rolling.radius = 0.3f;
        defaults.m_characterCollidables = collidables;
    }

    /// <summary>A curve through (time, value) pairs.</summary>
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
    /// The swipe across the screen between menu and run: it covers the screen at its middle
    /// (TriggerLoading, where GameFlow holds it while the run is made ready) and starts the run as
    /// it clears (the in-run HUD opened, then TriggerStartRunning).
    /// </summary>
    private static AnimationClip SwipeClip()
    {
        AnimationClip clip = new AnimationClip();
        clip.name = "GameSwipe";
        clip.length = 1.0f;
        clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "TriggerLoading" });
        clip.AddEvent(new AnimationEvent { time = 0.95f, functionName = "OpenPage" });
        clip.AddEvent(new AnimationEvent { time = 1.0f, functionName = "TriggerStartRunning" });
        // As the swipe clears, the zone's music takes over (MusicChangeController, beside GameSwipe).
        clip.AddEvent(new AnimationEvent { time = 1.0f, functionName = "TransitionCurrentMusicToZoneMusic" });
        return clip;
    }
}
