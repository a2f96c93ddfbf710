/*
 * Keeps the player's event tickets topped up over time and limits ticket adverts. Each frame
 * outside a run, Update credits one ticket per elapsed refresh interval up to the cap, writes the
 * new count and refresh time, and reschedules the tickets-refilled notification. It also resets
 * the advert count once the time limit has passed since the last advert. The cap is the inspector
 * maximum plus any VIP increase, and the refill helpers price missing tickets from the Vendor's
 * Ticket product.
 */
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Vip;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash
{
	public class TicketManager : MonoSingleton<TicketManager>
	{
		[SerializeField]
		private int m_startingTickets = 1;

		[SerializeField]
		private int m_maxPlayerTickets = 8;

		/// <summary>
		/// Seconds needed to regenerate one ticket.
		/// </summary>
		[SerializeField]
		private float m_ticketRefreshTime = 420f;

		[SerializeField]
		private int m_maxNumAdvertsWithinTimeLimit = 1;

		[SerializeField]
		private float m_advertTimeLimitInHours = 24f;

		[SerializeField]
		private int m_advertTicketReward = 1;

		public int StartingTickets
		{
			get
			{
				return m_startingTickets;
			}
		}

		public int BuyTicketCost
		{
			get
			{
				VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct("Ticket");
				// Only the base cost output is used.
				product.CalculateCost(0, out int baseCost, out VendorProduct.ProductCost.Type costType);
				return baseCost;
			}
		}

		public int MaxPlayerTickets
		{
			get
			{
				if (MonoSingleton<VipManager>.Instance != null)
				{
					// Example: a cap of 8 with a VIP increase of 2 gives 10.
					return m_maxPlayerTickets + MonoSingleton<VipManager>.Instance.CurrentVipTicketCapIncrease;
				}
				return m_maxPlayerTickets;
			}
		}

		public int AdvertTicketReward
		{
			get
			{
				return m_advertTicketReward;
			}
		}

		public bool CanRunEvent(SonicDash.Events.Event theEvent)
		{
			return PlayerState.Instance.Tickets >= theEvent.Cost;
		}

		public bool CanBuyTickets()
		{
			return PlayerState.Instance.Tickets < MaxPlayerTickets;
		}

		public TimeSpan GetTimeUntilNextTicket()
		{
			// Zero when no refresh time was ever stored. The result goes negative once the
			// interval is overdue and Update has not yet credited it.
			TimeSpan result = new TimeSpan(0L);
			DateTime lastTicketRefresh = PlayerState.Instance.LastTicketRefresh;
			if (lastTicketRefresh.CompareTo(DateTime.MinValue) != 0)
			{
				result = lastTicketRefresh.AddSeconds(m_ticketRefreshTime).Subtract(DateTime.Now);
			}
			return result;
		}

		public int CalcRefillCost()
		{
			int tickets = PlayerState.Instance.Tickets;
			if (tickets < MaxPlayerTickets)
			{
				// Example: 5 of 8 tickets at a cost of 10 each gives 30.
				return BuyTicketCost * (MaxPlayerTickets - tickets);
			}
			return 0;
		}

		public int CalcRefillTicketsNumber()
		{
			int tickets = PlayerState.Instance.Tickets;
			if (tickets < MaxPlayerTickets)
			{
				return MaxPlayerTickets - tickets;
			}
			return 0;
		}

		public void RefreshNotification()
		{
			// Replaces any pending refill notification before a new one is scheduled.
			MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.TicketsRefilled);
			if (PlayerState.Instance.Tickets < MaxPlayerTickets && PlayerState.Instance.TicketNotificationEnabled)
			{
				TimeSpan timeSpan = GetTimeUntilNextTicket();
				// Example: with a cap of 8, 5 tickets, 100 s to the next ticket and 420 s per
				// ticket, the tickets are full in 100 + 2 × 420 = 940 s.
				int furtherMissingTickets = Math.Max(MaxPlayerTickets - PlayerState.Instance.Tickets - 1, 0);
				timeSpan += TimeSpan.FromSeconds(furtherMissingTickets * m_ticketRefreshTime);
				DateTime fireDate = DateTime.Now.Add(timeSpan);
				Dictionary<string, string> actionAndParams = new Dictionary<string, string>();
				actionAndParams.Add("action", "GoToPage");
				actionAndParams.Add("pageName", "events");
				MonoSingleton<NotificationManager>.Instance.ScheduleNotification(HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_TICKETS_REFILLED), fireDate, NotificationManager.NotificationType.TicketsRefilled, string.Empty, actionAndParams);
			}
		}

		private void Start()
		{
			HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
		}

		protected void Update()
		{
			if (PlayerState.Instance == null)
			{
				return;
			}
			// No regeneration while a run is in progress.
			if (MonoSingleton<GameFlow>.Instance != null && MonoSingleton<GameFlow>.Instance.RunInProgress)
			{
				return;
			}
			DateTime lastTicketRefresh = PlayerState.Instance.LastTicketRefresh;
			if (lastTicketRefresh.CompareTo(DateTime.MinValue) != 0)
			{
				TimeSpan timeSpan = DateTime.Now.Subtract(lastTicketRefresh);
				float secondsSinceRefresh = (float)timeSpan.TotalSeconds;
				if (secondsSinceRefresh > m_ticketRefreshTime)
				{
					// Only whole intervals are credited, and the stored time advances by exactly
					// those, so leftover time carries over. For example, 1000 s at 420 s per
					// ticket adds 2 tickets and moves the time on 840 s, leaving 160 s toward the
					// next ticket.
					int refreshesDue = (int)(secondsSinceRefresh / m_ticketRefreshTime);
					float secondsCredited = refreshesDue * m_ticketRefreshTime;
					lastTicketRefresh = lastTicketRefresh.AddSeconds(secondsCredited);
					AddRefreshedTickets(lastTicketRefresh, refreshesDue);
				}
			}
			else
			{
				// No refresh time is stored yet, so the clock starts now without adding tickets.
				AddRefreshedTickets(DateTime.Now, 0);
			}
			if (PlayerState.Instance.NumTicketAdsUsed > 0)
			{
				DateTime lastWatchedTicketAd = PlayerState.Instance.LastWatchedTicketAd;
				bool resetAdCount = false;
				// A missing last-advert time resets the count straight away.
				if (lastWatchedTicketAd.CompareTo(DateTime.MinValue) == 0)
				{
					resetAdCount = true;
				}
				else
				{
					TimeSpan sinceLastAd = DateTime.Now.Subtract(lastWatchedTicketAd);
					float hoursSinceLastAd = (float)sinceLastAd.TotalHours;
					if (hoursSinceLastAd > m_advertTimeLimitInHours)
					{
						resetAdCount = true;
					}
				}
				if (resetAdCount)
				{
					using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("ResetEventTicketsAdCount"))
					{
						playerStateWriter.PlayerState.ResetWatchedLastTicketRefresh(DateTime.Now);
					}
				}
			}
		}

		public void WatchedAdvert(PlayerStateWriter writer)
		{
			writer.PlayerState.SetWatchedLastTicketRefresh(DateTime.Now);
		}

		public bool IsAllowedToWatchAdvert()
		{
			if (PlayerState.Instance.NumTicketAdsUsed >= m_maxNumAdvertsWithinTimeLimit)
			{
				return false;
			}
			return true;
		}

		private void AddRefreshedTickets(DateTime lastUpdate, int newTickets)
		{
			int tickets = PlayerState.Instance.Tickets + newTickets;
			// Time that passes while full is credited but adds nothing, and a count above the cap
			// is pulled back down to it.
			tickets = Mathf.Clamp(tickets, 0, MaxPlayerTickets);
			using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("AddRefreshedTickets"))
			{
				playerStateWriter.PlayerState.SetTickets(tickets);
				playerStateWriter.PlayerState.SetLastTicketRefresh(lastUpdate);
			}
			RefreshNotification();
		}

		private void Event_PlayerStateCreated(PlayerStateWriter writer)
		{
			// New players start with StartingTickets and a fresh refresh clock and advert window.
			writer.PlayerState.SetTickets(MonoSingleton<TicketManager>.Instance.StartingTickets);
			writer.PlayerState.SetLastTicketRefresh(DateTime.Now);
			writer.PlayerState.ResetWatchedLastTicketRefresh(DateTime.Now);
			RefreshNotification();
		}
	}
}
