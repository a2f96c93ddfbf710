using System.Collections;
using UnityEngine;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Analytics;

/// <summary>
/// Starts and ends runs. A start plays the game swipe; its animation events call back here: the
/// first (GameSwipe.TriggerLoading) once the swipe covers the screen, when the swipe is held while
/// the team loads and the track gets ready, and the second (GameSwipe.TriggerStartRunning) as it
/// clears, when the run starts (the info overlay with it). A run leaves the track used, so the next start resets it
/// (ResetRunning) unless a reset has come since.
/// </summary>
public class GameFlow : MonoSingleton<GameFlow>
{
    [SerializeField]
    private GameSwipe m_gameSwipe;

    private bool m_trackUsed = false;

    public bool RunInProgress { get; private set; }
    public bool HasQuitFromRun { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        HLEventDispatch.RegisterInterest("EndRunning", this);
        HLEventDispatch.RegisterInterest("ResetRunning", this);
    }

    private void OnDestroy()
    {
        HLEventDispatch.UnregisterAllInterests(this);
    }

    public void GameStartSelected(RunType runType)
    {
        if (RunInProgress)
        {
            return;
        }

        RunInProgress = true;
        HasQuitFromRun = false;
        if (Telemetry.Instance != null)
        {
            Telemetry.SetRunType(runType);
        }

        m_gameSwipe.gameObject.SetActive(true);
        Animation swipe = m_gameSwipe.GetComponent<Animation>();
        swipe.Rewind();
        swipe[swipe.clip.name].speed = 1.0f;
        swipe.Play();
    }

    /// <summary>
    /// The swipe covers the screen: it waits there while the run is made ready.
    /// </summary>
    public void OnGameSwipeComplete()
    {
        Animation swipe = m_gameSwipe.GetComponent<Animation>();
        swipe[swipe.clip.name].speed = 0.0f;
        StartCoroutine(PrepareRun(swipe));
    }

    private IEnumerator PrepareRun(Animation swipe)
    {
        if (MenuSystem.Instance.CurrentPage != null)
        {
            MenuSystem.Instance.CloseAllPages();
        }

        if (m_trackUsed)
        {
            HLEventDispatch.GenerateEvent("ResetRunning");
        }

        yield return StartCoroutine(CharacterLoader.Instance.PerformCharacterLoading());
        // The equipped sprites follow the team in: last run's effects go, this run's are loaded.
        yield return StartCoroutine(SonicDash.Sprites.SpriteLoader.Instance.PerformSpriteUnloading());
        yield return StartCoroutine(SonicDash.Sprites.SpriteLoader.Instance.PerformSpriteLoading());

        while (!TracksManager.Instance.IsReadyForRun)
        {
            yield return null;
        }

        swipe[swipe.clip.name].speed = 1.0f;
    }

    /// <summary>
    /// The run starts: the in-run info overlay opens, its bar set for the new run, and the run's
    /// missions are shown.
    /// </summary>
    public void OnGameSwipeRemoved()
    {
        m_trackUsed = true;
        HLEventDispatch.GenerateEvent("StartRunning");

        OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.info);
        InfoBar.Instance.ShowAtStartOfRun();
        FindObjectOfType<IngameMission>().ShowMissions();
    }

    private void Event_ResetRunning()
    {
        m_trackUsed = false;
    }

    private void Event_EndRunning(PlayerStateWriter writer, string reason)
    {
        RunInProgress = false;
        HasQuitFromRun = (reason == "Cancelled");

        ResultsPage resultsPage = GuiPageRegistry.Instance.GetGuiPage<ResultsPage>();
        if (resultsPage != null)
        {
            MenuSystem.Instance.MoveToPage(resultsPage);
        }
    }
}
