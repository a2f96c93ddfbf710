using UnityEngine;
using UnityEngine.UI;
using SonicDash.Vip;
using Lorsalio.Localisation;

namespace SonicDash
{
	namespace UI
	{
		/// <summary>
		/// Buy or refill tickets, either normally or for exactly what an event needs.
		/// </summary>
		public class TicketsDialog : DialogPage
		{
			//--------------------------------------------------
			private static SonicDash.Events.Event s_currentEvent = null;
			public static void SetCurrentEvent(SonicDash.Events.Event theEvent)
			{
				s_currentEvent = theEvent;
			}

			[SerializeField] private PropertyReference m_ticketCountdownText;
			[SerializeField] private PropertyReference m_nextTicket;
			[SerializeField] private PropertyReference m_refillCost;
			[SerializeField] private PropertyReference m_advertButton;
			[SerializeField] private PropertyReference m_refillText;
			[SerializeField] private PropertyReference m_buy1TicketText;
			[SerializeField] private PropertyReference m_buyTicketsText;
			[SerializeField] private PropertyReference m_vipModeButton;

			private bool m_refreshedText = false;
			private HLLocalisedString m_localisedString;

			public override void Show()
			{
				base.Show();
				// Text is rebuilt on the first Update after showing, since the event may have
				// changed.
				m_refreshedText = false;
			}

			private void Update()
			{
				// update display
				if (m_refreshedText == false)
				{
					RefreshText();

					if (m_vipModeButton != null)
					{
						// Hide the VIP mode button if the player is already a VIP.
						if (VipManager.Instance.IsVip == true)
						{
							m_vipModeButton.Set(false);
						}
						else
						{
							m_vipModeButton.Set(true);
						}
					}
				}

				// Only while the tickets page is open; the dialog may stay active while other
				// pages show.
				if (TicketManager.Instance != null && DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.tickets))
				{
					// incentivised ad button
					if (m_advertButton != null)
					{
						bool canAdvert = Vendor.Instance.CanPurchaseWithIncentivisedAd();
						if (canAdvert)
						{
							canAdvert = TicketManager.Instance.IsAllowedToWatchAdvert();
						}
						m_advertButton.Set(canAdvert);
					}

					// When no more can be bought, swap to the confirm page once; the open-page
					// check stops repeated enqueues.
					if (!TicketManager.Instance.CanBuyTickets())
					{
						// if we are full, jump to a different dialog
						if (DialogSystem.Instance.CurrentState == DialogSystem.State.Open)
						{
							if (!DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.ticketsconfirm))
							{
								TicketsConfirm.Instance.SetRefilled(false);
								DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.ticketsconfirm);
								Close();
							}
						}
					}
					else
					{
						//refresh the countdown display if it has one.
						if (m_nextTicket != null && m_ticketCountdownText != null)
						{
							System.TimeSpan waitTime = TicketManager.Instance.GetTimeUntilNextTicket();
							// first build the next ticket time string
							string addon = "\n" + waitTime.Minutes.ToString("0") + " : " + waitTime.Seconds.ToString("00");

							HLLocalisedString localisedScript = m_nextTicket.target.gameObject.GetComponent<HLLocalisedString>();
							localisedScript.FormatString(addon);
						}

						//update refill cost if we have one
						if (m_refillCost != null)
						{
							int refillCost = 0;

							// if this was bought for an event, it costs exactly enough for the event
							if (s_currentEvent == null)
							{
								refillCost = TicketManager.Instance.CalcRefillCost();
							}
							else
							{
								// Price per ticket times the shortfall: cost 5 with 2 held at 10
								// each gives 30.
								refillCost = TicketManager.Instance.BuyTicketCost * (s_currentEvent.Cost - PlayerState.Instance.Tickets);
							}

							m_refillCost.Set(refillCost.ToString());
						}
					}
				}
			}

			public void RefillTickets()
			{
				// now buy based on the desired type
				Vendor.PurchaseContext context = new Vendor.PurchaseContext("Ticket");
				context.PromptWhenShortOfFunds = true;
				context.PurchaseIndex = 0;

				// if we don't have an event, just standard stuff - if we have an event, it costs exactly enough for the event...
				if (s_currentEvent == null)
				{				
					context.Quantity = TicketManager.Instance.CalcRefillTicketsNumber();
				}
				else
				{
					// The shortfall must stay the same as the one used for the displayed price.
					context.Quantity = s_currentEvent.Cost - PlayerState.Instance.Tickets;
				}

				Vendor.Instance.AttemptPurchase(context, PurchaseComplete);
				Close();
			}

			public bool PurchaseComplete(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
			{
				// Returns true whatever the outcome; event purchases skip the confirm page.
				if (success)
				{
					TicketsConfirm.Instance.SetRefilled(true);

					// if we have an event, then when we buy we don't go to the confirm page
					if (s_currentEvent == null)
					{
						TicketsConfirm.Instance.SetRefilled(true);
						DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.ticketsconfirm);
					}
				}
				return true;
			}

			public void WatchAdvert()
			{
				if (Vendor.Instance.CanPurchaseWithIncentivisedAd())
				{
					Vendor.PurchaseContext context = new Vendor.PurchaseContext("Ticket");
					context.PayWithIncentivisedAd = true;

					// On success the advert is recorded and the page closes.
					Vendor.Instance.AttemptPurchase(context, delegate(bool success, PlayerStateWriter writer, Vendor.VendorContext c)
					{
						if (success)
						{
							TicketManager.Instance.WatchedAdvert(writer);
							DialogSystem.Instance.CloseCurrentPage();
						}
						return true;
					});
				}
			}

			private void RefreshText()
			{
				if (s_currentEvent == null)
				{
					// refill
					if (m_refillText != null)
					{
						m_refillText.Set(true);
					}

					if (m_buy1TicketText != null)
					{
						m_buy1TicketText.Set(false);
					}
					if (m_buyTicketsText != null)
					{
						m_buyTicketsText.Set(false);
					}
				}
				else
				{
					// make sure we don't show refill
					if (m_refillText != null)
					{
						m_refillText.Set(false);
					}

					// we have tickets needed to pay for an event
					int ticketsNeeded = s_currentEvent.Cost - PlayerState.Instance.Tickets;

					// ensure we have the right one enabled
					if (m_buy1TicketText != null)
					{
						m_buy1TicketText.Set(ticketsNeeded == 1);
					}
					if (m_buyTicketsText != null)
					{
						m_buyTicketsText.Set(ticketsNeeded > 1);
					}
					// set correct number in localised if needed
					if (ticketsNeeded > 1)
					{
						if (m_localisedString == null)
						{
							// Cached on first use; m_buyTicketsText needs an HLLocalisedString.
							m_localisedString = m_buyTicketsText.target.gameObject.GetComponent<HLLocalisedString>();
						}
						m_localisedString.FormatString(ticketsNeeded.ToString());
					}
				}
			}
		}
	}
}
