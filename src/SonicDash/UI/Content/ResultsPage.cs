/*
 * Drives the results screen after a run. Its properties read score, ring and banking figures from
 * the gameplay singletons and fall back to 0 when one is missing. Show picks the event or free-run
 * presentation, the counter methods relay start, skip and finish through serialized events, and
 * GotoNextScreen chooses the next page.
 */
using Lorsalio;
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.UI.Converters;
using System;
using UnityEngine;
using SonicDash.Events;
using System.Linq;

namespace SonicDash.UI.Content
{
	public class ResultsPage : MenuPage
	{
		[SerializeField]
		private UnityEngine.Events.UnityEvent m_onFreeRunScores = new UnityEngine.Events.UnityEvent();
		[SerializeField]
		private UnityEngine.Events.UnityEvent m_onEventScores = new UnityEngine.Events.UnityEvent();
		
		[SerializeField]
		private UnityEngine.Events.UnityEvent m_onStartCounters = new UnityEngine.Events.UnityEvent();
		[SerializeField]
		private UnityEngine.Events.UnityEvent m_onCountersFinished = new UnityEngine.Events.UnityEvent();

		public int ScoreValue
        {
			get
			{
				return Scoring.Instance != null ? Scoring.Instance.GetTotalScore() : 0;
			}
			set { }
		}

		public int PreviousBestScore
		{
			get
			{
				return Scoring.Instance != null ? Scoring.Instance.PreviousBestScore : 0;
			}
			set { }
		}

		public int RingsValue
		{
			get
			{
				return PlayerState.Instance != null ? PlayerState.Instance.Rings : 0;
			}
			set {}
		}

		public int RingsBankedValue
		{
			get
			{
				return PlayerStats.Instance != null ? (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run) : 0;
			}
			set{}
		}

		public int PreviousRingsValue
		{
			get
			{
				if (PlayerStats.Instance != null && PlayerState.Instance != null)
				{
                    // Gives the rings held before this run's banking; 500 rings with 120 banked
                    // this run gives 380.
                    return PlayerState.Instance.Rings - (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run);
				}
				else
				{
					return 0;
				}
			}
			
		    private set {}
		}


		public int BestScoreDisplay
		{
			get { 
				// Follows the animated score once it passes the old best: a best of 1000 with the
				// counter at 1200 shows 1200.
				return Math.Max(PreviousBestScore, ScoreCounterValue); 
			}
			private set { }
		}

		public int ScoreCounterValue { get; set; }

		public override void Show()
		{
			base.Show();

			bool showEventResult = MonoSingleton<EventsController>.Instance.EventRunEnded != null;
			if (showEventResult)
			{
				m_onEventScores.Invoke();
			}
			else
			{
				m_onFreeRunScores.Invoke();
			}
		}

		public void StartCounters()
		{
			m_onStartCounters.Invoke();
		}

		public void SkipCounters()
		{
			// GetComponentsInChildren without arguments leaves out inactive objects, so hidden
			// counters are not skipped. Each skipped counter jumps to its end value on its next
			// coroutine step.
			IntCounter[] counters = GetComponentsInChildren<IntCounter>();
			for (int i = 0; i < counters.Length; ++i)
			{
				counters[i].SkipCounter();
			}
		}

		public void OnDistanceCounterFinished()
		{
			m_onCountersFinished.Invoke();
		}

		public void GotoNextScreen()
		{
			bool showEventResult = MonoSingleton<EventsController>.Instance.EventRunEnded != null;
			
			// The events info page needs a finished event run, no quit from the run and an
			// internet connection; every other case goes to the landing page.
			if (showEventResult && !MonoSingleton<GameFlow>.Instance.HasQuitFromRun && ServerDispatch.IsConnectedToInternet()) 
			{
				MenuSystem.Instance.MoveToPage(MenuPageIdentifier.Events_Info, true);
			}
			else
			{
				// Show an interstitial ad from version 1.0.0 on, once the FTUE is over.
                if(Version.IsVersionAtLeast("1.0.0")
				   && !FTUEManager.Instance.IsFTUEActive()
                )
				{
					// With Number at 0.1.2, IsVersionAtLeast("1.0.0") is false, so this line is
					// not reached.
					Ads.ShowInterstitial();
				}
				MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing, true);
			}
		}
	}
}
