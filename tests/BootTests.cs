using System;
using System.Reflection;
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

    /// <summary>
    /// A fresh launch: GameTest puts the game's statics back; the page systems are single instances
    /// made at launch, so they are renewed too.
    /// </summary>
    [SetUp]
    public void FreshLaunch()
    {
        foreach (object system in new object[] { MenuSystem.Instance, DialogSystem.Instance, OverlaySystem.Instance, GuiPageRegistry.Instance })
        {
            Renew(system);
        }
        m_gameLoadComplete = m_startRunning = 0;
        m_endReason = null;
        HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this);
        HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.RegisterInterest("EndRunning", this);
    }

    /// <summary>Gives a single instance the fields of a new one.</summary>
    private static void Renew(object instance)
    {
        object fresh = Activator.CreateInstance(instance.GetType(), true);
        for (Type t = instance.GetType(); t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                field.SetValue(instance, field.GetValue(fresh));
            }
        }
    }

    private void Event_InitialGameLoadComplete() { m_gameLoadComplete++; }

    private void Event_StartRunning() { m_startRunning++; }

    private void Event_EndRunning(PlayerStateWriter writer, string reason) { m_endReason = reason; }

    private void Boot()
    {
        Scenes.Boot();
        Assert.IsTrue(Engine.RunUntil(() => m_gameLoadComplete > 0, 1200), "InitialGameLoadComplete");
    }

    /// <summary>Boots, then presses the landing page's start, as its button does.</summary>
    private void StartRun()
    {
        Boot();
        Engine.RunUntil(() => MenuSystem.Instance.IsOpen, 120);
        UnityEngine.Object.FindObjectOfType<SplashPage>().StartGame();
        Assert.IsTrue(Engine.RunUntil(() => m_startRunning > 0, 1200), "StartRunning");
    }

    // J01: the boot scene's EntryPoint loads every game scene, notifies the game and opens the landing page.
    [Test]
    public void Boot_LoadsTheScenesAndOpensTheLandingPage()
    {
        Boot();
        Engine.RunUntil(() => MenuSystem.Instance.IsOpen, 120);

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
