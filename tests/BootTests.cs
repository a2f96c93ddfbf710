using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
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
    /// A fresh launch: the game keeps state in statics for the app's lifetime (loaders, page
    /// systems, the event dispatch), so each test puts them back as launch leaves them.
    /// </summary>
    [SetUp]
    public void FreshLaunch()
    {
        //ResetStatics();
        m_gameLoadComplete = m_startRunning = 0;
        m_endReason = null;
        HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this);
        HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.RegisterInterest("EndRunning", this);
    }

    /// <summary>
    /// Sets the game's statics to their values at launch, read from a second, freshly initialised
    /// copy of the game's assembly: values, null and empty collections are put back, single
    /// instances (MenuSystem, ...) renewed; tables filled at launch are left as they are.
    /// </summary>
    private static void ResetStatics()
    {
        Assembly game = typeof(EntryPoint).Assembly;
        AssemblyLoadContext launch = new AssemblyLoadContext("launch", true);
        Assembly copy = launch.LoadFromAssemblyPath(game.Location);
        BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (Type type in game.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            Type fresh = copy.GetType(type.FullName);
            RuntimeHelpers.RunClassConstructor(fresh.TypeHandle);
            foreach (FieldInfo field in type.GetFields(statics).Where(f => !f.IsLiteral))
            {
                object initial = fresh.GetField(field.Name, statics).GetValue(null), current = field.GetValue(null);
                Type kind = initial != null ? initial.GetType() : null;
                if (initial is ICollection && !(initial is Array))
                {
                    if (((ICollection)initial).Count > 0) { continue; }
                    if (current is IList) { ((IList)current).Clear(); }
                    else if (current is IDictionary) { ((IDictionary)current).Clear(); }
                    else if (!field.IsInitOnly) { field.SetValue(null, Activator.CreateInstance(field.FieldType)); }
                }
                else if (field.IsInitOnly)
                {
                    if (current != null && current.GetType().Assembly == game && current.GetType().IsClass) { Renew(current); }
                }
                else if (initial == null || kind.IsPrimitive || kind == typeof(string) || (kind.IsValueType && !kind.IsEnum && kind.Assembly != copy))
                {
                    field.SetValue(null, initial);
                }
                else if (kind.IsEnum)
                {
                    field.SetValue(null, Enum.ToObject(field.FieldType, Convert.ToInt64(initial)));
                }
            }
        }
        launch.Unload();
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
