/*
 * A menu page that shows one event: its title, time left, run cost, league rank, required
 * character, and either a prize list or a scrolling leaderboard chosen by the event's
 * classification. Setup fills everything once, using the event given to SetEvent or, when none was
 * given, the controller's last event run. While this page is current, Update keeps the countdown,
 * leaderboard rows, run button, character and tickets up to date. Show arms a one-time ticket
 * display that may push the events page onto the HUD as a back target, and Hide pops it again.
 * StartEvent spends tickets and starts the run, or opens the no-internet or tickets dialog
 * instead.
 */
using System.Collections.Generic;
using SonicDash.Analytics;
using SonicDash.UI.Content;
using UnityEngine.UI;
using UnityEngine;
using Lorsalio.Localisation;
using Lorsalio;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Events;
using SonicDash.Missions;
using UnityEngine.EventSystems;


namespace SonicDash.UI.Content
{
	public class EventInfo : MenuPage
	{
		/// <summary>
		/// Invoked from StartEvent when the ticket balance minus this event's cost is zero or less,
		/// before the tickets are deducted: 3 tickets and a cost of 3 gives 0, so it fires.
		/// </summary>
		[SerializeField] private UnityEngine.Events.UnityEvent m_OnOutOfTickets = new UnityEngine.Events.UnityEvent();

		[SerializeField] GameObject	m_label;
		[SerializeField] GameObject	m_timeLeft;
		[SerializeField] GameObject	m_progressScrollPanel;
		[SerializeField] GameObject	m_rankingScrollPanel;
		[SerializeField] GameObject	m_progress;
		[SerializeField] GameObject	m_ranking;
		[SerializeField] GameObject	m_daily;
		[SerializeField] GameObject	m_global;
		[SerializeField] GameObject	m_character;
		[SerializeField] GameObject m_top;
		[SerializeField] GameObject m_topText;
		[SerializeField] GameObject	m_default;
		[SerializeField] GameObject m_sonic;
		[SerializeField] GameObject m_tails;
		[SerializeField] GameObject m_knuckles;
		[SerializeField] GameObject m_amy;
		[SerializeField] GameObject m_sticks;
		[SerializeField] GameObject m_run;
		[SerializeField] GameObject m_divider;
		[SerializeField] GameObject m_emptyLeaderboard;
		/// <summary>
		/// Receives the event's Cost in Setup.
		/// </summary>
		[SerializeField] PropertyReference m_runCost;
		[SerializeField] PropertyReference m_leagueRank;
		[SerializeField] PropertyReference m_leagueRankText;
		[SerializeField] Image m_leagueRankIcon;
		/// <summary>
		/// Set true only for Progress or Global events that have at least one ranking reward.
		/// </summary>
		[SerializeField] PropertyReference m_toggleLeaderboardButton;
		[SerializeField] PropertyReference m_topContentProgress;
		[SerializeField] PropertyReference m_topContentRanking;
		[SerializeField] PropertyReference m_topContentRankingText;


		[SerializeField] PropertyReference m_tabProgressEvent;
		[SerializeField] PropertyReference m_tabProgressInfo;
		[SerializeField] Text m_tabProgressText;

		[SerializeField] PropertyReference m_tabGlobalEvent;
		[SerializeField] PropertyReference m_tabGlobalInfo;

		/// <summary>
		/// Extra vertical spacing added to every leaderboard row height and to the divider height
		/// when rows are laid out.
		/// </summary>
		[SerializeField] float m_awardGap = 32.0f;



		/// <summary>
		/// Seconds until the next refresh tick. Update counts it down and adds EventRefreshTime to
		/// it, so an overshoot carries into the next interval.
		/// </summary>
		float m_refreshTime;
		/// <summary>
		/// Number of refresh ticks since the last Setup; exposed through GetRefresh.
		/// </summary>
		int m_refresh;
		/// <summary>
		/// Set by Show and cleared only once ShowTickets finds the HUD's back button, so the ticket
		/// display is retried every Update until the HUD is ready.
		/// </summary>
		bool m_showTickets;
		/// <summary>
		/// True when ShowTickets pushed the events page onto the HUD's back stack; Hide pops it
		/// only in that case.
		/// </summary>
		bool m_forcingPreviousMenu;

		/// <summary>
		/// Event chosen through SetEvent. Setup and Update fall back to the last event run when
		/// this is null, but StartEvent does not.
		/// </summary>
		SonicDash.Events.Event m_myEvent; 
		/// <summary>
		/// Set in Awake, so it refers to the instance that woke most recently.
		/// </summary>
		public static EventInfo Instance { get; private set; }

		/// <summary>
		/// Only stores the event; nothing on screen changes until Setup runs.
		/// </summary>
		public void SetEvent(SonicDash.Events.Event myEvent)
		{
			m_myEvent = myEvent;
		}


		public SonicDash.Events.Event Event
		{
			get
			{
				return m_myEvent;
			}
		}


		/// <summary>
		/// This and the following properties pass straight through to the serialized fields. A
		/// replaced object is used from the next Setup or Update on.
		/// </summary>
		public GameObject Label
		{
			get
			{
				return m_label;
			}
			set
			{
				m_label = value;
			}
		}

		public GameObject TimeLeft
		{
			get
			{
				return m_timeLeft;
			}
			set
			{
				m_timeLeft = value;
			}
		}

		public GameObject ProgressScrollPanel
		{
			get
			{
				return m_progressScrollPanel;
			}
			set
			{
				m_progressScrollPanel = value;
			}
		}

		public GameObject RankingScrollPanel
		{
			get
			{
				return m_rankingScrollPanel;
			}
			set
			{
				m_rankingScrollPanel = value;
			}
		}

		public GameObject Progress
		{
			get
			{
				return m_progress;
			}
			set
			{
				m_progress = value;
			}
		}

		public GameObject Ranking
		{
			get
			{
				return m_ranking;
			}
			set
			{
				m_ranking = value;
			}
		}

		public GameObject Daily
		{
			get
			{
				return m_daily;
			}
			set
			{
				m_daily = value;
			}
		}

		public GameObject Global
		{
			get
			{
				return m_global;
			}
			set
			{
				m_global = value;
			}
		}

		public GameObject Character
		{
			get
			{
				return m_character;
			}
			set
			{
				m_character = value;
			}
		}

		public GameObject Top
		{
			get
			{
				return m_top;
			}
			set
			{
				m_top = value;
			}
		}

		public GameObject TopText
		{
			get
			{
				return m_topText;
			}
			set
			{
				m_topText = value;
			}
		}

		public GameObject Default
		{
			get
			{
				return m_default;
			}
			set
			{
				m_default = value;
			}
		}

		public GameObject Sonic
		{
			get
			{
				return m_sonic;
			}
			set
			{
				m_sonic = value;
			}
		}

		public GameObject Tails
		{
			get
			{
				return m_tails;
			}
			set
			{
				m_tails = value;
			}
		}

		public GameObject Knuckles
		{
			get
			{
				return m_knuckles;
			}
			set
			{
				m_knuckles = value;
			}
		}

		public GameObject Amy
		{
			get
			{
				return m_amy;
			}
			set
			{
				m_amy = value;
			}
		}

		public GameObject Sticks
		{
			get
			{
				return m_sticks;
			}
			set
			{
				m_sticks = value;
			}
		}

		public GameObject RunButton
		{
			get
			{
				return m_run;
			}
			set
			{
				m_run = value;
			}
		}

		public float AwardGap
		{
			get
			{
				return m_awardGap;
			}
			set
			{
				m_awardGap = value;
			}
		}

		/// <summary>
		/// Lets other code see how many refresh intervals have passed since Setup, for example to
		/// run their own periodic work.
		/// </summary>
		public int GetRefresh()
		{
			return m_refresh;
		}

		protected override void Awake()
		{
			base.Awake();

			Instance = this;
		}

		/// <summary>
		/// Resets the per-visit flags before trying the ticket display, so each showing can push
		/// the back target again.
		/// </summary>
		public override void Show()
		{
			base.Show();

			m_showTickets = true;
			m_forcingPreviousMenu = false;
			ShowTickets();
		}

		/// <summary>
		/// Adjusts the HUD before base.Hide runs.
		/// </summary>
		public override void Hide()
		{
			var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)OverlayPageIdentifier.menu_hud);
			if (overlayPage != null)
			{
				var hud = overlayPage.gameObject.GetComponent<MenuHud>();
				if (hud != null)
				{
					// The page being moved to decides whether the inbox comes back.
					var page = MenuSystem.Instance.NextPage;

					// Ignore this case
					if (page != EventsMenu.Instance)
					{
						hud.ShowInbox();
					}

					// Undoes the back-target push made by ShowTickets, so the HUD stack is left as
					// it was before this page.
					if (m_forcingPreviousMenu == true)
					{
						hud.PopPreviousMenuPage();
					}
				}
			}

			base.Hide();
		}

		public void Setup()
		{
			// Falls back to the last event run when no event was set.
			var theEvent = m_myEvent;
			if (theEvent == null)
			{
				theEvent = EventsController.Instance.GetLastEventRun ();
			}

			// Without an event, only the refresh counter and timer are reset.
			if (theEvent != null)
			{
		
				if (m_label != null)
				{
					SetText (m_label, theEvent.Title);
				}

				if (m_timeLeft != null)
				{
					SetText (m_timeLeft, theEvent.TimeLeft ());
				}

				if(m_runCost != null)
				{
					m_runCost.Set(theEvent.Cost);
				}

				// The league rank widget is shown only for Ranking events, with the player's rank
				// from the server dispatcher and the event's rank icon when it has one.
				if (m_leagueRank != null)
				{
					if(theEvent.EventClassification == EventDefinition.Classification.Ranking)
					{
						m_leagueRank.Set(true);
						m_leagueRankText.Set(ServerDispatchEvents.Instance.PlayerRank);

						if (m_leagueRankIcon != null)
						{
							var rankIcon = theEvent.RankIcon;

							if (rankIcon != null)
							{
								m_leagueRankIcon.sprite = rankIcon;
							}
						}
					}
					else
					{
						m_leagueRank.Set(false);
					}
				}

				// Character, panels, run button and tabs are set in this order each time Setup
				// runs; the run button also depends on ticket state at this moment.
				DoCharacter(theEvent);
				DoEventContainer(theEvent);
				ShowRunButton(theEvent);
				DoTabElements(theEvent);

				// Exactly one of the two top content areas is on: the ranking one for Ranking
				// events, the progress one for every other classification.
				if (m_topContentProgress != null)
				{
					m_topContentProgress.Set(theEvent.EventClassification != EventDefinition.Classification.Ranking);

				}
				if (m_topContentRanking != null)
				{
					m_topContentRanking.Set(theEvent.EventClassification == EventDefinition.Classification.Ranking);
				}
				if (m_topContentRankingText != null)
				{
					m_topContentRankingText.Set(theEvent.Info);
				}



				// An unfinished event with less time left than the warning threshold queues and
				// shows the hurry-up pop-up. Both values are in seconds: a threshold of 3600 and
				// 1800 seconds left shows it.
				if (!theEvent.HasFinished())
				{
					if (theEvent.TimeRemaining.TotalSeconds < EventsController.Instance.EventHurryUpWarningTime)
					{
		
						EventPopUp.ShowNext (EventPopUp.PopUpType.HurryUp);
				
						OverlaySystem.Instance.ShowPage (OverlayPageIdentifier.event_pop_up);
					}
				}
			}




			// Restarts the tick count and sets a full interval before the first tick.
			m_refresh = 0;
			m_refreshTime = EventsController.Instance.EventRefreshTime;
		}

		/// <summary>
		/// All work is skipped while another menu page is current, so a hidden page neither ticks
		/// nor moves leaderboard rows.
		/// </summary>
		void Update()
		{
			if (MenuSystem.Instance.CurrentPage == this)
			{
				var theEvent = m_myEvent;
				if (theEvent == null)
				{
					theEvent = EventsController.Instance.GetLastEventRun ();
				}

				if(theEvent != null)
				{

					if (m_timeLeft != null)
					{
						SetText (m_timeLeft, theEvent.TimeLeft ());
					}

					// Runs the leaderboard recycle pass every frame, not just on refresh ticks.
					RefreshLeaderboard (theEvent);

					m_refreshTime -= Time.deltaTime;

					// With a 10 second interval, a tick that brings the timer to -0.2 sets it back
					// to 9.8.
					if (m_refreshTime <= 0)
					{
						// Only Global events have their progress widget re-queried on a tick;
						// every classification advances the counter.
						if (theEvent.EventClassification == EventDefinition.Classification.Global)
						{
							if (m_global != null)
							{
								var globalEventProgress = m_global.transform.GetComponentInChildren<EventProgress>();
								if (globalEventProgress != null)
								{
									globalEventProgress.Refresh();
								}
							}
						}

						m_refresh += 1;
						m_refreshTime += EventsController.Instance.EventRefreshTime;
					}

					// Rechecked each frame so the button appears or disappears as the event
					// starts, finishes or tickets change.
					ShowRunButton(theEvent);

					DoCharacter(theEvent);

					ShowTickets();
				}
			}
		}


		/// <summary>
		/// Confirmation callback of the no-internet dialog; returns to the landing page.
		/// </summary>
		public void WarnAboutNoInternetConfirm()
{
	MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing);
}
		/// <summary>
		/// Does nothing when no event was set through SetEvent.
		/// </summary>
		public void StartEvent()
		{
			if(m_myEvent != null)
			{


				if(TicketManager.Instance.CanRunEvent(m_myEvent))
				{



					// When offline, no tickets are spent. A dialog with a single OK button and no
					// close button is shown instead.
					if(ServerDispatch.IsConnectedToInternet() == false)
					{
						var properties = new DialogGeneralInformation.DisplayProperties();
						properties.m_confirmationCallback = WarnAboutNoInternetConfirm;

						properties.m_titleID = LanguageStringIdentifier.NO_INTERNET_TITLE;
						properties.m_informationLabelID = LanguageStringIdentifier.NO_INTERNET_BODY;
						properties.m_confirmationLabelID = LanguageStringIdentifier.None;
						properties.m_negativeButtonLabelID = LanguageStringIdentifier.ACTION_OK;
						properties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
						properties.m_negativeButtonEnabled = false;
						properties.m_closeButtonEnabled = false;
					
						DialogGeneralInformationHelper.OpenDialogGeneralInformation(properties, false);
					}
					else
					{
						// Compared before deduction, so the out-of-tickets event fires when this
						// run uses up the last tickets.
						if ((PlayerState.Instance.Tickets - m_myEvent.Cost) <= 0)
	                	{
		                	m_OnOutOfTickets.Invoke();
	                	}
	                	// The ticket deduction and the run start happen inside one writer scope.
	                	// The order is: spend tickets, start the event run, tag telemetry, hide
	                	// the info overlay, then start the game as an event run.
	                	using(var ps = new PlayerStateWriter("StartEvent")) 
	                	{
							ps.PlayerState.AddTickets(-m_myEvent.Cost);

							EventsController.Instance.StartEventRun(m_myEvent);

							// Set event ID in analytics run state
							Telemetry.SetRunEvent(m_myEvent);

							OverlaySystem.Instance.HidePage(OverlayPageIdentifier.info);

							GameFlow.Instance.GameStartSelected(RunType.Event);
						}
					}
				}
				else
				{
					// When the player can't run the event, the tickets dialog is opened for this
					// event instead.
					TicketsDialog.SetCurrentEvent(m_myEvent);

					DialogSystem.Instance.ShowPage(DialogPageIdentifier.tickets);
				}
			}
		}

		/// <summary>
		/// Shows the single panel that matches the event's classification and sets the leaderboard
		/// toggle and scroll areas to match.
		/// </summary>
		void DoEventContainer(SonicDash.Events.Event theEvent)
		{
			// All four panels are turned off first, so only the chosen one ends up active.
			if (m_progress != null)
			{
				m_progress.SetActive (false);
			}
			if (m_ranking != null)
			{
				m_ranking.SetActive (false);
			}
			if (m_daily != null)
			{
				m_daily.SetActive (false);
			}
			if (m_global != null)
			{
				m_global.SetActive (false);
			}

			bool showProgressToggle = false;
			bool isRankOrDaily = false;

			switch (theEvent.EventClassification)
			{
			// ShowProgress activates the panel itself, so there is no separate SetActive here.
			case EventDefinition.Classification.Progress:

				if (m_progress != null)
				{
					showProgressToggle = theEvent.GetNumRankingRewards () > 0;
					ShowProgress (m_progress, theEvent);
				}
				break;

			// isRankOrDaily becomes true only here, for Ranking events that have a ranking panel.
			case EventDefinition.Classification.Ranking:

				if (m_ranking != null)
				{
					ShowLeaderboard (m_ranking, theEvent);
					isRankOrDaily = true;
				}
				break;

			case EventDefinition.Classification.Daily:

				if (m_daily != null)
				{
					m_daily.SetActive (true);
					ShowProgress (m_daily, theEvent);
				}
				break;

			case EventDefinition.Classification.Global:

				if (m_global != null)
				{
					m_global.SetActive (true);
					showProgressToggle = theEvent.GetNumRankingRewards () > 0;
					ShowProgress (m_global, theEvent);
				}
				break;
			}

			if (m_toggleLeaderboardButton != null) {
				m_toggleLeaderboardButton.Set (showProgressToggle);
			}

			// The scroll panels' parents are switched: the ranking area is on for a Ranking event
			// and the progress area is on otherwise.
			if (m_progressScrollPanel != null)
			{
				m_progressScrollPanel.transform.parent.gameObject.SetActive (!isRankOrDaily);
			}
			if (m_rankingScrollPanel != null)
			{
				m_rankingScrollPanel.transform.parent.gameObject.SetActive (isRankOrDaily);
			}
		}

		/// <summary>
		/// Activates the panel, makes it the content of its parent ScrollRect when there is one,
		/// and does a first layout of the leaderboard rows.
		/// </summary>
		void ShowLeaderboard(GameObject panel, SonicDash.Events.Event theEvent)
		{
			panel.SetActive (true);

			ScrollRect scrollRectangle2 = panel.transform.parent.gameObject.GetComponent<ScrollRect>();
			if (scrollRectangle2 != null)
			{
				RectTransform rankingRect = (RectTransform)panel.transform;
				scrollRectangle2.content = rankingRect;
			}

			// Detail the rewards for the stuff
			DoRankingEventContainer(panel, theEvent, false);
		}



		/// <summary>
		/// The global tabs are on only for Global events and the progress tabs only for Progress
		/// events. The matching tab's target receives a first-layout leaderboard.
		/// </summary>
		void DoTabElements(SonicDash.Events.Event theEvent)
		{
			bool showGlobal = theEvent.EventClassification == EventDefinition.Classification.Global;
			bool showProgress = theEvent.EventClassification == EventDefinition.Classification.Progress;

			if (m_tabGlobalEvent != null)
			{
				m_tabGlobalEvent.Set(showGlobal);
			}
			if (m_tabGlobalInfo != null)
			{
				m_tabGlobalInfo.Set(showGlobal);
			}
			if (m_tabProgressEvent != null)
			{
				m_tabProgressEvent.Set(showProgress);
			}
			if (m_tabProgressInfo != null)
			{
				m_tabProgressInfo.Set(showProgress);
			}

			if (showProgress)
			{
				ShowLeaderboard(m_tabProgressEvent.target.gameObject, theEvent);
				if (m_tabProgressText != null)
				{
					m_tabProgressText.text = theEvent.Info;
				}
			}
			else if (showGlobal)
			{
				ShowLeaderboard(m_tabGlobalEvent.target.gameObject, theEvent);
			}
		}

		/// <summary>
		/// Shows the prize boxes for this event, sizes the panel to fit them, and scrolls to the
		/// first prize not yet earned.
		/// </summary>
		void ShowProgress(GameObject panel, SonicDash.Events.Event theEvent)
		{
			panel.SetActive (true);

			// Searches the whole page, inactive objects included. Boxes under other panels are
			// simply activated.
			EventPrizebox[] prizeBoxes = GetComponentsInChildren<EventPrizebox>(true);

			float minY = Mathf.Infinity;
			float maxY = -Mathf.Infinity;
			float target = Mathf.Infinity;

			for (int i = 0; i < prizeBoxes.Length; ++i)
			{
				if (prizeBoxes [i].transform.parent == panel.transform)
				{
					// A box is used only if its Prize index is below the event's number of
					// progress rewards. Extra boxes are hidden and do not count toward the size.
					if (prizeBoxes [i].Prize < theEvent.GetNumProgressRewards ())
					{
						RectTransform rect = prizeBoxes [i].transform as RectTransform;
						minY = Mathf.Min (minY, rect.offsetMin.y);
						maxY = Mathf.Max (maxY, rect.offsetMax.y);
						prizeBoxes [i].gameObject.SetActive (true);

						if (target == Mathf.Infinity) {
							// Prize numbering runs in reverse of reward indices: with 5 rewards,
							// Prize 1 checks reward 3. The first box in search order with Prize 0
							// or an unawarded reward becomes the scroll target.
							if (prizeBoxes[i].Prize == 0 || !theEvent.IsProgressRewardAwarded(theEvent.GetNumProgressRewards() - 1 - prizeBoxes[i].Prize))
							{
								target = rect.offsetMax.y;
							}
						}
					}
					else
					{
						prizeBoxes [i].gameObject.SetActive (false);
					}
				}
				else
				{
					prizeBoxes [i].gameObject.SetActive (true);
				}
			}

			// The panel height spans the used boxes: a minY of -400 and a maxY of 0 give 400. The
			// panel is moved up by maxY minus the target's top edge, and the background's top edge
			// is set 90 below maxY.
			if (m_progressScrollPanel != null)
			{
				RectTransform rect = panel.transform as RectTransform;
				rect.sizeDelta = new Vector2 (rect.sizeDelta.x, maxY - minY);

				if (target != Mathf.Infinity)
				{
					rect.localPosition = new Vector3 (0.0f, maxY - target, 0.0f);
				}

				ScrollRect scrollRectangle = m_progressScrollPanel.GetComponent<ScrollRect>();
				scrollRectangle.content = rect;

				RectTransform bgRect = m_progressScrollPanel.transform as RectTransform;
				bgRect.offsetMin = new Vector2 (bgRect.offsetMin.x, 0.0f);
				bgRect.offsetMax = new Vector2 (bgRect.offsetMax.x, -90.0f - maxY);
			}
		}
	

		/// <summary>
		/// Lays out the leaderboard rows in a pooled list. With refresh false it places every
		/// visible row and scrolls to the player. With refresh true it only recycles rows that have
		/// scrolled far out of view.
		/// </summary>
		void DoRankingEventContainer(GameObject rankingObject, SonicDash.Events.Event theEvent, bool refresh)
		{
			// Rows are the direct children tagged "Ranking Leaderboard Entry". The first one found
			// is the template cloned for extra rows.
			RectTransform rankingRect = rankingObject.transform as RectTransform;

			// Find the container and entry prefab...
			List<RectTransform> leaderboardEntries = new List<RectTransform>();
			RectTransform entryPrefab = null;

			for(int i = 0; i < rankingRect.childCount; ++i)
			{
				Transform child = rankingRect.GetChild(i);
				if (child.gameObject.tag == "Ranking Leaderboard Entry")
				{
					RectTransform entryRect = child as RectTransform;
					leaderboardEntries.Add (entryRect);

					if (entryPrefab == null)
					{
						entryPrefab = entryRect;
					}
				}
			}

			// A board whose first row was never set up (its data came after the page opened) gets
			// its first layout instead of a refresh.
			refresh = refresh && entryPrefab.GetComponent<RankingEventEntryPicker>().LeaderboardIndex >= 0;

			// The ranking object's parent acts as the visible viewport.
			RectTransform parentContainer = rankingRect.parent as RectTransform;

			// Figure out how many leaderboard entries fit in the container
			float parentHeight = parentContainer.rect.height + entryPrefab.rect.height * 2.0f;	// Do 2.0 because the container moves 1 entry above the top and 1 entry below the bottom (to allow for better movement)

			// Work out position, in terms of rank (not index)
			int playerIndex = 0;
			// LocalPlayerRanking supplies the player's index and the total number of entries.
			int leaderboardCount = 0;
			theEvent.LocalPlayerRanking (out playerIndex, out leaderboardCount);

			// Row pitch: a 80 high row with a 32 gap gives 112.
			float entryHeight = entryPrefab.rect.height + m_awardGap;
			float dividerHeight = 0.0f;
			if (m_divider != null)
			{
				RectTransform dividerRect = m_divider.transform as RectTransform;
				dividerHeight = dividerRect.rect.height + m_awardGap;
			}

			// The divider is placed at the promotion rank only when that rank lies within the
			// board: a rank of 10 with a 112 pitch puts it at -1120. Otherwise it is hidden.
			int promotionRank = theEvent.GetPromotionRank ();

			// Crop the list if necessary
			if (m_divider != null)
			{
				if (promotionRank < leaderboardCount)
				{
					float promotionHeight = promotionRank * entryHeight;

					m_divider.SetActive(true);

					RectTransform dividerRect = m_divider.transform as RectTransform;
					dividerRect.anchoredPosition = new Vector2 (0.0f, -promotionHeight);
				}
				else
				{
					m_divider.SetActive(false);
				}
			}

			// Stays 0 on first layout. During a refresh it takes the LeaderboardIndex of the last
			// visible row, which offsets any newly created rows.
			int rank0 = 0;
			// Rows needed to fill the viewport: a 600 high viewport with 80 high rows gives 760,
			// then (760 + 112) / 112 = 7 after truncation, plus 1 = 8.
			int numEntries = (int)((parentHeight + (entryHeight))/entryHeight) + 1;



			// Work out the scrolling position
			int listStartOffset = 0;
			// Scrolling is needed only when there are more entries than pooled rows.
			int visibleEntries = System.Math.Min(numEntries, leaderboardCount);
			bool enableScrolling = leaderboardCount > numEntries;

			// On first layout the window starts three rows above the player and is clamped so it
			// doesn't run past the end. With 50 entries and 8 rows, player 20 starts at 17, and
			// player 46 or 48 starts at 42.
			if (!refresh && enableScrolling && playerIndex > 3)
			{
				if (playerIndex < leaderboardCount - 3)
				{
					listStartOffset = playerIndex - 3;

					int unseenListEntries = leaderboardCount - listStartOffset;
					if (unseenListEntries < visibleEntries)
						listStartOffset = leaderboardCount - visibleEntries;
				}
				else
				{
					listStartOffset = leaderboardCount - visibleEntries;
				}
			}

			// Show empty leaderboard
			if (leaderboardEntries.Count > 0)
			{
				// With no entries, the empty message is formatted with the promotion rank and the
				// viewport is hidden. Otherwise the reverse.
				if (leaderboardCount == 0)
				{
					// Turn off the leaderboard...
					if (m_emptyLeaderboard != null)
					{
						m_emptyLeaderboard.SetActive(true);
						HLLocalisedString text = m_emptyLeaderboard.GetComponent<HLLocalisedString>();
						if (text != null)
						{
							text.FormatStringOnStart(theEvent.GetPromotionRank());
						}
					}
					parentContainer.gameObject.SetActive(false);
				}
				else
				{
					if (m_emptyLeaderboard != null)
					{
						m_emptyLeaderboard.SetActive(false);
					}
					parentContainer.gameObject.SetActive(true);
				}

				// 'Place' the existing entries (which might just be dummies)...
				float leaderboardHeight = 0.0f;

				for (int entryListIndex = 0; entryListIndex < leaderboardEntries.Count; ++entryListIndex)
				{
					RectTransform entry2 = leaderboardEntries[entryListIndex];
					// Each pooled row maps to one rank in the current window.
					int rank = entryListIndex + listStartOffset;
					if (entryListIndex < visibleEntries && rank < leaderboardCount && rank >= 0)
					{
						// The divider height is counted once, when the row at the promotion rank
						// is reached.
						if (rank == promotionRank && promotionRank > 0 && m_divider != null)
						{
							leaderboardHeight += dividerHeight;
						}

						RankingEventEntryPicker entry = entry2.gameObject.GetComponent<RankingEventEntryPicker>();

						if (refresh)
						{
							rank0 = entry.LeaderboardIndex;
						}

						bool show = !refresh;

						// Recycling: offsetMin is the row's position relative to the viewport top.
						// A row more than two pitches above is moved down by visibleEntries ranks,
						// and a row more than two pitches below the viewport bottom is moved up by
						// the same amount. With 8 rows, rank 3 scrolled off the top becomes rank
						// 11 if that exists.
						if (refresh && enableScrolling)
						{
							float offsetMin = entry2.offsetMin.y + rankingRect.offsetMax.y;
							if(offsetMin > (entryHeight * 2))
							{
								if (entry != null)
								{
									rank = entry.LeaderboardIndex + visibleEntries;
								}
								if (rank < leaderboardCount)
								{
									// Move offset from bottom...
									float yPos = -entryHeight * (float)rank;

									if (rank >= promotionRank)
									{
										yPos -= dividerHeight;
									}
						
									entry2.anchoredPosition = new Vector2(0.0f, yPos);
									show = true;
								}
							}
							else
							{
								float offsetMax = offsetMin + entryHeight;

								if (offsetMax < -parentContainer.rect.height - (entryHeight * 2))
								{
									if (entry != null)
									{
										rank = entry.LeaderboardIndex - visibleEntries;
									}
									if (rank >= 0)
									{
										// Move offset from bottom...
										float yPos = -entryHeight * (float)rank;

										if (rank >= promotionRank)
										{
											yPos -= dividerHeight;
										}

										entry2.anchoredPosition = new Vector2(0.0f, yPos);
										show = true;
									}
								}
							}
						}
						else
						{
							// Move offset from bottom...
							float yPos = -(float)rank * entryHeight;

							if (rank >= promotionRank)
							{
								yPos -= dividerHeight;
							}

							entry2.anchoredPosition = new Vector2(0.0f, yPos);
							entry2.localScale = new Vector3(1.0f, 1.0f, 1.0f);
						}

						// Content is rebuilt only for rows laid out fresh or moved by recycling,
						// not for rows left in place.
						if (entry != null && show)
						{
							entry.setup(theEvent, rank);
						}

						leaderboardHeight += entryHeight;

						entry2.gameObject.SetActive(true);
					}
					else if (entryListIndex > 0)
					{
						leaderboardEntries[entryListIndex] = null;
						entry2.gameObject.SetActive(false);
						Destroy(entry2.gameObject);
					}
					else
					{

						leaderboardHeight += entryHeight;
						entry2.gameObject.SetActive (false);
					}
				}

				// Create more entries if we have to ?
				for (int entryListIndex = leaderboardEntries.Count; entryListIndex < visibleEntries; ++entryListIndex)
				{
					// New rows continue the window after the existing ones, shifted by rank0
					// during a refresh.
					int rank = entryListIndex + listStartOffset + rank0;
					float yPos = -entryHeight * (float)rank;

					if (rank >= promotionRank)
					{
						yPos -= dividerHeight;
					}

					if (rank == promotionRank && promotionRank > 0)
					{
						leaderboardHeight += dividerHeight;
					}

					// The clone keeps the template's layout, is parented without keeping world
					// position, and is activated even if the template is inactive.
					GameObject entryPrefabObject = Instantiate(entryPrefab.gameObject) as GameObject;
					RankingEventEntryPicker picker = entryPrefabObject.GetComponent<RankingEventEntryPicker>();
					RectTransform entryRect = entryPrefabObject.transform as RectTransform;
					entryRect.SetParent(rankingRect, false);
					entryRect.anchoredPosition = new Vector2(0.0f, yPos);
					entryRect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					entryPrefabObject.SetActive(true);

					if (picker != null)
					{
						picker.setup(theEvent, rank);
					}

					leaderboardHeight += entryHeight;
				}

				// The container is 128 plus one pitch per entry, plus the divider when the board
				// reaches the promotion rank. For 50 entries at 112 that is 5728, plus 72.
				float leaderboardStartOffset = 128.0f;
				float containerHeight = leaderboardStartOffset + entryHeight * leaderboardCount;

				if (leaderboardCount >= promotionRank)
				{
					containerHeight += dividerHeight;
				}

				rankingRect.sizeDelta = new Vector2 (rankingRect.sizeDelta.x, containerHeight);

				// On first layout the board scrolls so the player is two rows from the top: player
				// 20 at a 112 pitch gives 2016, plus the divider when past promotion. The top
				// three ranks leave it at 0.
				if (refresh == false)
				{
					if (playerIndex > 2)
					{
						float yPos = entryHeight * (playerIndex - 2);

						if (playerIndex >= promotionRank)
						{
							yPos += dividerHeight;
						}

						rankingRect.localPosition = new Vector3(rankingRect.localPosition.x, yPos, rankingRect.localPosition.z);
					}
					else
					{
						rankingRect.localPosition = new Vector3(rankingRect.localPosition.x, 0.0f, rankingRect.localPosition.z);
					}
				}
			}
		}


		/// <summary>
		/// The per-frame recycle pass is sent to the panel for the event's classification. Daily
		/// events have no leaderboard, so nothing happens for them.
		/// </summary>
		void RefreshLeaderboard(SonicDash.Events.Event theEvent)
		{
			if (theEvent.EventClassification == EventDefinition.Classification.Ranking)
			{
				DoRankingEventContainer(m_ranking, theEvent, true);
			}
			else if (theEvent.EventClassification == EventDefinition.Classification.Progress)
			{
				DoRankingEventContainer(m_tabProgressEvent.target.gameObject, theEvent, true);
			}
			else if (theEvent.EventClassification == EventDefinition.Classification.Global)
			{
				DoRankingEventContainer(m_tabGlobalEvent.target.gameObject, theEvent, true);
			}
		}
			


		/// <summary>
		/// Scroll offset of the player's row, counting one award gap per reward bracket from the
		/// player's to the last. With 5 rewards, the player in bracket 2, a 32 gap, index 20 and 80
		/// high rows: 3 * 32 + 1600 = 1696. Returns 0 when the player has no rank.
		/// </summary>
		public static float CalcPlayersRankPosition(SonicDash.Events.Event theEvent,float entryHeight, float award_gap)
		{
			int playerIndex = 0;
			int leaderboardCount = 0;
			theEvent.LocalPlayerRanking (out playerIndex, out leaderboardCount);

			if (playerIndex >= 0)
			{
				int playerReward = theEvent.CalcRewardIndexFromRank (playerIndex);

				int numRewards = theEvent.GetNumRankingRewards();
				int numRewardsTillPlayer = numRewards - playerReward;

				float offset = numRewardsTillPlayer * award_gap;

				offset += playerIndex * entryHeight;

				return offset;
			}

			return 0;
		}

		/// <summary>
		/// Shows the character panel only when the event requires a character. It tints the top
		/// image, formats the top text with the enum name, hides the default portrait and enables
		/// only the portrait that matches.
		/// </summary>
		void DoCharacter(SonicDash.Events.Event theEvent)
		{
			// Only show this if it is required
			if (theEvent.RequiredCharacter != CharacterDefines.Type.None)
			{
				m_character.SetActive(true);
				
				if (m_top != null)
				{
					var image = m_top.GetComponent<Image>();
					if (image != null)
						TeamColouriser.Colourise(image, theEvent.RequiredCharacter);
				}
				if (m_topText != null)
				{
					var localisedString = m_topText.GetComponent<HLLocalisedString>();
					localisedString.FormatString(theEvent.RequiredCharacter.ToString());
				}

				if (m_default != null)
				{
					m_default.SetActive(false);
				}

				if (m_sonic != null)
				{
					m_sonic.SetActive(CharacterDefines.Type.Sonic==theEvent.RequiredCharacter);
				}
				if (m_tails != null)
				{
					m_tails.SetActive(CharacterDefines.Type.Tails==theEvent.RequiredCharacter);
				}
				if (m_knuckles != null)
				{
					m_knuckles.SetActive(CharacterDefines.Type.Knuckles==theEvent.RequiredCharacter);
				}
				if (m_amy != null)
				{
					m_amy.SetActive(CharacterDefines.Type.Amy==theEvent.RequiredCharacter);
				}
				if (m_sticks != null)
				{
					m_sticks.SetActive(CharacterDefines.Type.Sticks==theEvent.RequiredCharacter);
				}
			}
			else
			{
				// Turn it off
				m_character.SetActive(false);
			}
		}

		/// <summary>
		/// Does nothing when the object has no Text component.
		/// </summary>
		public static void SetText(GameObject obj, string theString)
		{	
			Text text = obj.GetComponent<Text>();
			if (text != null) 
			{
				text.text = theString;
			}		
		}

		/// <summary>
		/// Hides the button when there is no event. The checks are not symmetric: a visible button
		/// is hidden only when the event is expired, not started or finished. A hidden one is shown
		/// only when tickets allow and the event is eligible, started and not finished.
		/// </summary>
		void ShowRunButton(SonicDash.Events.Event theEvent)
		{
			if (m_run != null)
			{
				if (theEvent == null)
				{
					m_run.SetActive(false);
				}
				else
				{
					// Don't show if expired/not started/finished
					if (m_run.activeSelf)
					{
                        if (theEvent.HasExpired() || !theEvent.HasStarted() || theEvent.HasFinished())
                        {
                            m_run.SetActive(false);
                        }
					}
					else
					{
						if(TicketManager.Instance.CanRunEvent(theEvent))
						{
							bool show = theEvent.IsEligible() && !theEvent.HasFinished() && theEvent.HasStarted();
							
							if (show)
							{
								m_run.SetActive(true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows tickets on the HUD at most once per Show. If the HUD page or its back button is
		/// missing, the flag stays set and the next Update tries again.
		/// </summary>
		void ShowTickets()
		{
			if (m_showTickets)
			{
				var overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)OverlayPageIdentifier.menu_hud);
				if (overlayPage != null)
				{
					var backButton = overlayPage.GetComponentInChildren<OpenPreviousMenuPage>();
					if (backButton != null)
					{
						var hud = overlayPage.gameObject.GetComponent<MenuHud>();
						if (hud != null)
						{
							hud.ShowTickets();

							// If we can't go back, force it
							if (MenuSystem.Instance.CanMoveBack == false)
							{
								// The back target added here is removed by Hide through
								// m_forcingPreviousMenu.
								hud.PushPreviousMenuPage(MenuPageIdentifier.events);
								m_forcingPreviousMenu = true;
							}
						}

						m_showTickets = false;
					}
				}
			}
		}
	}
}
