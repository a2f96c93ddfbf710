using NUnit.Framework;
using SonicDash;
using SonicDash.Loaders;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// J01 boot and J10 start / end of a run, through the host's scene loader as the program runs them:
/// the boot scene loads the others, then the landing page's start button and the pause menu's quit.
/// </summary>
public class BootTests : GameTest
{
    private int m_gameLoadComplete, m_startRunning;
    private string m_endReason;

    [SetUp]
    public void ListenToTheRun()
    {
        m_gameLoadComplete = m_startRunning = 0;
        m_endReason = null;
        HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this);
        HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.RegisterInterest("EndRunning", this);
    }

    private void Event_InitialGameLoadComplete() { m_gameLoadComplete++; }

    private void Event_StartRunning() { m_startRunning++; }

    private void Event_EndRunning(PlayerStateWriter writer, string reason) { m_endReason = reason; }

    // J01: the boot scene's EntryPoint loads every game scene, notifies the game and opens the landing page.
    [Test]
    public void Boot_LoadsTheScenesAndOpensTheLandingPage()
    {
        Boot();

        CollectionAssert.AreEqual(new[] { "s_boot", "s_common", "s_tracks", "s_vendor", "s_gui", "s_game", "s_missions", "s_daily_login_bonuses", "s_prizes" }, Engine.LoadedScenes);
        Assert.AreEqual(1, m_gameLoadComplete);
        Assert.IsTrue(EntryPoint.LoadingComplete);
        Assert.IsInstanceOf<SplashPage>(MenuSystem.Instance.CurrentPage);
        Assert.AreEqual("landing", MenuSystem.Instance.CurrentPage.Identifier);
    }

    // J10: the start button leads through the swipe, the team and the track to StartRunning, and the runner moves on.
    [Test]
    public void StartGame_StartsARunThatCoversDistance()
    {
        Boot();
        StartRun();
        float start = Team.Instance.CurrentCharacter.transform.position.z;
        Engine.Step(120);

        Assert.AreEqual(1, m_startRunning);
        Assert.IsTrue(GameFlow.Instance.RunInProgress);
        Assert.IsNull(MenuSystem.Instance.CurrentPage);
        Assert.Greater(Team.Instance.CurrentCharacter.transform.position.z, start + 10f);
        Assert.Greater(PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run), 0);
    }

    // J10: quitting from the pause menu ends the run as cancelled and shows the results page.
    [Test]
    public void RequestQuit_EndsTheRunAndShowsTheResults()
    {
        Boot();
        StartRun();
        Engine.Step(60);

        UnityEngine.Object.FindObjectOfType<PauseSystem>().RequestQuit();
        Engine.RunUntil(() => MenuSystem.Instance.IsOpen, 120);

        Assert.AreEqual("Cancelled", m_endReason);
        Assert.IsFalse(GameFlow.Instance.RunInProgress);
        Assert.IsTrue(GameFlow.Instance.HasQuitFromRun);
        Assert.IsInstanceOf<ResultsPage>(MenuSystem.Instance.CurrentPage);
    }
}
