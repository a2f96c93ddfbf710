using System;
using System.Linq;
using NUnit.Framework;
using SonicDash;
using SonicDash.Events;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using Lorsalio.Localisation;
using Object = UnityEngine.Object;

/// <summary>
/// Pause, in-run HUD and results, live events, inbox: each from where the player
/// starts it, in the game booted through the host's scene loader (with the game server stand-in
/// for the online parts).
/// </summary>
public class OnlineAndRunFlowTests : GameTest
{
    private readonly System.Collections.Generic.List<string> m_events = new System.Collections.Generic.List<string>();
    private CTNetTypes.EventDataResponse m_eventData;

    [SetUp]
    public void ListenToTheRun()
    {
        m_events.Clear();
        foreach (string name in new[] { "StartRunning", "EndRunning", "OnGamePause", "OnGameUnpause", "ShowEventCompleted", "OnEventCompleted", "EventDataUpdated" })
        {
            HLEventDispatch.RegisterInterest(name, this, HLEventDispatch.Priority.Lowest);
        }
    }

    private void Event_StartRunning() { m_events.Add("StartRunning"); }
    private void Event_EndRunning(PlayerStateWriter writer, string reason) { m_events.Add("EndRunning " + reason); }
    private void Event_OnGamePause() { m_events.Add("OnGamePause"); }
    private void Event_OnGameUnpause() { m_events.Add("OnGameUnpause"); }
    private void Event_ShowEventCompleted(string message) { m_events.Add("ShowEventCompleted"); }
    private void Event_OnEventCompleted() { m_events.Add("OnEventCompleted"); }
    private void Event_EventDataUpdated(CTNetTypes.EventDataResponse response) { m_eventData = response; }

    /// <summary>Boots to the landing page, online: until the session with the stand-in and its first fetches are in.</summary>
    private static void BootOnline()
    {
        Boot();
        Assert.IsTrue(StepUntil(() => ServerDispatchMessages.Messages != null), ServerDispatch.GetDebugStatusString());
    }

    /// <summary>The live component (on the named object) whose handler a button calls.</summary>
    private static T Live<T>(string objectName = null) where T : Component
    {
        return Object.FindObjectsOfType<T>().First(c => objectName == null || c.gameObject.name == objectName);
    }

    private T OpenPage<T>(string button) where T : MenuPage
    {
        Live<OpenMenuPage>(button).OpenPage();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is T, 120), button);
        return (T)MenuSystem.Instance.CurrentPage;
    }

    private void StartRunAndRun(Action start, int metres)
    {
        start();
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("StartRunning"), 1200), "StartRunning");
        Assert.IsTrue(Engine.RunUntil(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run) >= metres, 3000), "distance");
    }

    // The HUD's pause button stops the run behind the pause page; resume counts down before
    // play goes on; the pause page's quit ends the run as cancelled.
    [Test]
    public void PauseButton_ResumeCountdown_AndQuit()
    {
        Boot();
        StartRunAndRun(() => Live<SplashPage>().StartGame(), 10);

        Live<PauseButton>().Press();
        Engine.Step(30);
        long distance = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run);
        Assert.AreEqual("pause", MenuSystem.Instance.CurrentPage.Identifier);
        Assert.AreEqual(0f, Time.timeScale);
        Assert.AreEqual(distance, PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run));

        Live<RequestPause>().Unpause();
        Engine.Step(6);
        Assert.IsTrue(PauseSystem.Instance.IsUnpausing);
        Assert.IsTrue(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown));
        Assert.IsFalse(m_events.Contains("OnGameUnpause"));
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("OnGameUnpause"), 120));
        Engine.Step(30);
        Assert.AreEqual(1f, Time.timeScale);
        Assert.Greater(PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run), distance);

        Live<PauseButton>().Press();
        Engine.Step(10);
        Live<RequestPause>().Quit();
        Assert.Contains("EndRunning Cancelled", m_events);
        Assert.IsFalse(PauseSystem.Instance.IsPaused);
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is ResultsPage, 120));
    }

    // Sent to the background mid-run, the game pauses itself with no quit option.
    [Test]
    public void BackgroundedMidRun_Pauses()
    {
        Boot();
        StartRunAndRun(() => Live<SplashPage>().StartGame(), 5);

        Engine.SendApplicationPause(true);
        Engine.Step(10);

        Assert.IsTrue(PauseSystem.Instance.IsPaused);
        Assert.IsFalse(PauseSystem.Instance.ShowQuitButton);
        Assert.AreEqual(new[] { "OnGamePause" }, m_events.Where(e => e.StartsWith("OnGame")).ToArray());
        Assert.AreEqual("pause", MenuSystem.Instance.CurrentPage.Identifier);
    }

    // Sent to the background while the resume countdown runs, the game pauses again and the pause
    // page's quit still ends the run.
    [Test]
    public void BackgroundedDuringTheResumeCountdown_QuitStillEndsTheRun()
    {
        Boot();
        StartRunAndRun(() => Live<SplashPage>().StartGame(), 10);
        Live<PauseButton>().Press();
        Engine.Step(30);
        Live<RequestPause>().Unpause();
        Engine.Step(30);
        Assert.IsTrue(PauseSystem.Instance.IsUnpausing);

        Engine.SendApplicationPause(true);
        Engine.Step(10);
        Assert.AreEqual("pause", MenuSystem.Instance.CurrentPage.Identifier);
        Live<RequestPause>().Quit();
        Assert.Contains("EndRunning Cancelled", m_events);
    }

    // The HUD shows in the run; after it the results page replaces it, its counters (started
    // as its show animation ends) run the distance bars, and Tails passing 1 km of total distance wins the first distance prize.
    [Test]
    public void ResultsAfterARun_AwardTheDistancePrizePassed()
    {
        Boot();
        using (PlayerStateWriter writer = new PlayerStateWriter("Tails has run 990 m"))
        {
            writer.PlayerState.SetStat("Tails_DistanceRun_TotalProfile", 990);
        }
        HLPropertyStore.Load();
        CharacterLoader.Instance.SetCharacterToLoad(SonicDash.Constants.CharacterDefines.Type.Tails, 1);
        StartRunAndRun(() => Live<SplashPage>().StartGame(), 20);
        Assert.IsTrue(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingameHUD));

        Team.Instance.CurrentCharacter.KillPlayer();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is ResultsPage, 120));
        Engine.Step(30);
        Assert.IsFalse(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingameHUD));
        int rings = PlayerState.Instance.Rings, inbox = InboxManager.Instance.NumItems;

        // The page's show animation starts the counters as it ends.
        ResultsPage results = (ResultsPage)MenuSystem.Instance.CurrentPage;
        Engine.Step(180);

        Assert.AreEqual(rings + 250, PlayerState.Instance.Rings);
        Assert.AreEqual(inbox + 1, InboxManager.Instance.NumItems);
        Assert.AreEqual("GoldRing", PrizeManager.Instance.PrizeLog.Last().ProductId);
        Assert.IsTrue(OverlaySystem.Instance.IsOpen(GuiPageRegistry.Instance.GetGuiPage<AwardDialog>()));

        results.GotoNextScreen();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is SplashPage, 120));
    }

    // The run's start opens the info overlay and shows the run's missions; a mission met
    // in the run shows the info bar.
    [Test]
    public void TheRunOpensTheInfoOverlay_AndAMissionMetShowsItsBar()
    {
        Boot();
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();
        StartRunAndRun(() => Live<SplashPage>().StartGame(), 1);
        Assert.IsTrue(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.info));
        Assert.IsNotEmpty(Object.FindObjectsOfType<MissionBox>(), "a mission shown");
        Assert.IsNull(GameObject.Find("Info Bar"));

        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, 500);
        Assert.IsTrue(Engine.RunUntil(() => GameObject.Find("Info Bar") != null, 60), "the info bar");
    }

    // An event from the server is listed, entered for a ticket and run; the run's score goes
    // to the server, into the local leaderboard and, past a progress reward, brings its message,
    // taken as the event's milestone reward; the event's end brings the reward for the player's place.
    [Test]
    public void ServerEvent_EnteredRunAndScored_ReachesTheServerLeaderboard()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        CTNetTypes.EventDef eventDef = new CTNetTypes.EventDef
        {
            EventId = 7, Type = (int)EventDefinition.Classification.Progress, Title = "Seven", Info = string.Empty, BannerImage = string.Empty,
            ScoringStat = "Score", Cost = 1, StartTimeUTC = now - 60, EndTimeUTC = now + 3 * 24 * 3600,
            ProgressRewards = new[] { new CTNetTypes.EventRewardDef { Threshold = 10, ProductId = "RedStarRing", Quantity = 3 } },
            Rewards = new[] { new CTNetTypes.EventRewardDef { Threshold = 10, ProductId = "GoldRing", Quantity = 500 } },
        };
        StartServer().AddEvent(eventDef);
        BootOnline();
        Assert.IsTrue(StepUntil(() => EventsController.Instance.HasEvent(7)));

        OpenPage<EventsMenu>("EventsButton");
        Live<EventBanner>().ShowEventInfo();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is EventInfo, 120));
        int tickets = PlayerState.Instance.Tickets;
        StartRunAndRun(() => EventInfo.Instance.StartEvent(), 20);
        Assert.AreEqual(tickets - 1, PlayerState.Instance.Tickets);
        Assert.Contains("ShowEventCompleted", m_events);

        Team.Instance.CurrentCharacter.KillPlayer();
        Event run = EventsController.Instance.EventRunEnded;
        Assert.AreEqual(7, run.EventId);
        Assert.Contains("OnEventCompleted", m_events);
        long score = run.GetUserScore(0);
        Assert.Greater(score, 10);
        Assert.AreEqual(ServerDispatch.SafeLocalPlayerID, run.GetPlayerId(0));
        // Place 10, the first reward's threshold, earns that reward.
        Assert.AreEqual(0, run.CalcRewardIndexFromRank(10));
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is ResultsPage, 120));
        ((ResultsPage)MenuSystem.Instance.CurrentPage).GotoNextScreen();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.CurrentPage is EventInfo, 120));

        // The delayed refresh (4 to 8 s) brings back the server's leaderboard with the posted score.
        Assert.IsTrue(StepUntil(() => m_eventData != null && m_eventData.EventDatas.Any(d => d.EventId == 7 && d.EventProgress > 0)));
        CTNetTypes.EventData data = m_eventData.EventDatas.First(d => d.EventId == 7);
        Assert.AreEqual(score, data.EventProgress);
        Assert.AreEqual(score, data.Entries.Single(e => e.PlayerId == ServerDispatch.SafeLocalPlayerID).Score);
        // The event page's leaderboard shows the player's row: rank 1 and the score.
        Func<RankingEventEntry, string, string> label = (row, name) => row.transform.Find(name).GetComponent<UnityEngine.UI.Text>().text;
        Assert.IsTrue(Engine.RunUntil(() => Object.FindObjectsOfType<RankingEventEntry>().Any(row => label(row, "Rank") == "1" && label(row, "Score") == score.ToString()), 120), "the player's row");

        ServerDispatch.ForceKeepAlive();
        Assert.IsTrue(StepUntil(() => ServerDispatchMessages.Messages.Any(m => m.EventId == 7 && m.GiftProductId == "RedStarRing")));
        Assert.AreEqual("RedStarRing", run.LatestReward);

        // The server's operator ends the event now.
        eventDef.EndTimeUTC = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
        ServerDispatch.ForceKeepAlive();
        Assert.IsTrue(StepUntil(() => run.LatestReward == "GoldRing"));
    }

    // A gift message posted to the player (CTNetPostMessage) is fetched at the next
    // keep-alive; it and a local prize are listed on the inbox page, each claimed from its banner:
    // the prizes land, the items leave the inbox, and the claimed message stays gone.
    [Test]
    public void LocalAndServerItems_ListedClaimedAndGone()
    {
        StartServer();
        BootOnline();
        CTNetTypes.PostMessageRequest post = new CTNetTypes.PostMessageRequest { PlayerFullName = "Tester" };
        post.Message = new CTNetTypes.MessageItem { RecipientId = ServerDispatch.SafeLocalPlayerID, MessageType = 3, Flags = 1, Caption = "Welcome", Body = "A gift", GiftProductId = "RedStarRing", GiftQuantity = 5 };
        int postStatus = -1;
        Live<ServerDispatch>().StartCoroutine(CTNetPostMessage.send(post, (status, value) => postStatus = status));
        Assert.IsTrue(StepUntil(() => postStatus == CTNet.STATUS_SUCCESS), "posted");
        ServerDispatch.ForceKeepAlive();
        Assert.IsTrue(StepUntil(() => ServerDispatchMessages.Messages.Count == 1));
        Assert.AreEqual(ServerDispatchMessages.Messages[0].MessageID, ServerDispatchMessages.LastFetchedMessageId);
        InboxManager.Instance.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DISTANCE_PRIZE, "GoldRing", 100);
        int rings = PlayerState.Instance.Rings, redStarRings = PlayerState.Instance.RedStarRings;

        InboxMenu inbox = OpenPage<InboxMenu>("InboxButton");
        InboxBanner[] banners = Object.FindObjectsOfType<InboxBanner>();
        Assert.AreEqual(2, inbox.TotalInboxMessages);
        Assert.AreEqual(2, banners.Length);
        Assert.AreEqual("Welcome", banners[1].TitleString);

        foreach (InboxBanner banner in banners)
        {
            banner.ClaimPrize();
        }
        Assert.AreEqual(0, InboxManager.Instance.NumItems);
        Assert.AreEqual(rings + 100, PlayerState.Instance.Rings);
        Assert.AreEqual(redStarRings + 5, PlayerState.Instance.RedStarRings);

        inbox.Refresh();
        Assert.AreEqual(0, inbox.TotalInboxMessages);
        Assert.AreEqual(1, ServerDispatchMessages.Messages.Count);
    }

    // The inbox page finds the inbox icon on the info overlay, by its page number (48440092, INFO).
    [Test]
    public void InboxIcon_IsTurnedOffAndOnOnTheInfoOverlay()
    {
        Boot();
        MenuHud hud = GuiPageRegistry.Instance.GetGuiPage<MenuHud>((int)OverlayPageIdentifier.info);
        int disabled = 0, enabled = 0;
        ((UnityEngine.Events.UnityEvent)typeof(MenuHud).GetField("m_disableInbox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hud)).AddListener(() => disabled++);
        ((UnityEngine.Events.UnityEvent)typeof(MenuHud).GetField("m_enableInbox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(hud)).AddListener(() => enabled++);

        InboxMenu inbox = GuiPageRegistry.Instance.GetGuiPage<InboxMenu>();
        inbox.HideInboxIcon();
        inbox.ShowInboxIcon();

        Assert.AreEqual(1, disabled);
        Assert.AreEqual(1, enabled);
    }
}
