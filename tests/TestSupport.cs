using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NUnit.Framework;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// Base of the game tests: each test starts with a fresh engine, time and persistent data folder,
/// as a fresh launch of the program; the game is started as the program starts it (Boot, StartRun).
/// </summary>
public abstract class GameTest
{
    protected string PersistentPath { get; private set; }

    private GameServer m_server;

    [SetUp]
    public void ResetEngine()
    {
        FreshLaunch();
        PersistentPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = PersistentPath;
    }

    [TearDown]
    public void CleanUp()
    {
        Engine.Reset();
        if (m_server != null)
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
            m_server.Dispose();
            m_server = null;
        }
        if (Directory.Exists(PersistentPath))
        {
            Directory.Delete(PersistentPath, true);
        }
    }

    /// <summary>
    /// A fresh launch: the game's statics put back, and the page systems (single instances made at
    /// launch, whose fields outlive the engine reset) given the fields of new ones.
    /// </summary>
    private static void FreshLaunch()
    {
        Engine.Reset();
        StaticState.Restore();
        Engine.SceneLoader = null;
        foreach (object system in new object[] { MenuSystem.Instance, DialogSystem.Instance, OverlaySystem.Instance, GuiPageRegistry.Instance })
        {
            object fresh = Activator.CreateInstance(system.GetType(), true);
            for (Type t = system.GetType(); t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(system, field.GetValue(fresh));
                }
            }
        }
    }

    /// <summary>Hears the launch's and the run's start (HLEventDispatch calls Event_name).</summary>
    private sealed class LaunchEvents
    {
        public bool Loaded, Running;

        public LaunchEvents(params string[] names)
        {
            foreach (string name in names) { HLEventDispatch.RegisterInterest(name, this); }
        }

        private void Event_InitialGameLoadComplete() { Loaded = true; }
        private void Event_StartRunning() { Running = true; }
    }

    /// <summary>
    /// The program's launch (Program.Main): the host's scene loader loads s_boot, whose EntryPoint
    /// loads the other scenes; steps until the game is told (InitialGameLoadComplete) and the
    /// landing page is open.
    /// </summary>
    protected static void Boot()
    {
        LaunchEvents launch = new LaunchEvents("InitialGameLoadComplete");
        Scenes.Boot();
        Assert.IsTrue(Engine.RunUntil(() => launch.Loaded, 600), "InitialGameLoadComplete");
        Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.IsOpen, 120), "landing page");
    }

    /// <summary>Quits and launches the program again on the same saved profile.</summary>
    protected static void Relaunch()
    {
        FreshLaunch();
        Boot();
    }

    /// <summary>Presses the landing page's start, as its button does, and steps until the run is on (StartRunning).</summary>
    protected static Character StartRun()
    {
        LaunchEvents run = new LaunchEvents("StartRunning");
        UnityEngine.Object.FindObjectOfType<SplashPage>().StartGame();
        Assert.IsTrue(Engine.RunUntil(() => run.Running, 600), "StartRunning");
        return Team.Instance.CurrentCharacter;
    }

    /// <summary>
    /// Launches the program, and a player who has skipped the tutorials (so the run is a free run with
    /// every control open) presses start; steps until the run is on.
    /// </summary>
    protected static Character StartRunPastTheTutorial()
    {
        Boot();
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();
        return StartRun();
    }

    /// <summary>A swipe from the screen's centre, as the player's finger makes it.</summary>
    protected static void Swipe(Vector2 direction)
    {
        Vector2 centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        Input.QueueSwipe(centre, centre + direction * 200f);
    }

    /// <summary>
    /// The track's crab (Assets/Resources/Objects/EnemyCrab, from the object pool the track spawns it
    /// from, by Enemy.Spawn as a segment spawns it), put in the runner's lane the distance ahead.
    /// </summary>
    protected static SonicDash.Objects.Enemy CrabAhead(Character runner, float distance)
    {
        SonicDash.Objects.Enemy crab = null;
        Engine.Batch(() =>
        {
            SonicDash.Objects.Enemy source = ((GameObject)Resources.Load("Objects/EnemyCrab")).GetComponent<SonicDash.Objects.Enemy>();
            crab = SonicDash.Objects.Enemy.Spawn(source, SonicDash.Track.TrackResourcesManager.ObjectPools, runner.CurrentSegment.transform);
            crab.transform.position = runner.transform.position + runner.transform.forward * distance;
        });
        return crab;
    }

    /// <summary>The game server stand-in on a free port, named to the game as GAME_SERVER_URL; stopped after the test.</summary>
    protected GameServer StartServer()
    {
        m_server = new GameServer();
        m_server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", m_server.BaseURL);
        return m_server;
    }

    /// <summary>Steps frames while the stand-in's HTTP replies come in, for at most 10 s of real time.</summary>
    protected static bool StepUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 10)
        {
            Engine.Step();
            Thread.Sleep(1);
        }
        return condition();
    }

    /// <summary>Creates a GameObject with the component, woken as a scene object is.</summary>
    protected static T Create<T>(string name = null) where T : Component
    {
        T component = null;
        Engine.Batch(() => component = new GameObject(name ?? typeof(T).Name).AddComponent<T>());
        return component;
    }
}

/// <summary>
/// The game keeps state in static fields, which a real launch starts fresh. The first call records
/// every static field of the game's assembly; each later call puts the recorded values back and
/// empties again the collections that were empty, so each test starts as a fresh launch would.
/// </summary>
public static class StaticState
{
    private static List<(FieldInfo Field, object Value, bool Empty)> s_initial;

    private static int Count(object value)
    {
        PropertyInfo count = value?.GetType().GetProperty("Count", Type.EmptyTypes);
        return value is IEnumerable && count != null && count.PropertyType == typeof(int) ? (int)count.GetValue(value) : -1;
    }

    public static void Restore()
    {
        if (s_initial == null)
        {
            s_initial = new List<(FieldInfo, object, bool)>();
            foreach (Type type in typeof(HLEventDispatch).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral)
                    {
                        object value = f.GetValue(null);
                        s_initial.Add((f, value, Count(value) == 0));
                    }
                }
            }
            return;
        }
        foreach (var entry in s_initial)
        {
            object current = entry.Field.GetValue(null);
            if (ReferenceEquals(current, entry.Value))
            {
                if (entry.Empty && Count(current) > 0) { current.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(current, null); }
            }
            else if (!entry.Field.IsInitOnly)
            {
                entry.Field.SetValue(null, entry.Value);
            }
        }
    }
}
