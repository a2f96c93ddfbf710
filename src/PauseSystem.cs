using UnityEngine;
using System.Collections;

using SonicDash;
using SonicDash.UI;


// Pausing is done through TimeScaler instead of changing Unity's timeScale directly. The PauseSystem sets
// the pause factor on TimeScaler, which scales time accordingly. Unpausing runs a countdown in a coroutine.
public class PauseSystem : MonoSingleton<PauseSystem>
{
	public bool IsPaused
	{
		get;
		private set;
	}
	
	public bool IsUnpausing
	{
		get;
		private set;
	}

	public bool ShowQuitButton
	{
		get;
		private set;
	}
	
	private IEnumerator m_unpausing;
	[SerializeField]
	protected float m_unpauseDuration = 1.0f;
	
	void Start()
	{
		HLEventDispatch.RegisterInterest("ResetRunning", this);
	}
	
	public void RequestPause(bool showQuitOption)
	{
		IsPaused = true;
		ShowQuitButton = showQuitOption;
		MenuSystem.Instance.MoveToPage(MenuPageIdentifier.pause);
		HLEventDispatch.GenerateEvent("OnGamePause");
		// Time stops only after the pause page and event are in place. TimeScaler.Pause is 0 while
		// paused and 1 in normal play.
		TimeScaler.Pause = 0f;
	}
	
	// Fulfill our requirement that we should pause when backgrounded.
	public void OnApplicationPause(bool pause) 
	{
		// Only when going to background during a run with no menu, pending menu or dialog up;
		// otherwise a page is already covering the game.
		if(pause && MonoSingleton<GameFlow>.Instance.RunInProgress)
		{
			if(MenuSystem.Instance.CurrentPage == null && MenuSystem.Instance.NextPage == null && DialogSystem.Instance.CurrentPage == null)
			{
				// A running countdown is dropped and its overlay hidden, so returning to the app
				// shows the pause page instead of resuming.
				if(m_unpausing != null)
				{
					StopCoroutine(m_unpausing);
					m_unpausing = null;
					IsUnpausing = false;
				}
				OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingame_countdown);
				RequestPause(false);
			}
		}
	}
	
	public void RequestUnpause()
	{
		// Ignored when not paused, so no countdown can start during play.
		if(IsPaused)
		{
			m_unpausing = Unpause();
			StartCoroutine(m_unpausing);
		}
	}
	
	public void ForceUnpauseCountdown()
	{
		// In case we're doing the closing countdown already, we're going to disregard it and do a new one.
		if(m_unpausing != null)
		{
			StopCoroutine(m_unpausing);
		}
		// In case we're actually electively paused right now, don't stay paused!
		TimeScaler.Pause = 0;
		m_unpausing = Unpause();
		StartCoroutine(m_unpausing);
	}
	
	public void RequestQuit()
	{
		// Quitting is refused once the countdown has started.
		if(!IsUnpausing)
		{
			if(m_unpausing != null)
			{
				StopCoroutine(m_unpausing);
				m_unpausing = null;
			}
			// Disposing the writer right after the event saves whatever EndRunning listeners wrote
			// to it.
			// The run's profile totals go with it, after every handler.
			using(PlayerStateWriter writer = new PlayerStateWriter("Quit Run"))
			{
				HLEventDispatch.GenerateEvent("EndRunning", writer, "Cancelled");
				PlayerStats.Instance.WriteValuesToPlayerState(writer);
			}
			HLEventDispatch.GenerateEvent("OnGameUnpause");
			TimeScaler.Pause = 1;
			IsPaused = false;
			IsUnpausing = false;
		}
	}
	
	public void RequestTogglePause()
	{
		if (!IsPaused)
		{
			RequestPause(true);
		}
		else if (!IsUnpausing)
		{
			RequestUnpause();
		}
	}
	
	public float UnpauseDuration
	{
		get
		{
			return m_unpauseDuration;
		}
		set
		{
			// Read-only because I want designers to change the unpause value in the inspector.
		}
	}
	
	IEnumerator Unpause()
	{
		IsUnpausing = true;
		
		if (MenuSystem.Instance.IsOpen)
		{
			MenuSystem.Instance.CloseAllPages();
		}
		
		OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_countdown);
		
		// Real seconds are used because scaled time is still stopped while the countdown shows.
		yield return StartCoroutine(Utilities.WaitForRealSeconds(m_unpauseDuration));
		
		TimeScaler.Pause = 1;
		IsPaused = false;
		IsUnpausing = false;
		HLEventDispatch.GenerateEvent("OnGameUnpause");
		m_unpausing = null;
	}
	
	private void Event_ResetRunning()
	{
		// A reset run always gets normal time back, even if it was left paused.
		TimeScaler.Pause = 1;
	}
	
}
