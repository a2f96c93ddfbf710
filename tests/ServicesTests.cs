using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Lorsalio;
using NUnit.Framework;
using SonicDash;
using SonicDash.AgeLimit;
using SonicDash.Audio;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// Age gate, settings and audio, deep links, telemetry, native bridge, ads,
/// real-money purchase, device tiers: each on the game booted through the host's scene
/// loader, driven as the program's typed commands drive it (ScreenCommands: press, drag, send).
/// </summary>
public class ServicesTests : GameTest
{
    /// <summary>Counts and keeps the arguments of the events the jobs raise.</summary>
    private class Listener
    {
        public readonly List<string> Raised = new List<string>();
        public readonly List<object[]> Args = new List<object[]>();

        public Listener(params string[] events)
        {
            foreach (string name in events)
            {
                HLEventDispatch.RegisterInterest(name, this);
            }
        }

        private void Add(string name, params object[] args) { Raised.Add(name); Args.Add(args); }
        private void Event_PlayersAgeSet(PlayerStateWriter writer) { Add("PlayersAgeSet"); }
        private void Event_LorsalioPlugIns_InitialisedOnBoot() { Add("LorsalioPlugIns_InitialisedOnBoot"); }
        private void Event_LorsalioPlugIns_InitialisedOnGame() { Add("LorsalioPlugIns_InitialisedOnGame"); }
        private void Event_PaymentFailed(string id, PaymentErrorCode code) { Add("PaymentFailed", id, code); }
        private void Event_ProvideContent(string id, int quantity, ProvideContentSource source, string a, string b, string c, string d, string e, long time, string f) { Add("ProvideContent", id, quantity, source); }
    }

    private Listener m_events;

    [SetUp]
    public void ListenToTheGame()
    {
        m_events = new Listener("PlayersAgeSet", "LorsalioPlugIns_InitialisedOnBoot", "LorsalioPlugIns_InitialisedOnGame", "PaymentFailed", "ProvideContent");
    }

    /// <summary>Launches the program to its landing page, then the half second the host steps after a typed line.</summary>
    private static void Launch()
    {
        Boot();
        Engine.Step(30);
    }

    /// <summary>A typed host line (press / drag / send), then the half second the host steps after it.</summary>
    private static void Type(string line)
    {
        Assert.IsTrue(ScreenCommands.Feed(line.Split(' ')), line);
        Engine.Step(30);
    }

    private static T Named<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    private static AudioSource Music
    {
        get { return MusicManager.Instance.GetComponent<AudioSource>(); }
    }

    private static void StartTheRun()
    {
        StartRun();
        Engine.Step(2);
    }

    // The settings page's age button opens the age gate; a birth date picked on its pickers
    // gives an age under 13, which is stored, and GlobalSettings turns the notifications off.
    [Test]
    public void AnAgeUnder13PickedAtTheGateIsStoredAndTurnsTheNotificationsOff()
    {
        Launch();
        Type("press Settings Button");
        Type("press Age Button");
        Assert.IsInstanceOf<AgeGateDialog>(DialogSystem.Instance.CurrentPage);

        Type("press Day Picker");
        Type("press Month Picker");
        // The year picker starts at 1980 and moves a year per 20 pixels: up to six years ago.
        Type("drag Year Picker " + (DateTime.UtcNow.Year - 6 - 1980) * 20);
        Type("press Confirm Age Button");

        CollectionAssert.Contains(m_events.Raised, "PlayersAgeSet");
        Assert.That(PlayerState.Instance.PlayersAge, Is.InRange(5, 6));
        Assert.IsFalse(PlayerState.Instance.FriendsNotificationEnabled);
        Assert.IsFalse(GlobalSettings.Instance.GetNotificationsEnabled());
        Assert.IsFalse(AgeLimitManager.Instance.IsOldEnough);
        Assert.IsNull(DialogSystem.Instance.CurrentPage);
        Assert.AreEqual(1, m_events.Raised.FindAll(e => e == "PlayersAgeSet").Count, "one per confirm");
    }

    // Error path: once an age is stored it cannot be changed again within the cooldown: the
    // settings page's age button follows AgeLimitHelper.CanChangeAge and no longer opens the gate.
    [Test]
    public void TheAgeCannotBeChangedAgainWithinTheCooldown()
    {
        Launch();
        Type("press Settings Button");
        Assert.IsTrue(Named<UnityEngine.UI.Button>("Age Button").interactable, "no age set yet");
        Type("press Age Button");
        Type("press Day Picker");
        Type("press Month Picker");
        Type("drag Year Picker " + (DateTime.UtcNow.Year - 30 - 1980) * 20);
        Type("press Confirm Age Button");

        Assert.IsFalse(Named<UnityEngine.UI.Button>("Age Button").interactable);
        Type("press Age Button");
        Assert.IsTrue(DialogSystem.Instance.Empty);
    }

    // The menu music plays from the boot; the settings toggles change GlobalSettings and the
    // profile, and a fresh launch keeps them; the run's start plays the zone's opening clip.
    [Test]
    public void SettingsTogglesSurviveARelaunch_AndTheMusicFollowsTheBootAndTheRun()
    {
        Launch();
        Assert.AreEqual("MenuMusic", Music.clip.name);
        Assert.IsTrue(Music.isPlaying && Music.loop);

        Type("press Settings Button");
        Type("press Music Toggle");
        Type("press Ticket Notifications Toggle");
        Assert.AreEqual(0f, GlobalSettings.Instance.MusicVolume);
        Assert.AreEqual(0f, Music.volume);

        Relaunch();
        Engine.Step(30);
        Assert.AreEqual(0f, GlobalSettings.Instance.MusicVolume);
        Assert.AreEqual(0f, Music.volume);
        Assert.IsFalse(PlayerState.Instance.TicketNotificationEnabled);
        Type("press Settings Button");
        Assert.IsFalse(Named<UnityEngine.UI.Toggle>("Music Toggle").isOn);
        Assert.IsTrue(Named<UnityEngine.UI.Toggle>("SFX Toggle").isOn);

        StartTheRun();
        Assert.AreEqual("Zone1SlowMusic", Music.clip.name);
        Assert.IsTrue(Music.isPlaying);
        Assert.IsFalse(Music.loop);
    }

    // This build has no notification service, so the boot handles none and opens the landing
    // page; a deep link's GoToPage then opens its page once the tutorial is over.
    [Test]
    public void ADeepLinksGoToPageOpensThatPage()
    {
        Launch();
        Assert.AreEqual("landing", MenuSystem.Instance.CurrentPage.Identifier);
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();

        DeepLinkingUtilities.HandleReceivedNotifications(false, DeepLinkingUtilities.GoToPageNotificationAction, new Dictionary<string, string> { { "action", "GoToPage" }, { "pageName", "settings" } });
        Engine.Step(30);

        Assert.IsInstanceOf<SettingsPage>(MenuSystem.Instance.CurrentPage);
    }

    // Each event Telemetry builds reaches AlleLor.Analytics, whose Android call this build
    // lacks (AndroidJavaException, caught there): session info and boot time at the boot's end, an
    // in-app purchase the store delivers, a character upgrade, a stage's end when the runner leaves
    // a tunnel.
    [Test]
    public void TelemetryHandsItsEventsToAnalytics()
    {
        List<string> sent = new List<string>();
        EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs> watch = (sender, e) =>
        {
            MethodBase[] calls = new StackTrace().GetFrames().Select(f => f.GetMethod()).ToArray();
            int send = Array.FindIndex(calls, m => m != null && m.DeclaringType == typeof(AlleLor.Analytics) && m.Name == "SendTelemetryEvent");
            if (e.Exception is AndroidJavaException && send >= 0)
            {
                sent.Add(calls[send + 1].Name);
            }
        };
        AppDomain.CurrentDomain.FirstChanceException += watch;
        try
        {
            Launch();
            CollectionAssert.IsSubsetOf(new[] { "A23_BootTime", "A6_SessionInfo" }, sent);
            Assert.AreEqual(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.NumSessions_TotalProfile));

            UnityEngine.Object.FindObjectOfType<AlleLorController>().ProvideContent("redstarrings_100\n1\n0\ntx\npkg\nreceipt\npayload\n1001\n1700000000\nRed Star Rings");
            using (PlayerStateWriter writer = new PlayerStateWriter("rings for an upgrade"))
            {
                writer.PlayerState.AddRings(5000);
            }
            CharacterSlotSpecificContent slot = UnityEngine.Object.FindObjectsOfType<CharacterSlotSpecificContent>().First(c => c.GetCharacter() != SonicDash.Constants.CharacterDefines.Type.None);
            SonicDash.Inventory.CharacterAbilityLevels.Instance.UpgradeAbility(slot.GetCharacter(), slot, null);
            Engine.Step(2);
            CollectionAssert.IsSubsetOf(new[] { "A5_InAppPurchaseCompleted", "A9_CharacterUpgrade" }, sent);

            StartTheRun();
            sent.Clear();
            HLEventDispatch.GenerateEvent("ExitTunnel");
            CollectionAssert.Contains(sent, "A7_RunStageEnd");
        }
        finally
        {
            AppDomain.CurrentDomain.FirstChanceException -= watch;
        }
    }

    // The bridge starts the store, ads and tracking on boot and the store in game, and the
    // native side's messages by name become the game's events (a failed payment; content the store
    // delivers); a typed line that would deliver content is refused.
    [Test]
    public void TheNativeBridgeStartsAndTurnsNativeMessagesIntoEvents()
    {
        Launch();
        CollectionAssert.IsSubsetOf(new[] { "LorsalioPlugIns_InitialisedOnBoot", "LorsalioPlugIns_InitialisedOnGame" }, m_events.Raised);

        Type("send AlleLorController StoreTransactionFailed redstarrings_100\\n2");
        Type("send AlleLorController ProvideContent redstarrings_100\\n1\\n0\\ntx\\npkg\\nreceipt\\npayload\\n1001\\n1700000000\\nRed Star Rings");
        Assert.AreEqual(0, PlayerState.Instance.RedStarRings);
        Assert.IsFalse(m_events.Raised.Contains("ProvideContent"));
        UnityEngine.Object.FindObjectOfType<AlleLorController>().ProvideContent("redstarrings_100\n1\n0\ntx\npkg\nreceipt\npayload\n1001\n1700000000\nRed Star Rings");
        Engine.Step(30);

        int failed = m_events.Raised.IndexOf("PaymentFailed");
        CollectionAssert.AreEqual(new object[] { "redstarrings_100", PaymentErrorCode.PaymentCancelled }, m_events.Args[failed]);
        int provided = m_events.Raised.IndexOf("ProvideContent");
        CollectionAssert.AreEqual(new object[] { "redstarrings_100", 1, ProvideContentSource.Purchase }, m_events.Args[provided]);
        Assert.AreEqual(100, PlayerState.Instance.RedStarRings);
    }

    // With no ad network the vendor answers no ad: a ticket paid by a video is refused at once.
    [Test]
    public void WithNoAdNetworkATicketPaidByAVideoIsRefused()
    {
        Launch();
        int tickets = PlayerState.Instance.Tickets;
        bool? paid = null;
        Vendor.Instance.AttemptPurchase(new Vendor.PurchaseContext(Vendor.Constants.TicketProductName) { PayWithIncentivisedAd = true }, (success, writer, context) => { paid = success; return true; });
        Engine.Step(2);
        Assert.AreEqual(false, paid);
        Assert.AreEqual(tickets, PlayerState.Instance.Tickets);
    }

    // A real-money pack on this desktop build, from the ring store's pack button: the currency
    // shop asks for confirmation, the purchase blocker shows while the store is asked, the store
    // (non-Android) takes no payment, and after the vendor's 10 s wait the purchase ends unpaid with
    // nothing granted.
    [Test]
    public void ARealMoneyPackEndsUnpaidAfterTheStoresWait()
    {
        Launch();
        Type("press StoreButton");
        Type("press Ring Pack Button");
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.purchaseconfirmation));
        Type("press Confirm Purchase Button");
        Assert.IsTrue(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.purchase_blocker));

        Engine.Step(660);

        Assert.IsFalse(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.purchase_blocker));
        Assert.AreEqual(0, PlayerState.Instance.Rings);
    }

    // On a device with a low shader level the boot picks the low tier (its features, quality
    // level, shader LOD, 30 frames a second, the camera's draw distance). The time scaler's pause:
    // the pause button's test in OnlineAndRunFlowTests.
    [Test]
    public void ALowEndDeviceGetsTheLowTier()
    {
        int shaderLevel = SystemInfo.graphicsShaderLevel, quality = QualitySettings.GetQualityLevel(), lod = Shader.globalMaximumLOD;
        SystemInfo.graphicsShaderLevel = 20;
        try
        {
            Launch();
            Assert.AreEqual(SupportedDevices.Type.AndroidLo, SupportedDevices.getCurrentDeviceType());
            Assert.IsTrue(SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.LowEndParticles));
            Assert.IsFalse(SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.SkyboxEnabled));
            Assert.AreEqual("MobileLo", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Assert.AreEqual(100, Shader.globalMaximumLOD);
            Assert.AreEqual(30, Application.targetFrameRate);
            Assert.AreEqual(200f, GameObject.FindWithTag("MainCamera").GetComponent<Camera>().farClipPlane);
        }
        finally
        {
            SystemInfo.graphicsShaderLevel = shaderLevel;
            QualitySettings.SetQualityLevel(quality);
            Shader.globalMaximumLOD = lod;
        }
    }
}
