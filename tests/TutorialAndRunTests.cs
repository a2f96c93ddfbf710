using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using SonicDash;
using SonicDash.Constants;
using SonicDash.DebugMenu;
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// First-time tutorial, debug menu, team swap, death and revive, a sprite in a run: each through the
/// host's scenes as the program boots them, started where the player starts it.
/// </summary>
public class TutorialAndRunTests : GameTest
{
    private readonly List<string> m_events = new List<string>();

    [SetUp]
    public void ListenToTheRun()
    {
        m_events.Clear();
        foreach (string name in new[] { "CutsceneFinished", "StartBankRings", "EnterTunnel", "StartTeamSwap", "TeamSwapCharacterSelected", "EndTeamSwap", "ExitTunnel", "OnPlayerDeath", "OnRevive", "EndRunning" })
        {
            HLEventDispatch.RegisterInterest(name, this, HLEventDispatch.Priority.Lowest);
        }
    }

    private void Event_CutsceneFinished() { m_events.Add("CutsceneFinished"); }
    private void Event_StartBankRings() { m_events.Add("StartBankRings"); }
    private void Event_EnterTunnel() { m_events.Add("EnterTunnel"); }
    private void Event_StartTeamSwap() { m_events.Add("StartTeamSwap"); }
    private void Event_TeamSwapCharacterSelected() { m_events.Add("TeamSwapCharacterSelected"); }
    private void Event_EndTeamSwap() { m_events.Add("EndTeamSwap"); }
    private void Event_ExitTunnel() { m_events.Add("ExitTunnel"); }
    private void Event_OnPlayerDeath(PlayerStateWriter writer) { m_events.Add("OnPlayerDeath"); }
    private void Event_OnRevive() { m_events.Add("OnRevive"); }
    private void Event_EndRunning(PlayerStateWriter writer, string reason) { m_events.Add("EndRunning " + reason); }

    /// <summary>Presses a debug menu button as the player does (its Button, wired by the handler's Awake).</summary>
    private static void Press<T>() where T : Component
    {
        Object.FindObjectOfType<T>().GetComponent<Button>().onClick.Invoke();
        Engine.Step();
    }

    // Each debug button changes what it names; this build has no ad to show; the crash button wakes its crasher; the reset wipes the profile.
    [Test]
    public void DebugMenuButtons_ChangeWhatTheyName()
    {
        Boot();
        PlayerState state() => PlayerState.Instance;

        Press<DebugGainRingsHandler>();
        Assert.AreEqual(500, state().Rings);
        Assert.AreEqual(10, state().RedStarRings);

        Press<DebugUnlockCharsHandler>();
        Assert.IsTrue(new[] { CharacterDefines.Type.Tails, CharacterDefines.Type.Knuckles, CharacterDefines.Type.Amy, CharacterDefines.Type.Sticks }.All(CharacterUnLocks.Instance.GetIsUnlocked));

        Press<DebugUnlockSpritesHandler>();
        Assert.AreEqual(SpriteDatabase.Instance.GetAllEnabledSprites().Length, SpriteInventory.Instance.GetNumSprites());
        Assert.IsTrue(state().GetSpriteSlotUnlocked(2));

        Press<DebugAddInboxRewards>();
        Assert.AreEqual(4, state().LocalInboxItems.Count);

        Press<DebugShowAdHandler>();
        Assert.IsFalse(Lorsalio.Ads.RewardedFullyWatched());

        Press<DebugCrash>();
        Assert.IsTrue(Object.FindObjectOfType<DebugCrash>().m_crasher.activeSelf);

        Press<ResetSaveButtonHandler>();
        Assert.AreEqual(0, state().Rings);
        Assert.AreEqual(0, state().LocalInboxItems.Count);
        Assert.IsFalse(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));
    }

    // The back key on the landing (hub) page asks whether to leave the game, in the string
    // table's words; pressed again, it declines (the dialog's cancel button) and the landing page stays.
    [Test]
    public void BackOnTheLandingPage_AsksToLeaveTheGame()
    {
        Boot();
        Input.QueueKeys(KeyCode.Escape);
        Engine.Step(2);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information));
        DialogGeneralInformation prompt = DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>();
        Assert.AreEqual("Quit game / Quit / Stay", prompt.Title + " / " + prompt.PositiveButtonLabel + " / " + prompt.NegativeButtonLabel);

        Engine.Step(30);
        Input.QueueKeys(KeyCode.Escape);
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.Empty);
        Assert.AreEqual("landing", MenuSystem.Instance.CurrentPage.Identifier);
    }

    // A team of two takes a junction's side lane into the tunnel (its rings banked); the
    // player picks Tails on the switch page, the zone changes, and the swap ends with Tails running,
    // input back and speed-up on again, out through the tunnel exit.
    [Test]
    public void TeamSwapAtAJunction_EndsWithTheNewRunnerInControl()
    {
        Boot();
        FTUEManager.Instance.SkipFTUETutorials();
        CharacterUnLocks.Instance.UnLock(CharacterDefines.Type.Tails);
        CharacterLoader.Instance.SetCharacterToLoad(CharacterDefines.Type.Tails, 0);
        Character sonic = StartRun();
        Track main = TracksManager.Instance.GetTrack(Track.Type.Main);
        Assert.IsTrue(Engine.RunUntil(() => main.m_segments.Exists(s => s.IsFork()), 60 * 40), "a fork");
        TrackSegment fork = main.m_segments.Find(s => s.IsFork());
        Assert.IsTrue(Engine.RunUntil(() => main.m_segments.IndexOf(fork) - main.m_segments.IndexOf(sonic.CurrentSegment) <= 1, 60 * 20), "at the fork");
        bool leftToTunnel = fork.GoingToTunnel[(int)TrackPiece.Lane.Left];
        Swipe(leftToTunnel ? Vector2.left : Vector2.right);
        Assert.IsTrue(Engine.RunUntil(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_switch) && sonic.MainTrackMovementController.TrackerPaused, 60 * 40), "switch page, runner " + sonic.StateText);

        Object.FindObjectOfType<CharacterSwitchPage>().SelectCharacterInLane(0);
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("TeamSwapCharacterSelected"), 600), "selected");
        Character tails = Team.Instance.CurrentCharacter;
        Assert.AreEqual(CharacterDefines.Type.Tails, Team.Instance.CurrentCharacterType);
        Assert.IsFalse(tails.TrackRunner.IncreaseSpeed);
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("EndTeamSwap"), 120), "EndTeamSwap");

        Assert.IsTrue(tails.EnableInput);
        Assert.IsTrue(tails.TrackRunner.IncreaseSpeed);
        Assert.AreEqual(Team.SwapState.None, Team.Instance.TeamSwapState);
        Assert.AreEqual("Zone3", TrackResourcesManager.Instance.CurrentZoneID);
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("ExitTunnel"), 60 * 30), "ExitTunnel");
        CollectionAssert.AreEqual(new[] { "StartBankRings", "EnterTunnel", "StartTeamSwap", "TeamSwapCharacterSelected", "EndTeamSwap", "ExitTunnel" }, m_events.Where(e => e != "CutsceneFinished"));
    }

    /// <summary>Steps until the tutorial's checkpoint has slowed the game to a stop for the gesture its page shows.</summary>
    private static void WaitForLesson(OverlayPageIdentifier gesture)
    {
        Assert.IsTrue(Engine.RunUntil(() => OverlaySystem.Instance.IsOpen(gesture) && Time.timeScale == 0f, 60 * 20), gesture.ToString());
    }

    // A new profile starts in FTUE_Start with its pointer shown and the controls locked; the
    // tutorial track's triggers teach left and right (each hint closed and the step logged at its
    // checkpoint), and its end checkpoint frees the controls; the first run's FTUE mission, met past
    // that end, ends the run and is awarded on the missions page after the results and the team XP
    // page, which ends the tutorial (FTUE_Final, saved complete).
    [Test]
    public void NewProfile_FirstRunTutorial_TeachesTheSwipesThenFreesTheControls()
    {
        Boot();
        Assert.AreEqual("FTUE_Start", FTUEManager.Instance.GetCurrentPhase());
        Assert.IsTrue(GameObject.Find("FTUE Start Pointer").GetComponent<Image>().enabled);
        Character sonic = StartRun();
        Assert.IsTrue(FTUEManager.Instance.LeftDisabled && FTUEManager.Instance.JumpDisabled);

        WaitForLesson(OverlayPageIdentifier.gesture_left);
        Swipe(Vector2.left);
        Assert.IsTrue(Engine.RunUntil(() => sonic.CurrentLane == TrackPiece.Lane.Left && !OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_left), 120), "moved left, hint closed");
        CollectionAssert.Contains(PlayerState.Instance.FTUEActionsTriggered, "FTUE_SwipeLeft");
        Assert.IsTrue(FTUEManager.Instance.TutorialInProgress());
        WaitForLesson(OverlayPageIdentifier.gesture_right);
        Swipe(Vector2.right);
        Assert.IsTrue(Engine.RunUntil(() => FTUEManager.Instance.GameplayTutorialComplete() && !FTUEManager.Instance.JumpDisabled, 60 * 10), "tutorial end");
        Assert.IsTrue(Engine.RunUntil(() => sonic.CurrentLane == TrackPiece.Lane.Middle, 60), "moved right");
        Assert.IsFalse(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_right));

        Swipe(Vector2.right);
        Assert.IsTrue(Engine.RunUntil(() => sonic.CurrentLane == TrackPiece.Lane.Right, 120), "free to move");

        Assert.IsTrue(Engine.RunUntil(() => SonicDash.Missions.MissionManager.Instance.GetCurrentMission(true).IsComplete(), 60 * 20), "FTUE mission met");
        Assert.Contains("EndRunning EndedByMission", m_events);
        foreach (string button in new[] { "Results Next Button", "Skip Button" })
        {
            Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.IsOpen && GameObject.Find(button) != null, 300), button);
            GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
        }
        Assert.IsTrue(Engine.RunUntil(() => FTUEManager.Instance.GetCurrentPhase() == "FTUE_Final", 600), "FTUE_Final");
        Assert.IsTrue(FTUEManager.Instance.IsTutorialComplete && PlayerState.Instance.GameplayTutorialComplete != 0);
    }

    // The landing page's skip ends the tutorial at FTUE_Final (pointer hidden, controls free);
    // the settings' replay brings the tutorial track back, and finishing it marks it complete again.
    [Test]
    public void SkipThenReplayTutorial_RunsTheTutorialTrackAgainToItsEnd()
    {
        Boot();
        Object.FindObjectOfType<FTUEHelper>().SkipFTUE();
        Assert.AreEqual("FTUE_Final", FTUEManager.Instance.GetCurrentPhase());
        Assert.IsFalse(GameObject.Find("FTUE Start Pointer").GetComponent<Image>().enabled);
        Assert.IsTrue(FTUEManager.Instance.IsTutorialComplete && !FTUEManager.Instance.LeftDisabled);

        Object.FindObjectOfType<SettingsPage>().ReplayTutorial();
        Assert.IsFalse(FTUEManager.Instance.IsTutorialComplete);
        StartRun();
        WaitForLesson(OverlayPageIdentifier.gesture_left);
        Swipe(Vector2.left);
        WaitForLesson(OverlayPageIdentifier.gesture_right);
        Swipe(Vector2.right);
        Assert.IsTrue(Engine.RunUntil(() => FTUEManager.Instance.IsTutorialComplete, 60 * 10), "tutorial end");
        Assert.IsFalse(FTUEManager.Instance.GetIsReplayingTutorial());
    }

    // The sprite picked and equipped on the sprites page (the first cell: the double-rings
    // sprite) is loaded at the run's start, its effect kept beside the runner, and every ring the
    // runner collects counts twice.
    [Test]
    public void EquippedSprite_FollowsTheRunnerAndDoublesTheRingsCollected()
    {
        Boot();
        FTUEManager.Instance.SkipFTUETutorials();
        Press<DebugUnlockSpritesHandler>();
        GameObject.Find("Sprites Button").GetComponent<Button>().onClick.Invoke();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPage is SpriteSelectPage, 300), "sprites page");
        SpriteSelectPage page = (SpriteSelectPage)MenuSystem.Instance.CurrentPage;
        page.OnInteractionButton(0);
        page.OnEquipButton();
        GameObject.Find("Sprites Done Button").GetComponent<Button>().onClick.Invoke();
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPage is SplashPage, 300), "landing page");

        Character sonic = StartRun();
        Engine.Step();
        SpriteFollow effect = SpriteLoader.Instance.GetComponentInChildren<SpriteFollow>();
        Assert.IsNotNull(effect, "sprite loaded");
        Assert.Less(Vector3.Distance(effect.transform.position, sonic.SpriteTargetCenter.transform.position), 0.01f);
        List<int> gains = new List<int>();
        int held = Scoring.Instance.CurrentHeldRings;
        Assert.IsTrue(Engine.RunUntil(() =>
        {
            if (Scoring.Instance.CurrentHeldRings > held) { gains.Add(Scoring.Instance.CurrentHeldRings - held); }
            held = Scoring.Instance.CurrentHeldRings;
            return gains.Count >= 5;
        }, 60 * 20), "rings collected");
        Assert.That(gains, Is.All.Matches<int>(gain => gain % 2 == 0), string.Join(",", gains));
    }

    /// <summary>With no rings held, runs the runner into a crab put in its lane; steps until the revive dialog asks.</summary>
    private void DieAndWaitForTheReviveDialog(Character runner)
    {
        Assert.IsTrue(Engine.RunUntil(() => runner.StateText == "Running" && runner.MainTrackMovementController.isVulnerabletoEnemies() && !runner.Invincibility.Invincible && !runner.IsInShieldMode() && !Dashing.Instance.IsDashing, 60 * 20), "vulnerable");
        Scoring.Instance.ResetCurrentHeldRings();
        CrabAhead(runner, 1f);
        Assert.IsTrue(Engine.RunUntil(() => DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.revive), 60 * 6), "revive dialog");
    }

    // A fatal hit raises OnPlayerDeath and opens the revive dialog (no video offered on this
    // build); paying the revive's red star rings raises OnRevive and runs on; declining the next
    // death's revive kills the runner and ends the run.
    [Test]
    public void DeathThenRevive_PaysAndRunsOn_DecliningEndsTheRun()
    {
        Boot();
        FTUEManager.Instance.SkipFTUETutorials();
        using (PlayerStateWriter writer = new PlayerStateWriter("red star rings"))
        {
            writer.PlayerState.AddFreeRedStarRings(5);
        }
        Character sonic = StartRun();
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("CutsceneFinished") && sonic.StateText == "Running", 600), "running");

        DieAndWaitForTheReviveDialog(sonic);
        Assert.Contains("OnPlayerDeath", m_events);
        ReviveDialog dialog = Object.FindObjectOfType<ReviveDialog>();
        Assert.IsFalse(dialog.transform.Find("Content/Video Revive Button").gameObject.activeSelf);
        dialog.ReviveWithRings();
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("OnRevive"), 120), "OnRevive");
        Assert.AreEqual(4, PlayerState.Instance.RedStarRings);
        Assert.IsTrue(Engine.RunUntil(() => !DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.revive), 30), "revive dialog closed");
        Assert.IsTrue(Engine.RunUntil(() => sonic.StateText == "Running", 300), "running again");
        float speed = sonic.TrackRunner.CurrentSpeed;
        Engine.Step(300);
        Assert.Greater(sonic.TrackRunner.CurrentSpeed, speed, "the speed rises again");

        DieAndWaitForTheReviveDialog(sonic);
        dialog.Decline();
        Engine.Step();
        Assert.Contains("EndRunning Completed", m_events);
        Assert.IsFalse(sonic.IsAlive);
    }

    // Short of red star rings, the revive's shortfall offer shows while the revive waits;
    // declined, the revive is asked again.
    [Test]
    public void ReviveShortOfRedStarRings_OffersThemWhileTheReviveWaits()
    {
        Character sonic = StartRunPastTheTutorial();
        Assert.IsTrue(Engine.RunUntil(() => m_events.Contains("CutsceneFinished") && sonic.StateText == "Running", 600), "running");
        DieAndWaitForTheReviveDialog(sonic);

        Object.FindObjectOfType<ReviveDialog>().ReviveWithRings();
        Assert.IsTrue(Engine.RunUntil(() => DialogSystem.Instance.CurrentPage is CurrencyShortfallDialog, 120), "the shortfall offer");
        Assert.AreEqual("DecideResurrection", sonic.StateText);

        Object.FindObjectOfType<CurrencyShortfallDialog>().CancelPurchase();
        Assert.IsTrue(Engine.RunUntil(() => DialogSystem.Instance.CurrentPage is ReviveDialog, 120), "the revive asked again");
        Assert.IsFalse(m_events.Any(e => e.StartsWith("EndRunning")));
    }
}
