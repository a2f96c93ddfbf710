using System;

using Lorsalio.Localisation;

using UnityEngine;
using UnityEngine.UI;

using SonicDash.Constants;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Inventory;

namespace SonicDash.Events {
	public class Event {
		public Event(EventDefinition definition)
		{
			m_definition = definition;

			// Both registrations are removed by ConcludeEvent, which means a finished event stops
			// reacting to runs.
			HLEventDispatch.RegisterInterest("EndRunning", this);
			HLEventDispatch.RegisterInterest("StartRunning", this);
		}

		// HLPropertyList save properties
		private static string SaveProperty_EventProgress = "Event_Progress";
		private static string SaveProperty_EventRankAtStart = "Event_RankAtStart";


		public EventDefinition.Classification EventClassification
		{
			get { return m_definition.EventClassification; }
		}

		public CharacterDefines.Type RequiredCharacter
		{
			get { return m_definition.RequiredCharacter; }
		}

		public string Title
		{
			get { return m_definition.Title; }
		}

		public string Info
		{
			get
			{
				if (HLLanguage.Strings != null)
				{
					string text = null;

					if (string.IsNullOrEmpty(m_definition.Info) == true)
					{
						if (m_definition.Criteria != null)
						{
							text = HLLanguage.Strings.GetString(m_definition.Criteria.InfoStringId);
						}
					}
					else
					{
						try
						{
							// Info may name a language string identifier. If it does not parse as
							// one, the text itself is used.
							LanguageStringIdentifier identifier = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_definition.Info);
							text = HLLanguage.Strings.GetString(identifier);
						}
						catch
						{
							text = m_definition.Info;
						}
					}

					if (text != null)
					{
						// The target is passed in as format argument {0}.
						return string.Format(text, m_definition.Target);
					}
				}

				return m_definition.Info;
			}
		}

		public Sprite Image
		{
			get
			{
				if (m_bannerImage != null) {
					return m_bannerImage;
				}

				if (m_definition.Criteria != null)
				{
					return m_definition.Criteria.Image;
				}

				return null;
			}
		}

		public Sprite RankIcon {
			get { return m_rankImage; }
		}

		public long Target
		{
			get { return m_definition.Target; }
		}

		public int Cost
		{
			get { return m_definition.Cost; }
		}

		public int EventId
		{
			get { return m_definition.EventId; }
		}
		
		public int RankAtStart
		{
			get { return m_rankAtStart; }
		}

		public string BannerImageName
		{
			get { return m_definition.BannerImage; }
		}

		public string LatestReward {
			get { return m_latestReward; }
		}

		public bool PromotionConfirmed {
			get { return m_promotionConfirmed; }
		}

		public TimeSpan Duration
		{
			get { return m_definition.Duration; }
		}

		public bool Enrolled
		{
			get { return m_enrolled; }
			private set { m_enrolled = value; }
		}

		public bool IsOpen
		{
			get { return m_definition.IsOpen; }
		}


		public void Update()
		{
			if (!HasFinished())
			{
				// Increase global progress
				if (m_definition.EventClassification == EventDefinition.Classification.Global)
				{
					// m_globalVelocity is progress per hour, so dividing by 3600 turns it into a
					// per-second rate scaled by the frame time. For example, 7200 per hour over a
					// 0.5 second frame adds 1.
					m_globalProgress += m_globalVelocity / 3600.0f * Time.deltaTime;
				}
			
				// Check whether a new reward has been awarded, so we can display something
				if (m_enrolled == true)
				{
					int rewardProgress = 0;
					int numProgressRewards = GetNumProgressRewards();
					for (int i = 0; i < numProgressRewards; i++)
					{
						if (IsProgressRewardAwarded(i) == true)
						{
							rewardProgress++;
						}
					}

					// This only reacts when more rewards are reached than before, so the message
					// appears once per new threshold. Event_StartRunning resyncs the count at the
					// start of each run.
					if (rewardProgress > m_rewardProgress)
					{
						m_rewardProgress = rewardProgress;

						string infoMessage = string.Empty;
						bool noMessage = false;
						switch (m_definition.EventClassification)
						{
							case EventDefinition.Classification.Daily:
								// The argument is the number of goals still to go, plus one. For
								// example, with 3 rewards and 1 reached it shows 3.
								infoMessage = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.EVENT_DAILY_GOAL_COMPELTE), numProgressRewards + 1 - m_rewardProgress);
								break;
							case EventDefinition.Classification.Progress:
								infoMessage = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.EVENT_GOAL_COMPLETE), numProgressRewards + 1 - m_rewardProgress);
								break;
							case EventDefinition.Classification.Global:
								infoMessage = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.EVENT_GLOBAL_GOAL_COMPLETE));
								break;
							default:
								noMessage = true;
								break;
						}

						if (noMessage == false)
						{
							HLEventDispatch.GenerateEvent("ShowEventCompleted", infoMessage);
						}
					}
				}

				// Check if the event has expired
				if (HasExpired() == true)
				{
					ConcludeEvent(true /*expired*/);
				}
				else
				{
					// Check for "hurry up" pop-up
					if (SonicDash.UI.MenuSystem.Instance.CurrentPage != null && SonicDash.UI.MenuSystem.Instance.CurrentPage.Identifier.Equals(MenuPageIdentifier.events.ToString()) == true && DialogSystem.Instance.Empty == true)
					{
						TimeSpan timeRemaining = TimeRemaining;
						// Because the window is a quarter of a second wide, the pop-up fires only
						// during the few frames when the countdown crosses the warning time, not
						// on every frame afterwards.
						if (timeRemaining.TotalSeconds < MonoSingleton<EventsController>.Instance.EventHurryUpWarningTime && timeRemaining.TotalSeconds > (MonoSingleton<EventsController>.Instance.EventHurryUpWarningTime - 0.25f))
						{
							EventPopUp.ShowNext(EventPopUp.PopUpType.HurryUp);
							OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.event_pop_up);
						}
					}
				}
			}
		}

		public void Enrol()
		{
			m_enrolled = true;

			// Reset score
			if (m_definition.EventClassification == EventDefinition.Classification.Ranking)
			{
				m_progress = 0;
			}

			// Calc leaderboard ranking
			StoreLeaderboardPosition();

			// Get rank
			if (m_rankAtStart == -1) {
				m_rankAtStart = ServerDispatchEvents.Instance.PlayerRank;
			}

			m_currentCharacterType = Team.Instance.CurrentCharacterType;
			if (RequiredCharacter != CharacterDefines.Type.None)
			{
				// A swap handler is only needed when a character is required, because it drives
				// the stored-score bookkeeping.
				HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);
			}

			if (m_definition.Criteria != null)
			{
				m_storedProgress = m_definition.Criteria.GetStartingProgress();
			}

			m_storedScore = 0;
		}

		public bool IsEligible()
		{
			if (RequiredCharacter != CharacterDefines.Type.None)
			{
				// Slot 1 is what is checked for the required character. The XP requirement applies
				// only when a character is required.
				if (PlayerState.Instance.CharacterSlots[1] != (int)m_definition.RequiredCharacter)
				{
					return false;
				}

				if (PlayerState.Instance.XPLevel < m_definition.RequiredXP)
				{
					return false;
				}
			}

			return true;
		}

		public bool IsMiniProgress()
		{
			if (m_definition.EventClassification == EventDefinition.Classification.Progress && Duration.TotalHours < MonoSingleton<EventsController>.Instance.MiniProgressEventThresholdTimeInHours)
			{
				return true;
			}

			return false;
		}

		private void ConcludeEvent(bool expired)
		{
			// The event cannot conclude mid-run. While a run is in progress this returns without
			// setting m_finished, and Update calls it again on a later frame.
			if (m_finished == false && TracksManager.Instance.IsRunning == false)
			{
				m_finished = true;
				HLEventDispatch.UnregisterInterest("EndRunning", this);
				HLEventDispatch.UnregisterInterest("StartRunning", this);

				// Check for "time's up" pop up (second check for safety)
				if (expired == true && DialogSystem.Instance.Empty == true && SonicDash.UI.MenuSystem.Instance.CurrentPage != null && SonicDash.UI.MenuSystem.Instance.CurrentPage.Identifier.Equals(MenuPageIdentifier.Events_Info.ToString()) == true && EventInfo.Instance.Event == this)
				{
					EventPopUp.ShowNext(EventPopUp.PopUpType.TimesUp);
					OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.event_pop_up);
				}

				// Refresh event data
				float delay = 256.0f + UnityEngine.Random.Range(0.0f, 64.0f);
				MonoSingleton<EventsController>.Instance.DelayedRefreshEventData(EventId, delay, true);
			}
		}

		public void StoreLeaderboardPosition()
		{
			if (m_leaderboard != null)
			{
				m_currentLeaderboardPosition = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
			}
		}

		#region HL Event Methods

		void Event_StartRunning()
		{
			if (m_enrolled == true)
			{
				MonoSingleton<EventsController>.Instance.LastActiveEvent = this;
				m_running = true;

				// Reconcile reward progress
				m_rewardProgress = 0;
				int numProgressRewards = GetNumProgressRewards();
				for (int i = 0; i < numProgressRewards; i++)
				{
					if (IsProgressRewardAwarded(i) == true)
					{
						m_rewardProgress++;
					}
				}
			}
		}

		void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			if (m_enrolled == true)
			{
				m_running = false;

				// Increase game stat
				switch (m_definition.EventClassification)
				{
					case EventDefinition.Classification.Daily:
						MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.DailyEventPlayed, 1);
						break;
					case EventDefinition.Classification.Progress:
						MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.ProgressEventPlayed, 1);
						break;
					case EventDefinition.Classification.Global:
						MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.GlobalEventPlayed, 1);
						break;
					case EventDefinition.Classification.Ranking:
						MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.RankingEventPlayed, 1);
						break;
				}

				// Calc score
				long score = 0;
				if (m_definition.Criteria != null)
				{
					// The run's score is the criteria progress gained since enrolment (or since
					// the required character was last selected) plus anything banked by earlier
					// character swaps. For example, stored progress 40, current 100 and banked 15
					// gives a score of 75.
					score = RunScore;
				}

				// Attach event data
				CTNetTypes.EventScoreReport scoreData = new CTNetTypes.EventScoreReport();
				scoreData.EventId = EventId;
				scoreData.Score = score;
				writer.AttachEventScoreData(scoreData);
				
				// Add to entered events list
				writer.PlayerState.AddEnteredEvent(EventId);

				// Setup notifications for this event
				SetupNotifications();

				// Update progress
				this.m_progress += score;
				if (m_definition.EventClassification == EventDefinition.Classification.Global)
				{
					m_globalProgress += score;
				}

				bool refresh = true;
                
				MonoSingleton<EventsController>.Instance.EventRunEnded = this;
                
				// Local leaderboard if needed
				if (m_leaderboard == null)
				{
					// Ranking and Progress events get a local leaderboard, so the player's score
					// can be shown before the server responds.
					if (EventClassification == EventDefinition.Classification.Ranking || EventClassification == EventDefinition.Classification.Progress)
					{
						m_leaderboard = new EventLeaderboard();
					}
				}

				// Local leaderboard
				if (m_leaderboard != null)
				{
					m_leaderboard.UpdateScore(ServerDispatch.SafeLocalPlayerID, m_progress, "-");
				}
				else
				{
					// Handle progress rewards without leaderboard
					if (EventClassification != EventDefinition.Classification.Global && EventClassification != EventDefinition.Classification.Ranking && m_progress >= m_definition.Target)
					{
						ConcludeEvent(false);
						refresh = false;
					}
				}

				// Refresh event data
				if (refresh == true)
				{
					// The short random delay of 4 to 8 seconds gives the server time to take in
					// the score attached to this run before the data is fetched again.
					float delay = 4.0f + UnityEngine.Random.Range(0.0f, 4.0f);
					MonoSingleton<EventsController>.Instance.DelayedRefreshEventData(EventId, delay, false);
				}

				HLEventDispatch.GenerateEvent("OnEventCompleted");

				// Enrolment lasts for a single run, so the player must enrol again before the next
				// run counts.
				m_enrolled = false;
			}
		}
		#endregion	//HL Event Methods


		public void CloseEvent()
		{
			m_definition.CloseEvent();
			ConcludeEvent(true /*expired*/);
		}

		public bool HasExpired()
		{
			if (m_definition.IsClosed == true)
			{
				return true;
			}

			// The event counts as expired strictly after the expiry time, or as soon as the
			// definition is closed.
			return HLTime.GetCurrentTime().CurrentTime.CompareTo(m_definition.Expiry) > 0;
		}

		public bool HasFinished()
		{
			return m_finished || m_definition.IsClosed;
		}

		public bool HasStarted() {
			return m_definition.IsClosed == false && m_definition.TimeUntilStart.TotalMilliseconds <= 0;
		}

		public TimeSpan TimeRemaining
		{
			get { return m_definition.Expiry - HLTime.GetCurrentTime().CurrentTime; }
		}

		public TimeSpan TimeUntilStart
		{
			get { return m_definition.TimeUntilStart; }
		}

		public string TimeLeft()
		{
			if (m_definition.IsClosed == true)
			{
				return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_TIME_EXPIRED);
			}

			// Check if event is yet to start
			TimeSpan timeToStart = m_definition.TimeUntilStart;
			if (timeToStart.TotalMilliseconds > 0)
			{
				// Days above one use a format with days in it. Exactly one day has a separate
				// singular format, which takes only hours, minutes and seconds.
				if (timeToStart.Days > 1)
				{
					string dhms = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAYS_START);
					string time = String.Format(dhms, timeToStart.Days, timeToStart.Hours, timeToStart.Minutes, timeToStart.Seconds);
					return time;
				}
				else if (timeToStart.Days == 1)
				{
					string dhms = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_1DAY_START);
					string time = String.Format(dhms, timeToStart.Hours, timeToStart.Minutes, timeToStart.Seconds);
					return time;
				}
				else
				{
					string hms = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_TIME_START);
					string time = String.Format(hms, timeToStart.Hours, timeToStart.Minutes, timeToStart.Seconds);
					return time;
				}
			}


			// Check if event is underway
			TimeSpan timeRemaining = TimeRemaining;
			if (timeRemaining.Days > 1)
			{
				string dhms = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAYS_LEFT);
				string time = String.Format(dhms, timeRemaining.Days, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
				return time;
			}
			else if (timeRemaining.Days == 1)
			{
				string dhms = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_1DAY_LEFT);
				string time = String.Format(dhms, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
				return time;
			}
			else if (timeRemaining.TotalSeconds > 0)
			{
				string hms = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_TIME_LEFT);
				string time = String.Format(hms, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
				return time;
			}
			// Event has expired but is still known.  
			else
			{
				string message = String.Empty;
				// A non-daily event the player has entered is still waiting for its final results,
				// so it shows a waiting label rather than expired.
				if (EventClassification != EventDefinition.Classification.Daily && PlayerState.Instance.EnteredEvents.Contains(EventId))
				{
					message = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_TIME_WAITING);
				}
				else
				{
					message = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_TIME_EXPIRED);
				}
				
				return message;
			}
		}

		public int Progress
		{
			get { return (int)ProgressEstimate; }
		}

		public float PercentageComplete()
		{
			// Progress is capped at 100 percent. A Target of 0 would divide by zero in floating
			// point.
			return Math.Min(100.0f, ((float)ProgressEstimate / (float)m_definition.Target) * 100.0f);
		}

		/// <summary>
		/// The criteria progress gained this run with the required character (if any) plus what
		/// earlier swaps banked; while another character runs, only the banked part counts.
		/// </summary>
		private long RunScore
		{
			get { return (RequiredCharacter != CharacterDefines.Type.None && m_currentCharacterType != RequiredCharacter) ? m_storedScore : m_definition.Criteria.GetProgress() - m_storedProgress + m_storedScore; }
		}

		private long ProgressEstimate
		{
			get
			{
				// Get the progress the player has made but not submitted
				long unsubmittedProgress = 0;
				if (m_definition.Criteria != null && m_running == true)
				{
					// This uses the same formula as the score sent at the end of a run, so the
					// estimate shown mid-run matches what will be submitted. It only applies while
					// a run is in progress.
					unsubmittedProgress = RunScore;
				}

				// Add unsubmitted progress to the official input from server
				if (m_definition.EventClassification == EventDefinition.Classification.Global)
				{
					// Global events start from the server total, which Update advances between
					// updates, and add this player's unsubmitted progress.
					return (long)m_globalProgress + unsubmittedProgress;
				}
				else
				{
					return m_progress + unsubmittedProgress;
				}
			}
		}

		// Leaderboard API
		public int GetLocalPlayerScore() {
			if (m_leaderboard != null) {
				int playerIndex = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
				// GetRanking returns a 1-based position where 0 means absent, while GetUserScore
				// takes a 0-based index.
				if (playerIndex > 0 && playerIndex <= m_leaderboard.GetNumEntries()) {
					return (int)m_leaderboard.GetUserScore(playerIndex - 1);
				}
			}

			return 0;
		}

		public void LocalPlayerRanking(out int position, out int total) {
			// Since 1.9 we can support multiple entries per client. 
			// As a result, we get the actual number of rankings returned by the event.
			position = 0;
			total = 0;

			// Global event handling
			if (EventClassification == EventDefinition.Classification.Global) {
				if (m_segments != null) {
					total = m_segments.GetNumEntries();
					// CalcSegment is 0-based, so 1 is added to give the position shown.
					position = 1 + m_segments.CalcSegment(ProgressEstimate);
				}
			}
			// Non-global
			else if (m_leaderboard != null) {
				total = m_leaderboard.GetNumEntries();
				position = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
			}
		}

		public int RankingChange()
		{
			if (m_leaderboard != null)
			{
				int currentPosition = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);

				// Handle new entry to leaderboard (due to client side limit)
				if (m_currentLeaderboardPosition == 0 && currentPosition > 0)
				{
					return 1;
				}
				else
				{
					// Lower numbers are better ranks, so a positive result means the player moved
					// up. For example, going from 10th to 7th gives 3.
					int change = m_currentLeaderboardPosition - currentPosition;
					return change;
				}
			}

			return 0;
		}

		public int GetPromotionRank() 
		{
			if (m_leaderboard != null) {
				return m_leaderboard.GetPromotionRank();
			}

			return 0;
		}

		public string GetUserName(int leaderboardIndex)
		{
			if (m_leaderboard != null) {
				return m_leaderboard.GetUserName(leaderboardIndex);
			}

			return null;
		}

		public Texture2D GetUserImage(int leaderboardIndex)
		{
			if (m_leaderboard != null) {
				return m_leaderboard.GetUserImage(leaderboardIndex);
			}

			return null;
		}

		public long GetUserScore(int leaderboardIndex)
		{
			if (m_leaderboard != null) {
				return m_leaderboard.GetUserScore(leaderboardIndex);
			}

			return -1;
		}

		public int EstimateRank(long score)
		{
			if (m_leaderboard != null) {
				int entryIndex = 0;
				// The rank is one more than the number of entries scoring strictly above the
				// score. Ties therefore share the better rank. For example, scores 90, 80, 80 and
				// a score of 80 give rank 2.
				for (; entryIndex < m_leaderboard.GetNumEntries() && m_leaderboard.GetUserScore(entryIndex) > score; entryIndex++)
				{ }

				return entryIndex + 1;
			}

			return 1;
		}

		public bool IsPlayerSegment(int segmentIndex) {
			if (m_segments != null) {
				int playerSegmentIndex = m_segments.CalcSegment(ProgressEstimate);
				return playerSegmentIndex == segmentIndex;
			}

			return false;
		}

		public float GetSegmentPercentage(int segmentIndex) {
			if (m_segments != null) {
				return m_segments.GetPercentage(segmentIndex);
			}

			return 0.0f;
		}

		/// <returns>The player's global percentage.</returns>
		public float CalcPlayerGlobalPercentage() {
			// Using the segment data and the players event progress,
			// estimate the player's global percentage by looking at their 
			// score relative to the segments they are between.
			if (m_segments != null) {
				float segmentLower = 0.0f;
				float segmentUpper = 0.0f;

				float percentageLower = 0.0f;
				float percentageUpper = 0.0f;

				int playerSegmentIndex = m_segments.CalcSegment(ProgressEstimate);
				// Segment 0 has no segment above it to interpolate from. The line through segments
				// 1 and 0 is continued to invent a lower score bound at 1 percent.
				if (playerSegmentIndex == 0) {
					// Special case for the top segment.
					float segment1Lower = m_segments.GetMinScore(1);
					float segment1Upper = m_segments.GetPercentage(1);

					segmentUpper = m_segments.GetMinScore(playerSegmentIndex);
					percentageUpper = m_segments.GetPercentage(playerSegmentIndex);

					// Calc the players segment lower bounds by calculating the new gradient i.e. the position they would be at if they were an extra one segment.
					float newGradient = (segmentUpper - segment1Lower) / (segment1Upper - percentageUpper);
					segmentLower = segmentUpper + newGradient * percentageUpper;
					percentageLower = 1.0f;
				} else if (playerSegmentIndex == m_segments.GetNumEntries()) {
					// Special case for the bottom segment.
					segmentLower = m_segments.GetMinScore(playerSegmentIndex - 1);
					segmentUpper = 0.0f;

					percentageLower = m_segments.GetPercentage(playerSegmentIndex - 1);
					percentageUpper = 100.0f;
				} else {
					// The segments represent what segment a player needs at least to get a specific percentage.
					// However, we want to know what percentage a player's score is, so retrieve the segment above this.
					segmentLower = m_segments.GetMinScore(playerSegmentIndex - 1);
					segmentUpper = m_segments.GetMinScore(playerSegmentIndex);

					percentageLower = m_segments.GetPercentage(playerSegmentIndex - 1);
					percentageUpper = m_segments.GetPercentage(playerSegmentIndex);
				}
				
				// Equal bounds would make the division below zero, so the upper percentage is
				// returned instead.
				if (segmentLower != segmentUpper) {
					// What we'll now do is translate the points onto the x axis by subtracting [segmentLower, percentageUpper], this ensures
					// that segmentUpper is at (0,0). Then we can use similar trangles to estimate the gradient. By scaling the x axis
					// by (currentScore - segmentLower), we can then translate it back by subtracting segmentUpper, then
					// scale the y axis by subtracting percentageUpper and multiplying by the gradient.
					float gradient = (float)(ProgressEstimate - segmentUpper) / (segmentLower - segmentUpper);
					float percentage = gradient * (percentageLower - percentageUpper) + percentageUpper;
					// The result is clamped so it never reports better than 1 percent.
					return Math.Max(1.0f, percentage);
				}

				return percentageUpper;
			}

			return 100.0f;
		}

		public long GetPlayerId(int leaderboardIndex)
		{
			if (m_leaderboard != null) {
				return m_leaderboard.GetPlayerId(leaderboardIndex);
			}

			return -1;
		}

		public bool IsUserVip(int leaderboardIndex)
		{
			return false;
		}


		// Awards
		public int CalcRewardIndexFromRank(int rank)
		{
			// Usually the threshold is just the rank we need to have. However in the case
			// of the global event, the threshold is the percentage, from 99-1, 1 being highest.
			// As such, we need to go through the thresholds until we find the difference in ranks.
			if (m_definition.RankingRewards != null)
			{
				int rewardIndex = 0;
				// This counts the thresholds that the rank is past, so a rank equal to a threshold
				// earns that threshold's reward. Thresholds are expected in ascending order. For
				// example, thresholds 1, 10, 50 and rank 12 give index 2, and rank 10 gives index 1.
				for (; rewardIndex < m_definition.RankingRewards.Length && rank > m_definition.RankingRewards[rewardIndex].Threshold; rewardIndex++);
				return rewardIndex;
			}

			return -1;
		}

		public int CalcNumRanksForRewardIndex(int rewardIndex)
		{
			// Global thresholds are percentages, so each reward covers a single rank step.
			if (m_definition.EventClassification == EventDefinition.Classification.Global)
			{
				return 1;
			}

			// Usually the threshold is just the number of entries, e.g. 30th position. However in the case
			// of percentages this represents the number of entries we need for this percentage. For example,
			// if it were the top 50% you'd need 5 entries for a reward with threshold of 50. Requiring 4 for
			// another reward of threshold 80 means you'd need 1 entry less for this one. So we need to work out
			// the previous threshold and find the difference in order to get the target entries.
			if (m_definition.RankingRewards != null && rewardIndex >= 0 && rewardIndex < m_definition.RankingRewards.Length)
			{
				EventReward reward = m_definition.RankingRewards[rewardIndex];
				if (rewardIndex == 0)
				{
					return reward.Threshold;
				}
				else
				{
					EventReward lowerReward = m_definition.RankingRewards[rewardIndex - 1];
					// This is the number of ranks between this threshold and the previous one. For
					// example, thresholds 10 and 30 give 20 ranks for index 1.
					return reward.Threshold - lowerReward.Threshold;
				}
			}

			return 0;
		}


		// Rewards
		public int GetNumProgressRewards()
		{
			if (m_definition.ProgressRewards != null)
			{
				return m_definition.ProgressRewards.Length;
			}

			return 0;
		}

		public int GetNumRankingRewards()
		{
			if (m_definition.RankingRewards != null)
			{
				return m_definition.RankingRewards.Length;
			}

			return 0;
		}

		public void TopPrize(out string theType, out int quantity)
		{
			theType = "GoldRing";
			quantity = 0;

			EventReward reward = null;
			if (m_definition.ProgressRewards != null)
			{
				// For progress events the last reward is the top one. For ranking events it is
				// index 0, the best rank.
				int index = m_definition.ProgressRewards.Length - 1;
				reward = GetProgressReward(index);
			}
			else if (m_definition.RankingRewards != null)
			{
				reward = GetRankingReward(0);
			}

			if (reward != null)
			{
				reward.GetTopPrize(out theType, out quantity);
			}
		}

		public bool TopPrizeAwarded(out PrizeManager.Type theType, out int quantity)
		{
			theType = PrizeManager.Type.Ring;
			quantity = 0;
			return false;
		}

		public EventReward GetProgressReward(int index)
		{
			if (m_definition.ProgressRewards != null && index >= 0 && index < m_definition.ProgressRewards.Length)
			{
				return m_definition.ProgressRewards[index];
			}

			return null;
		}

		public EventReward GetRankingReward(int index)
		{
			if (m_definition.RankingRewards != null && index >= 0 && index < m_definition.RankingRewards.Length)
			{
				return m_definition.RankingRewards[index];
			}

			return null;
		}

		public bool IsProgressRewardAwarded(int index)
		{
			if (m_definition.ProgressRewards != null && index >= 0 && index < m_definition.ProgressRewards.Length)
			{
				return ProgressEstimate >= m_definition.ProgressRewards[index].Threshold;
			}

			return false;
		}

		public bool IsRankingRewardAwarded(int index)
		{
			if (m_definition.RankingRewards != null && index >= 0 && index < m_definition.RankingRewards.Length)
			{
				return ProgressEstimate >= m_definition.RankingRewards[index].Threshold;
			}

			return false;
		}

		public void SetProgress(int newProgress)
		{
			m_progress = newProgress;
		}

		public void SetGlobalProgress(long newProgress, long globalVelocity)
		{
			m_globalProgress = newProgress;
			m_globalVelocity = globalVelocity;
		}

		public void SetSegments(CTNetTypes.EventSegmentEntry[] segments)
		{
			// Empty or missing server data clears the segments, which disables every segment-based
			// query.
			if (segments != null && segments.Length > 0) {
				m_segments = new EventSegments();
				m_segments.CreateFromServerData(segments);
			} else {
				m_segments = null;
			}
		}

		public void SetBannerImage(Sprite newSprite)
		{
			this.m_bannerImage = newSprite;
		}

		public void SetRankImage(Sprite newSprite)
		{
			this.m_rankImage = newSprite;
		}

		public void SetLatestReward(string productId) {
			m_latestReward = productId;
		}

		public void SetPromotionConfirmed() {
			m_promotionConfirmed = true;
		}

		public void UpdateDefinition(EventDefinition eventDef)
		{
			m_definition = eventDef;
		}

		public void SetLeaderboard(CTNetTypes.EventLeaderboardEntry[] entries, int rankUpThreshold, bool eventClosed)
		{
			// Store local user first in case we need to inject it back in
			long localScore = -1;
			// The local score is kept before the leaderboard is replaced, so a score newer than
			// the server's data is not lost. A value of -1 means there is no local score.
			if (m_leaderboard != null && eventClosed == false) {
				int localRanking = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
				if (localRanking > 0) {
					localScore = m_leaderboard.GetUserScore(localRanking - 1);
				}
			}

			// Create leaderboard data
			int numEntries = entries != null ? entries.Length : 0;
			if (numEntries > 0) {
				m_leaderboard = new EventLeaderboard();
				m_leaderboard.CreateFromServerData(entries, rankUpThreshold);

				if (eventClosed == false) {
					// Update with local user score if greater (in the rare case that an event concludes / between updates)
					int localRanking = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
					if (localRanking > 0) {
						long leaderboardScore = m_leaderboard.GetUserScore(localRanking - 1);
						// The local score is only put back when it is higher than the server's
						// value for this player.
						if (localScore > leaderboardScore) {
							m_leaderboard.UpdateScore(ServerDispatch.SafeLocalPlayerID, localScore, null);
						}
					} else if (localScore >= 0) {
						m_leaderboard.UpdateScore(ServerDispatch.SafeLocalPlayerID, localScore, null);
					}
				}
			} else {
				m_leaderboard = null;
			}
		}

		public void SetupNotifications()
		{
			if (PlayerState.Instance != null)
			{
				bool justEntered = PlayerState.Instance.EnteredEvents.Contains(EventId);
				m_definition.SetupNotifications(HasStarted(), justEntered);
			}
		}


		// Persistence
		public void OnPropertyStoreSave(HLPropertyList propertyList, string eventName)
		{
			m_definition.OnPropertyStoreSave(propertyList, eventName);
			propertyList.AddProperty<long>(eventName + SaveProperty_EventProgress, m_progress);
			propertyList.AddProperty<int>(eventName + SaveProperty_EventRankAtStart, m_rankAtStart);
			EventLeaderboard.OnPropertyStoreSave(m_leaderboard, propertyList, eventName);
			EventSegments.OnPropertyStoreSave(m_segments, propertyList, eventName);
		}

		public static Event OnPropertyStoreLoad(HLPropertyList propertyList, string eventName)
		{
			EventDefinition definition = new EventDefinition();
			definition.OnPropertyStoreLoad(propertyList, eventName);

			Event loadedEvent = new Event(definition);
			if (propertyList.PropertyValid(eventName + SaveProperty_EventProgress))
			{
				// The progress is read back as an int although it is stored as a long.
				loadedEvent.m_progress = propertyList.AsInt(eventName + SaveProperty_EventProgress);
			}

			if (propertyList.PropertyValid(eventName + SaveProperty_EventRankAtStart))
			{
				loadedEvent.m_rankAtStart = propertyList.AsInt(eventName + SaveProperty_EventRankAtStart);
			}

			loadedEvent.m_leaderboard = EventLeaderboard.OnPropertyStoreLoad(propertyList, eventName);
			loadedEvent.m_segments = EventSegments.OnPropertyStoreLoad(propertyList, eventName);
			return loadedEvent;
		}


		void Event_TeamSwapCharacterSelected()
		{
			if (RequiredCharacter != CharacterDefines.Type.None)
			{
				// Handle change of character
				if (m_currentCharacterType == RequiredCharacter && m_definition.Criteria != null)
				{
					// The required character is being swapped out, so the progress it earned is
					// banked into m_storedScore. Progress made with other characters then does not
					// count.
					m_storedScore += m_definition.Criteria.GetProgress() - m_storedProgress;
				}
				
				m_currentCharacterType = Team.Instance.CurrentCharacterType;

				// Handle selection of character
				if (m_currentCharacterType == RequiredCharacter && m_definition.Criteria != null)
				{
					// The required character has just been selected again, so progress is measured
					// from the current value. Gains made meanwhile by other characters are
					// excluded.
					m_storedProgress = m_definition.Criteria.GetProgress();
				}
			}
		}

		
		// Event definition
		EventDefinition m_definition;


		// Progress
		long m_progress;
		long m_storedProgress;
		long m_storedScore;
		int m_rewardProgress;


		// Global progress
		float m_globalProgress;
		float m_globalVelocity;


		// Status
		bool m_finished;
		bool m_enrolled;
		bool m_running;
		bool m_promotionConfirmed;
		int m_rankAtStart = -1;
		string m_latestReward;

		
		// Leaderboard
		EventLeaderboard m_leaderboard;
		int m_currentLeaderboardPosition;


		// Global segment ranking
		EventSegments m_segments;


		// Stored character type for participation event
		CharacterDefines.Type m_currentCharacterType;


		// Images
		Sprite m_bannerImage;	// Downloaded image
		Sprite m_rankImage;	// Downloaded rank image
	}	//class Event

}	//namespace SonicDash.Events
