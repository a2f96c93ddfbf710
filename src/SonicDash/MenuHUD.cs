/*
 * Menu overlay that exposes the player's currency counts for display and routes the ticket button
 * to either the purchase dialog or the confirm dialog. It forwards inbox and ticket visibility
 * requests to inspector events. It also hands default back-button pages to an OpenPreviousMenuPage
 * component on the back button.
 */
using UnityEngine;

namespace SonicDash
{
	namespace UI
	{
		namespace Content
		{
			public class MenuHud : OverlayPage
			{
				[SerializeField] private GameObject m_backButton = null;
				[SerializeField] protected UnityEngine.Events.UnityEvent m_showTickets = new UnityEngine.Events.UnityEvent();
				[SerializeField] protected UnityEngine.Events.UnityEvent m_hideTickets = new UnityEngine.Events.UnityEvent();
				[SerializeField] protected UnityEngine.Events.UnityEvent m_hideInbox = new UnityEngine.Events.UnityEvent();
				[SerializeField] protected UnityEngine.Events.UnityEvent m_disableInbox = new UnityEngine.Events.UnityEvent();
				[SerializeField] protected UnityEngine.Events.UnityEvent m_enableInbox = new UnityEngine.Events.UnityEvent();
				
				public int Rings
				{
					// Each of the three getters returns 0 while PlayerState does not exist. The
					// setters discard their values, so assigning never changes player state.
					get { return PlayerState.Instance != null ? PlayerState.Instance.Rings : 0; }
					set { }
				}
				
				public int RedStarRings
				{
					get { return PlayerState.Instance != null ? PlayerState.Instance.RedStarRings : 0; }
					set { }
				}
				
				public int Tickets
				{
					get { return PlayerState.Instance != null ? PlayerState.Instance.Tickets : 0; }
					set { }
				}
				
				public void BuyTickets()
				{
					// do we buy or refill?
					if (TicketManager.Instance.CanBuyTickets())
					{
						// When more tickets can be bought, the event is cleared so the tickets
						// dialog prices a normal refill. Otherwise the confirm page opens marked
						// as not refilled.
						SonicDash.UI.TicketsDialog.SetCurrentEvent(null);	// just normal, no event specifics

						DialogSystem.Instance.ShowPage(DialogPageIdentifier.tickets);
					}
					else
					{
						TicketsConfirm.Instance.SetRefilled(false);
						DialogSystem.Instance.ShowPage(DialogPageIdentifier.ticketsconfirm);
					}				
				}

				public void ShowTickets()
				{
					if (m_showTickets != null)
					{
						m_showTickets.Invoke();
					}
				}

				public void ShowInbox()
				{
					// Showing the inbox fires the hide-tickets event.
					if (m_hideTickets != null)
					{
						m_hideTickets.Invoke();
					}
				}

				public void HideInbox()
				{
					if (m_hideInbox != null)
					{
						m_hideInbox.Invoke();
					}
				}


				public void DisableInbox()
				{
					if (m_disableInbox != null)
					{
						m_disableInbox.Invoke();
					}
				}

				public void EnableInbox()
				{
					if (m_enableInbox != null)
					{
						m_enableInbox.Invoke();
					}
				}

				public void PushPreviousMenuPage(MenuPageIdentifier defaultPage)
				{
					if (m_backButton != null)
					{
						// The component is looked up on every call; nothing happens without a back
						// button or component.
						OpenPreviousMenuPage backButton = m_backButton.GetComponent<OpenPreviousMenuPage>();

						if (backButton != null)
						{
							backButton.PushDefaultPage(defaultPage);
						}
                    }
				}

				public void PopPreviousMenuPage()
				{
					if (m_backButton != null)
					{
						OpenPreviousMenuPage backButton = m_backButton.GetComponent<OpenPreviousMenuPage>();

						if (backButton != null)
						{
							backButton.PopDefaultPage();
						}
                    }
				}
			}
		}
	}
}	
