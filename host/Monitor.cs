using System;
using UnityEngine;
using SonicDash;
using SonicDash.Gameplay;
using SonicDash.Loaders;
using SonicDash.Player;
using SonicDash.UI;

/// <summary>
/// Steps frames and prints, besides what the game logs, what a player would see: the scenes
/// loading, the boot's progress, the game events that mark the boot and a run, the page shown, and
/// once a second in a run the distance, score and rings.
/// </summary>
public class Monitor
{
    private int m_scenes;
    private int m_progress = -1;
    private string m_page, m_dialog;
    private float m_nextRunReport;
    private bool m_running;

    public bool Booted { get; private set; }

    public Monitor()
    {
        foreach (string name in new[] { "InitialGameLoadCompletePreGui", "InitialGameLoadComplete", "CharacterLoadingComplete", "StartRunning", "EndRunning", "ResetRunning", "CutsceneFinished" })
        {
            HLEventDispatch.RegisterInterest(name, this, HLEventDispatch.Priority.Lowest);
        }
    }

    public void Step(int frames)
    {
        for (int i = 0; i < frames && !Engine.QuitRequested; ++i)
        {
            Engine.Step(1f / 60f);
            Report();
        }
    }

    /// <summary>Steps until the condition holds (at most maxFrames), then a second more.</summary>
    public void StepUntil(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !condition() && !Engine.QuitRequested; ++i)
        {
            Step(1);
        }
        Step(60);
    }

    private void Report()
    {
        for (; m_scenes < Engine.LoadedScenes.Count; ++m_scenes)
        {
            Console.WriteLine("[host] scene loaded: " + Engine.LoadedScenes[m_scenes]);
        }
        int progress = (int)(EntryPoint.LoadingProgress * 100f);
        if (progress != m_progress && !Booted)
        {
            m_progress = progress;
            Console.WriteLine(string.Format("[host] boot: loading {0}%", progress));
        }
        string page = MenuSystem.Instance.CurrentPage != null ? MenuSystem.Instance.CurrentPage.Identifier : null;
        if (page != m_page)
        {
            m_page = page;
            Console.WriteLine("[host] menu page: " + (page ?? "(none)"));
        }
        string dialog = DialogSystem.Instance.CurrentPage != null ? DialogSystem.Instance.CurrentPage.Identifier : null;
        if (dialog != m_dialog)
        {
            m_dialog = dialog;
            Console.WriteLine("[host] dialog: " + (dialog ?? "(none)"));
        }
        if (m_running && Time.time >= m_nextRunReport)
        {
            m_nextRunReport = Time.time + 1f;
            Character runner = Team.Instance.CurrentCharacter;
            Console.WriteLine(string.Format("[host] run: distance {0} m, score {1}, rings {2}, lane {3}",
                PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run), Scoring.Instance.GetTotalScore(), Scoring.Instance.CurrentHeldRings,
                runner != null ? runner.CurrentLane.ToString() : "-"));
        }
    }

    private void Event_InitialGameLoadCompletePreGui() { Console.WriteLine("[host] event: InitialGameLoadCompletePreGui"); }

    private void Event_InitialGameLoadComplete()
    {
        Console.WriteLine("[host] event: InitialGameLoadComplete");
        Booted = true;
    }

    private void Event_CharacterLoadingComplete() { Console.WriteLine("[host] event: CharacterLoadingComplete"); }

    private void Event_StartRunning()
    {
        Console.WriteLine("[host] event: StartRunning");
        m_running = true;
        m_nextRunReport = Time.time + 1f;
    }

    private void Event_EndRunning(PlayerStateWriter writer, string reason)
    {
        Console.WriteLine("[host] event: EndRunning (" + reason + ")");
        m_running = false;
    }

    private void Event_ResetRunning() { Console.WriteLine("[host] event: ResetRunning"); }

    private void Event_CutsceneFinished() { Console.WriteLine("[host] event: CutsceneFinished"); }
}
