using System;
using System.Linq;
using NUnit.Framework;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Vip;
using UnityEngine;
using UnityEngine.UI;
using EventInfo = SonicDash.UI.Content.EventInfo;

/// <summary>
/// The timed meta jobs, through the host's scenes as the program runs them: daily login bonus
/// (and the debug menu's login yesterday), tickets, free sprite drop, VIP. Day and hour
/// spans pass through the code's own means: the debug login yesterday, the sprite drop's
/// DecreaseSpriteDropTime, and the saved refresh / subscription times set back through a writer.
/// </summary>
public class TimedMetaTests : GameTest
{
    /// <summary>Launches the program to its landing page and presses its skip of the tutorial.</summary>
    private static void BootPastTheTutorial()
    {
        Boot();
        UnityEngine.Object.FindObjectOfType<FTUEHelper>().SkipFTUE();
        Engine.Step(30);
    }

    /// <summary>With the game server stand-in running, launches past the tutorial and steps until the server has told the time.</summary>
    private void BootOnlinePastTheTutorial()
    {
        StartServer();
        BootPastTheTutorial();
        Assert.IsTrue(StepUntil(() => HLTime.ServerContacted), "the server's time");
    }

    /// <summary>Quits and launches again on the same saved profile, and steps until the server has told the time.</summary>
    private static void LaunchAgain()
    {
        Relaunch();
        Assert.IsTrue(StepUntil(() => HLTime.ServerContacted), "the server's time");
        Engine.Step(30);
    }

    /// <summary>The inbox's items of a product, as "quantity" strings.</summary>
    private static string[] InboxRewards(string productId)
    {
        System.Collections.Generic.List<string> found = new System.Collections.Generic.List<string>();
        for (int i = 0; i < InboxManager.Instance.NumItems; ++i)
        {
            InboxManager.InboxItem item = InboxManager.Instance.GetItem(i);
            if (item.ProductId == productId)
            {
                found.Add(item.RewardInteger.ToString());
            }
        }
        return found.ToArray();
    }

    /// <summary>The landing page's daily bonus button, then the dialog's claim button, which claims and closes it.</summary>
    private static bool ShowAndClaimDailyBonus()
    {
        UnityEngine.Object.FindObjectOfType<SplashPage>().ShowDailyLoginBonus();
        Engine.Step(30);
        if (!DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.daily_login_bonus))
        {
            return false;
        }
        Assert.AreEqual("100", GameObject.Find("Day 1/Day Total").GetComponent<Text>().text, "the days' totals are set up");
        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Claim", "Button" }));
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.Empty, "the claim closes the dialog");
        return true;
    }

    private static void SaveTime(Action<PlayerState.EditablePlayerState> change)
    {
        using (PlayerStateWriter writer = new PlayerStateWriter("test: time passes"))
        {
            change(writer.PlayerState);
        }
    }

    #region Daily login bonus

    // A new player's first bonus shows once the tutorial is skipped; day 1's rewards go to the inbox.
    [Test]
    public void TodaysBonusIsClaimedIntoTheInbox()
    {
        BootOnlinePastTheTutorial();

        Assert.IsTrue(ShowAndClaimDailyBonus(), "the daily bonus dialog opens");

        CollectionAssert.AreEqual(new[] { "100" }, InboxRewards(Vendor.Constants.GoldRingProductName));
        Assert.AreEqual(1, PlayerState.Instance.LastClaimedDay);
    }

    // Error path: launched again the same day, the next day's bonus is not yet due.
    [Test]
    public void TheNextBonusIsNotDueTheSameDay()
    {
        BootOnlinePastTheTutorial();
        ShowAndClaimDailyBonus();

        LaunchAgain();

        Assert.IsFalse(ShowAndClaimDailyBonus(), "no dialog the same day");
        Assert.AreEqual(1, PlayerState.Instance.LastClaimedDay);
    }

    // Error path: with no server time (no server reached) the clock is untrusted and no bonus is due.
    [Test]
    public void WithoutTheServersTimeNoBonusIsDue()
    {
        BootPastTheTutorial();

        Assert.IsFalse(ShowAndClaimDailyBonus(), "no dialog offline");
        Assert.AreEqual(0, PlayerState.Instance.LastClaimedDay);
    }

    // The debug menu's "login yesterday" saves yesterday as the claim date, so on the next
    // launch the day has changed and day 2's bonus is claimed.
    [Test]
    public void DebugLoginYesterdayLetsTheNextDaysBonusBeClaimed()
    {
        BootOnlinePastTheTutorial();
        ShowAndClaimDailyBonus();
        Assert.IsTrue(ScreenCommands.Feed("press Fake Login Yesterday".Split(' ')));

        LaunchAgain();

        Assert.IsTrue(ShowAndClaimDailyBonus(), "the next day's dialog opens");
        CollectionAssert.AreEqual(new[] { "100", "200" }, InboxRewards(Vendor.Constants.GoldRingProductName));
        Assert.AreEqual(2, PlayerState.Instance.LastClaimedDay);
    }

    #endregion

    #region Tickets

    private const float c_ticketRefreshSeconds = 420f;

    // One ticket per refresh time passed, up to the cap; the tickets dialog refills the rest for red star rings.
    [Test]
    public void TicketsRefillOnePerIntervalToTheCap_AndTheDialogBuysTheRest()
    {
        BootPastTheTutorial();
        Assert.AreEqual(1, PlayerState.Instance.Tickets);
        SaveTime(ps => ps.SetLastTicketRefresh(DateTime.Now.AddSeconds(-3.5 * c_ticketRefreshSeconds)));
        Engine.Step();
        Assert.AreEqual(4, PlayerState.Instance.Tickets);

        SaveTime(ps => ps.AddFreeRedStarRings(10));
        UnityEngine.Object.FindObjectOfType<MenuHud>().BuyTickets();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.tickets));
        UnityEngine.Object.FindObjectOfType<TicketsDialog>().RefillTickets();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.ticketsconfirm), "the confirm dialog queued after the tickets dialog shows once it closes");
        Assert.AreEqual(8, PlayerState.Instance.Tickets);
        Assert.AreEqual(6, PlayerState.Instance.RedStarRings);

        SaveTime(ps => ps.SetLastTicketRefresh(DateTime.Now.AddSeconds(-10 * c_ticketRefreshSeconds)));
        Engine.Step();
        Assert.AreEqual(8, PlayerState.Instance.Tickets, "no timed ticket above the cap");
    }

    /// <summary>
    /// With the game server stand-in holding a running event that costs a ticket, launches past the
    /// tutorial; once the event is in, the event page set to it as its banner sets it.
    /// </summary>
    private EventInfo EventPage()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        StartServer().AddEvent(new CTNetTypes.EventDef
        {
            EventId = 3, Type = (int)SonicDash.Events.EventDefinition.Classification.Ranking, Title = "Three", ScoringStat = "Score", Cost = 1,
            StartTimeUTC = now - 60, EndTimeUTC = now + 3600, ProgressRewards = new CTNetTypes.EventRewardDef[0], Rewards = new CTNetTypes.EventRewardDef[0],
        });
        BootPastTheTutorial();
        StepUntil(() => SonicDash.Events.EventsController.Instance.GetNumEvents() != 0 && ServerDispatch.IsConnectedToInternet());
        EventInfo.Instance.SetEvent(SonicDash.Events.EventsController.Instance.GetEvent(0));
        return EventInfo.Instance;
    }

    // The event page's start spends the event's ticket and starts the run (the event from the game server stand-in).
    [Test]
    public void RunningAnEventSpendsATicket()
    {
        EventInfo page = EventPage();
        int started = 0;
        HLEventDispatch.RegisterInterest("StartRunning", new StartListener(() => started++));
        page.StartEvent();
        Engine.RunUntil(() => started > 0, 1200);

        Assert.AreEqual(1, started);
        Assert.AreEqual(0, PlayerState.Instance.Tickets);
        Assert.IsFalse(TicketManager.Instance.CanRunEvent(SonicDash.Events.EventsController.Instance.GetEvent(0)));
    }

    private class StartListener
    {
        private readonly Action m_onStart;
        public StartListener(Action onStart) { m_onStart = onStart; }
        public void Event_StartRunning() { m_onStart(); }
    }

    // Error path: with no ticket left the event cannot run; its start opens the tickets dialog instead.
    [Test]
    public void WithNoTicketsLeftTheEventCannotRun()
    {
        EventInfo page = EventPage();
        SaveTime(ps => ps.SetTickets(0));

        Assert.IsFalse(TicketManager.Instance.CanRunEvent(SonicDash.Events.EventsController.Instance.GetEvent(0)));
        page.StartEvent();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.tickets));
        Assert.IsFalse(GameFlow.Instance.RunInProgress);
        Assert.AreEqual(0, PlayerState.Instance.Tickets);
    }

    #endregion

    #region Free sprite drop

    // The sprite drop page offers its free open only when the drop's time has passed: then its
    // inbox item appears and the open gives the sprite; buying the next drop early costs more the
    // more time is left.
    [Test]
    public void TheTimedDropReachesTheInbox_AndBuyingEarlyCostsByTheTimeLeft()
    {
        BootOnlinePastTheTutorial();
        SpriteDropManager drops = SpriteDropManager.Instance;
        Assert.AreEqual(-1, InboxManager.Instance.FindItemLinkedToMenuPage(MenuPageIdentifier.sprite_drop));
        DeepLinkingUtilities.HandleReceivedNotifications(false, DeepLinkingUtilities.GoToPageNotificationAction, new System.Collections.Generic.Dictionary<string, string> { { "action", "GoToPage" }, { "pageName", "sprite_drop" } });
        Engine.Step(30);
        SpriteDropScreenController screen = (SpriteDropScreenController)MenuSystem.Instance.CurrentPage;
        Assert.IsNull(GameObject.Find("Open Button"), "no free open before the drop's time");

        drops.DecreaseSpriteDropTime(TimeSpan.FromMinutes(7.5));
        Engine.Step();
        Assert.GreaterOrEqual(InboxManager.Instance.FindItemLinkedToMenuPage(MenuPageIdentifier.sprite_drop), 0, "the drop's inbox item");
        int sprites = SpriteInventory.Instance.GetNumSprites();
        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Open", "Button" }));
        Engine.Step(30);
        Assert.AreEqual(sprites + 1, SpriteInventory.Instance.GetNumSprites());
        Assert.AreEqual(-1, InboxManager.Instance.FindItemLinkedToMenuPage(MenuPageIdentifier.sprite_drop), "the opened drop's item leaves the inbox");
        Assert.IsNull(GameObject.Find("Open Button"), "the next drop is not ready");

        SaveTime(ps => ps.AddFreeRedStarRings(10));
        screen.OnPressBuyButton();
        Engine.Step(30);
        Assert.AreEqual(7, PlayerState.Instance.RedStarRings, "7 minutes left: the third price");
        drops.DecreaseSpriteDropTime(TimeSpan.FromMinutes(6));
        screen.OnPressBuyButton();
        Engine.Step(30);
        Assert.AreEqual(6, PlayerState.Instance.RedStarRings, "1 minute left: the first price");
        Assert.AreEqual(sprites + 3, SpriteInventory.Instance.GetNumSprites());
    }

    #endregion

    #region VIP

    // VIP bought on its dialog stacks its hours and fills the raised ticket cap; it ends when its time has run out,
    // and bought again after that it lasts only its own hours.
    [Test]
    public void VipStacksAndFillsTheRaisedTicketCap_AndEndsWhenItsTimeRunsOut()
    {
        BootPastTheTutorial();
        SaveTime(ps => ps.AddFreeRedStarRings(150));
        // The ring store's VIP banner opens the VIP dialog, whose red star ring button buys it.
        UnityEngine.Object.FindObjectsOfType<OpenMenuPage>().First(opener => opener.name == "StoreButton").OpenPage();
        Engine.Step(30);
        UnityEngine.Object.FindObjectOfType<RingStore>().ShowRedRingTab();
        UnityEngine.Object.FindObjectsOfType<RingStoreBanner>().First(banner => banner.IsVipProduct).GetComponent<Button>().onClick.Invoke();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.vip_main));
        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Buy", "VIP", "With", "Red", "Star", "Rings", "Button" }));
        VipMode dialog = UnityEngine.Object.FindObjectOfType<VipMode>();
        Engine.Step(30);
        Assert.IsTrue(VipManager.Instance.IsVip);
        Assert.AreEqual(12, PlayerState.Instance.Tickets, "8 + 4 with VIP");

        dialog.PurchaseVipModeRedStarRings();
        Engine.Step(30);
        Assert.AreEqual(2, PlayerState.Instance.VipDurationHours);
        Assert.That(VipManager.Instance.GetRemainingVIPTimeInSeconds(), Is.InRange(7100, 7200));

        SaveTime(ps => ps.SetVipSubscriptionDate(HLTime.GetCurrentTime().CurrentTime.AddHours(-2.5)));
        Engine.Step();
        Assert.IsFalse(VipManager.Instance.IsVip);
        Assert.AreEqual(8, TicketManager.Instance.MaxPlayerTickets);

        dialog.PurchaseVipModeRedStarRings();
        Engine.Step(30);
        Assert.That(VipManager.Instance.GetRemainingVIPTimeInSeconds(), Is.InRange(3500, 3600), "after it ended, a new hour from now");
    }

    // On the next launch a VIP player's raised ticket cap holds when the next ticket is due.
    [Test]
    public void VipTicketsAreKeptOnTheNextLaunch()
    {
        BootPastTheTutorial();
        SaveTime(ps => ps.AddFreeRedStarRings(50));
        UnityEngine.Object.FindObjectOfType<VipMode>().PurchaseVipModeRedStarRings();
        Engine.Step(30);
        SaveTime(ps => ps.SetLastTicketRefresh(DateTime.Now.AddSeconds(-1.5 * c_ticketRefreshSeconds)));

        Relaunch();
        Engine.Step(30);
        Assert.AreEqual(12, PlayerState.Instance.Tickets);
    }

    #endregion
}
