/*
 * Steps the engine frame by frame and, after each frame, prints only what has changed since the
 * last print. The last printed values are kept in fields and compared on every call. The
 * constructor registers an Event_ handler for each listed game event. InitialGameLoadComplete sets
 * Booted, which ends the boot-progress lines and starts the player summary. StartRunning and
 * EndRunning toggle m_running, which gates the junction, runner and per-second run lines and
 * pauses the player summary. Server messages are deduplicated by their increasing IDs.
 */
using System;
using System.Linq;
using UnityEngine;
using SonicDash;
using SonicDash.Gameplay;
using SonicDash.Loaders;
using SonicDash.Player;
using SonicDash.UI;

/// <summary>
/// Steps frames and prints, besides what the game logs, what a player would see: the scenes
/// loading, the boot's progress, the game events that mark the boot and a run, the page shown, the
/// server's messages, and in a run the runner's state, power-ups, dash and track as they change and
/// once a second the distance, score, rings and dash meter.
/// </summary>
public class Monitor
{
    /// <summary>
    /// The number of entries in Engine.LoadedScenes already printed, used as the index of the next
    /// one to print.
    /// </summary>
    private int m_scenes;
    /// <summary>
    /// Starts at -1 so that the first reading, even 0%, differs from it and is printed.
    /// </summary>
    private int m_progress = -1;
    private string m_page, m_dialog, m_wallet;
    private string m_overlays;
    /// <summary>
    /// Whether a fork was on the main track at the last report; a line is printed only when this
    /// turns true.
    /// </summary>
    private bool m_forkAhead;
    /// <summary>
    /// The Time.time at which the next per-second run line is due.
    /// </summary>
    private float m_nextRunReport;
    private bool m_running;
    /// <summary>
    /// Not cleared when a run ends, so a next run that starts in the same state prints no runner
    /// line at first.
    /// </summary>
    private string m_runner;
    /// <summary>
    /// The highest MessageID printed; starting at 0, only messages with positive IDs are printed.
    /// </summary>
    private long m_lastMessage;

    public bool Booted { get; private set; }

    private readonly ServiceMonitor m_services = new ServiceMonitor();

    public Monitor()
    {
        // Each name has a matching Event_<name> method below.
        foreach (string name in new[] { "InitialGameLoadCompletePreGui", "InitialGameLoadComplete", "CharacterLoadingComplete", "StartRunning", "EndRunning", "ResetRunning", "CutsceneFinished", "OnGamePause", "OnGameUnpause", "EventDataUpdated", "OnEventCompleted",
            "StartTeamSwap", "TeamSwapCharacterSelected", "EndTeamSwap", "EnterTunnel", "ExitTunnel", "OnPlayerDeath", "OnRevive", "OnPhaseStart", "OnPhaseEnd", "OnIncreaseXPLevel",
            "OnInboxMessagesFetched", "OnInboxMessagesHasNewMessage" })
        {
            HLEventDispatch.RegisterInterest(name, this, HLEventDispatch.Priority.Lowest);
        }
    }

    public void Step(int frames)
    {
        // Each frame advances 1/60 s, so 60 frames are one second of game time; the loop stops
        // early once a quit is requested.
        for (int i = 0; i < frames && !Engine.QuitRequested; ++i)
        {
            Engine.Step(1f / 60f);
            Report();
        }
    }

    /// <summary>Steps until the condition holds (at most maxFrames), then a second more.</summary>
    public void StepUntil(Func<bool> condition, int maxFrames)
    {
        // The condition is checked before each frame; with maxFrames 3600 this waits at most one
        // minute of game time.
        for (int i = 0; i < maxFrames && !condition() && !Engine.QuitRequested; ++i)
        {
            Step(1);
        }
        // The extra second is stepped even if the condition never held.
        Step(60);
    }

    private void Report()
    {
        m_services.Report();
        // Prints each scene appended since the last call, so every scene is printed once, in load
        // order.
        for (; m_scenes < Engine.LoadedScenes.Count; ++m_scenes)
        {
            Console.WriteLine("[host] scene loaded: " + Engine.LoadedScenes[m_scenes]);
        }
        // Truncates the fraction to a whole percent: 0.456 becomes 45.
        int progress = (int)(EntryPoint.LoadingProgress * 100f);
        // Boot progress stops printing once Booted is set, even if the value changes later.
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
            Console.WriteLine("[host] dialog: " + (dialog ?? "(none)") + DialogTexts(DialogSystem.Instance.CurrentPage));
        }
        // Outside a run no fork is looked up; otherwise this takes the first fork among the main
        // track's segments.
        SonicDash.Track.TrackSegment fork = m_running ? SonicDash.Track.TracksManager.Instance.GetTrack(SonicDash.Track.Track.Type.Main).m_segments.Find(s => s.IsFork()) : null;
        if ((fork != null) != m_forkAhead)
        {
            m_forkAhead = fork != null;
            if (fork != null)
            {
                // Indices 0 and 2 of GoingToTunnel are read as left and right: both true gives
                // "left and right", and only index 2 gives "right".
                Console.WriteLine("[host] track: junction ahead, the tunnel is to the " + (fork.GoingToTunnel[0] ? "left" : "") + (fork.GoingToTunnel[0] && fork.GoingToTunnel[2] ? " and " : "") + (fork.GoingToTunnel[2] ? "right" : ""));
            }
        }
        // Distinct drops repeated values that enum aliases produce. m_overlays starts null, so the
        // first report always prints, as "(none)" when nothing is open.
        string overlays = string.Join(", ", ((OverlayPageIdentifier[])Enum.GetValues(typeof(OverlayPageIdentifier))).Distinct().Where(o => o != OverlayPageIdentifier.None && OverlaySystem.Instance.IsOpen(o)));
        if (overlays != m_overlays)
        {
            m_overlays = overlays;
            Console.WriteLine("[host] overlays: " + (overlays.Length > 0 ? overlays : "(none)"));
        }
        Character character = m_running ? Team.Instance.CurrentCharacter : null;
        // The runner's state text, followed by each active mode.
        string state = character == null ? null : character.StateText + (character.IsInMagnetMode() ? ", magnet" : "")
            + (character.IsInShieldMode() ? ", shield" : "") + (character.IsInScoreDoublerMode() ? ", score doubler" : "")
            + (Dashing.Instance.IsDashing ? ", dashing" : "") + (character.isOnEnerbeam() ? ", on the enerbeam" : "")
            + (character.CurrentTrack != null && character.CurrentTrack.TrackType == SonicDash.Track.Track.Type.Rails ? ", on the rails track" : "");
        // A null state (outside a run) is neither printed nor stored.
        if (state != null && state != m_runner)
        {
            m_runner = state;
            Console.WriteLine("[host] runner: " + state);
        }
        // Null until booted. Each of the three sprite slots shows its sprite's parent name, or "-"
        // when empty.
        string wallet = Booted ? string.Format("rings {0}, red star rings {1}, tickets {2}, inbox {3}, saved team {4}", PlayerState.Instance.Rings,
            PlayerState.Instance.RedStarRings, PlayerState.Instance.Tickets, SonicDash.Inventory.InboxManager.Instance.NumItems,
            string.Join("/", PlayerState.Instance.CharacterSlots.Select(c => (SonicDash.Constants.CharacterDefines.Type)c)))
            + ", sprites " + string.Join("/", Enumerable.Range(0, 3).Select(s => SonicDash.Inventory.SpriteInventory.Instance.GetSpriteInSlot(s)?.Parent.name ?? "-"))
            + string.Format(" of {0} owned, xp {1} (level {2})", SonicDash.Inventory.SpriteInventory.Instance.GetNumSprites(), PlayerState.Instance.XP, PlayerState.Instance.XPLevel) : null;
        // Changes during a run are printed at the first report after EndRunning.
        if (wallet != m_wallet && !m_running)
        {
            m_wallet = wallet;
            Console.WriteLine("[host] player: " + wallet);
        }
        // At most one line per second of Time.time; the first is due one second after StartRunning
        // sets m_nextRunReport.
        if (m_running && Time.time >= m_nextRunReport)
        {
            m_nextRunReport = Time.time + 1f;
            Character runner = Team.Instance.CurrentCharacter;
            // The dash meter is the charge fraction truncated to a whole percent.
            Console.WriteLine(string.Format("[host] run: distance {0} m, score {1}, rings {2}, lane {3}, dash meter {4}%",
                PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run), Scoring.Instance.GetTotalScore(), Scoring.Instance.CurrentHeldRings,
                runner != null ? runner.CurrentLane.ToString() : "-", (int)(Dashing.Instance.GetChargeProgress() * 100f)));
        }
    }

    /// <summary>The texts a dialog shows (the strings its components hold for its labels), quoted.</summary>
    private static string DialogTexts(GuiPage page)
    {
        if (page == null)
        {
            return string.Empty;
        }
        // Collects the non-empty values of the public instance string fields each MonoBehaviour on
        // the page declares itself; inherited fields are not read.
        string[] texts = page.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)
            .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(c))).Where(t => !string.IsNullOrEmpty(t)).ToArray();
        // For the texts A and B this returns ` "A" | "B"`; with none, the dialog line gets no
        // suffix.
        return texts.Length > 0 ? " \"" + string.Join("\" | \"", texts) + "\"" : string.Empty;
    }

    private void Event_OnIncreaseXPLevel() { Console.WriteLine("[host] event: OnIncreaseXPLevel (level " + PlayerState.Instance.XPLevel + ")"); }

    private void Event_InitialGameLoadCompletePreGui() { Console.WriteLine("[host] event: InitialGameLoadCompletePreGui"); }

    private void Event_InitialGameLoadComplete()
    {
        Console.WriteLine("[host] event: InitialGameLoadComplete");
        // Main's StepUntil waits on this flag after booting.
        Booted = true;
    }

    private void Event_CharacterLoadingComplete() { Console.WriteLine("[host] event: CharacterLoadingComplete"); }

    private void Event_StartRunning()
    {
        Console.WriteLine("[host] event: StartRunning");
        // The followers are counted once, and the same count is printed for every filled slot.
        SonicDash.Sprites.SpriteFollow[] followers = SonicDash.Sprites.SpriteLoader.Instance.GetComponentsInChildren<SonicDash.Sprites.SpriteFollow>();
        for (int slot = 0; slot < 3; ++slot)
        {
            SonicDash.Sprites.SpriteInstance sprite = SonicDash.Inventory.SpriteInventory.Instance.GetSpriteInSlot(slot);
            if (sprite != null)
            {
                Console.WriteLine(string.Format("[host] sprite: {0} ({1}) in slot {2}, {3} effects beside the runner", sprite.Parent.name, sprite.Behaviour.GetType().Name, slot, followers.Length));
            }
        }
        // Set after the sprite lines, so per-second run reports begin only from here.
        m_running = true;
        m_nextRunReport = Time.time + 1f;
    }

    private void Event_EndRunning(PlayerStateWriter writer, string reason)
    {
        Console.WriteLine("[host] event: EndRunning (" + reason + ")");
        // Clearing this stops the run lines and lets the player summary print again.
        m_running = false;
    }

    private void Event_ResetRunning() { Console.WriteLine("[host] event: ResetRunning"); }

    private void Event_CutsceneFinished() { Console.WriteLine("[host] event: CutsceneFinished"); }

    private void Event_StartTeamSwap() { Console.WriteLine("[host] event: StartTeamSwap"); }

    private void Event_TeamSwapCharacterSelected() { Console.WriteLine("[host] event: TeamSwapCharacterSelected (" + Team.Instance.CurrentCharacterType + ")"); }

    private void Event_EndTeamSwap() { Console.WriteLine("[host] event: EndTeamSwap"); }

    private void Event_EnterTunnel() { Console.WriteLine("[host] event: EnterTunnel"); }

    private void Event_ExitTunnel() { Console.WriteLine("[host] event: ExitTunnel"); }

    private void Event_OnPlayerDeath(PlayerStateWriter writer) { Console.WriteLine("[host] event: OnPlayerDeath"); }

    private void Event_OnRevive() { Console.WriteLine("[host] event: OnRevive"); }

    private void Event_OnPhaseStart(string phase) { Console.WriteLine("[host] event: OnPhaseStart (" + phase + ")"); }

    private void Event_OnPhaseEnd(string phase) { Console.WriteLine("[host] event: OnPhaseEnd (" + phase + ")"); }

    private void Event_OnGamePause() { Console.WriteLine("[host] event: OnGamePause"); }

    private void Event_OnGameUnpause() { Console.WriteLine("[host] event: OnGameUnpause"); }

    private void Event_OnEventCompleted() { Console.WriteLine("[host] event: OnEventCompleted"); }

    /// <summary>
    /// Both inbox events lead to ServerMessages, which skips IDs already printed, so a message
    /// fetched twice prints once.
    /// </summary>
    private void Event_OnInboxMessagesFetched() { ServerMessages(); }

    private void Event_OnInboxMessagesHasNewMessage() { ServerMessages(); }

    /// <summary>Each new server message (type, event, gift), and for an event's the reward the game took from it.</summary>
    private void ServerMessages()
    {
        // The filter runs lazily against m_lastMessage as it is raised inside the loop, so an ID
        // lower than one printed earlier in the same pass is skipped.
        foreach (ServerDispatchMessages.MessageEntry message in ServerDispatchMessages.Messages.Where(m => m.MessageID > m_lastMessage))
        {
            m_lastMessage = message.MessageID;
            // Messages with EventId 0 never match an event, so their lines get no reward suffix.
            SonicDash.Events.Event theEvent = Enumerable.Range(0, SonicDash.Events.EventsController.Instance.GetNumEvents())
                .Select(SonicDash.Events.EventsController.Instance.GetEvent).FirstOrDefault(e => e.EventId == message.EventId && message.EventId != 0);
            Console.WriteLine(string.Format("[host] server message {0}: type {1}, event {2}, \"{3}\", gift {4} x{5}{6}", message.MessageID, message.MessageType, message.EventId,
                message.Body, message.GiftProductId, message.GiftQuantity, theEvent == null ? string.Empty : "; the event's latest reward: " + (theEvent.LatestReward ?? "none")));
        }
    }

    /// <summary>The server's leaderboard of each live event fetched (player id: score).</summary>
    private void Event_EventDataUpdated(CTNetTypes.EventDataResponse response)
    {
        // An event with null Entries prints an empty leaderboard, "[]".
        foreach (CTNetTypes.EventData data in response.EventDatas)
        {
            Console.WriteLine(string.Format("[host] server event {0}: leaderboard [{1}]", data.EventId,
                string.Join(", ", System.Linq.Enumerable.Select(data.Entries ?? new CTNetTypes.EventLeaderboardEntry[0], e => e.PlayerId + ": " + e.Score))));
        }
    }
}
