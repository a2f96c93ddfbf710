/*
 * Lays out one banner per inbox item in a panel and keeps that layout current while this page is
 * shown. Refresh reuses tagged banners already under the panel, destroys or hides surplus ones,
 * clones the template for any shortfall and resizes the panel to fit. Show runs Refresh and warns
 * when offline, LateUpdate reruns it when the inbox manager flags an update, and two helpers
 * toggle the HUD's inbox icon.
 */
using Lorsalio;
using Lorsalio.Localisation;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.UI.Content;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.UI.Content
{
	public class InboxMenu : MenuPage
	{
		public int TotalInboxMessages { get; private set; }

		public int UnreadInboxMessages
		{
			get { return MonoSingleton<InboxManager>.Instance.NumItems; }
			set { }
		}

		[SerializeField]
		public GameObject m_inboxBanner;

		[SerializeField]
		public GameObject m_inboxPanel;
		[SerializeField]
		private float m_bannerGap = 32.0f;
		[SerializeField]
		private float m_bannerStartPos = -450.0f;
		[SerializeField]
		private float m_extraHeight = 128.0f;

		public override void Show()
		{
			base.Show();
			Refresh();

			if (!ServerDispatch.IsConnectedToInternet())
			{
				// The offline dialog offers a single OK button, because the negative and close
				// buttons are disabled.
				DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
				displayProperties.m_titleID = LanguageStringIdentifier.NO_INTERNET_TITLE;
				displayProperties.m_informationLabelID = LanguageStringIdentifier.NO_INTERNET_BODY;
				displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
				displayProperties.m_negativeButtonLabelID = LanguageStringIdentifier.ACTION_OK;
				displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
				displayProperties.m_negativeButtonEnabled = false;
				displayProperties.m_closeButtonEnabled = false;

				DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties, false);
			}
		}

		void LateUpdate()
		{
			// Only the current page reacts. The flag is cleared after Refresh so that the next
			// update from the manager triggers another layout.
			if (MenuSystem.Instance.CurrentPage == this && MonoSingleton<InboxManager>.Instance.IsUpdated)
			{
				Refresh();
				MonoSingleton<InboxManager>.Instance.IsUpdated = false;
			}
		}

		public void Refresh()
		{
			MonoSingleton<InboxManager>.Instance.Refresh();
			TotalInboxMessages = MonoSingleton<InboxManager>.Instance.NumItems;

			if (m_inboxPanel == null)
			{
				return;
			}

			// The template is re-enabled first so that, if it is one of the tagged children, it
			// can serve as a banner. It is hidden again below when no item is left for it.
			m_inboxBanner.SetActive(true);

			RectTransform m_inboxBannerTransform = m_inboxBanner.transform as RectTransform;
			RectTransform m_inboxPanelTransform = m_inboxPanel.transform as RectTransform;

			List<RectTransform> m_listOfInboxBanners = new List<RectTransform>();
			// Banners are found by tag, and clones made below keep the template's tag, so the next
			// Refresh reuses them. If no tagged child exists, nothing is laid out and the panel
			// keeps its size.
			for (int i = 0; i < m_inboxPanelTransform.childCount; ++i)
			{
				Transform child = m_inboxPanelTransform.GetChild(i);
				if (child.gameObject.tag == "InboxBanner")
				{
					RectTransform adsLeftOverTransform = child as RectTransform;
					m_listOfInboxBanners.Add(adsLeftOverTransform);
				}
			}
			if (m_listOfInboxBanners.Count > 0)
			{
				int numberOfBanners = MonoSingleton<InboxManager>.Instance.NumItems;

				float panelPos = m_bannerStartPos;
				for (int i = 0; i < m_listOfInboxBanners.Count; ++i)
				{
					if (i < numberOfBanners)
					{
						m_listOfInboxBanners[i].anchoredPosition = new Vector2(0.0f, panelPos);
						m_listOfInboxBanners[i].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

						InboxBanner m_tempInboxBanner = m_listOfInboxBanners[i].gameObject.GetComponent<InboxBanner>();
						m_tempInboxBanner.Setup(MonoSingleton<InboxManager>.Instance.GetItem(i));

						// Every step uses the template's height, not this banner's. With start
						// -450, height 200 and gap 32, two banners sit at -450 and -682, and
						// panelPos ends at -914.
						panelPos -= m_inboxBannerTransform.rect.height + m_bannerGap;
					}
					else
					{
						if (!m_listOfInboxBanners[i].gameObject.Equals(m_inboxBanner))
						{
							// Destroy only takes effect at the end of the frame, so detaching
							// first takes the banner out of the panel's children at once.
							m_listOfInboxBanners[i].transform.parent = null;
							UnityEngine.Object.Destroy(m_listOfInboxBanners[i].gameObject);
						}
						else
						{
							m_listOfInboxBanners[i].gameObject.SetActive(false);
						}
					}
				}
				for (int i = m_listOfInboxBanners.Count; i < numberOfBanners; ++i)
				{
					// Create Banner from prefab.
					GameObject tempAdLeftOver = UnityEngine.Object.Instantiate(m_inboxBanner) as GameObject;
					RectTransform m_inboxBannerTemp = tempAdLeftOver.transform as RectTransform;
					m_inboxBannerTemp.SetParent(m_inboxPanelTransform, false);
					m_inboxBannerTemp.anchoredPosition = new Vector2(0.0f, panelPos);
					m_inboxBannerTemp.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

					InboxBanner m_tempInboxBanner = m_inboxBannerTemp.gameObject.GetComponent<InboxBanner>();
					m_tempInboxBanner.Setup(MonoSingleton<InboxManager>.Instance.GetItem(i));

					panelPos -= m_inboxBannerTransform.rect.height + m_bannerGap;
				}

				// The height is the extra margin plus the distance covered: 128 + 914 = 1042 for
				// the two-banner example, or 128 + 450 = 578 with no items.
				float panelSize = m_extraHeight + -panelPos;
				m_inboxPanelTransform.sizeDelta = new Vector2(m_inboxPanelTransform.sizeDelta.x, panelSize);
			}
		}

		public void ShowInboxIcon()
		{
			// Does nothing when the overlay page or its MenuHud is not found.
			OverlayPage overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>(48440092);
			if (overlayPage != null)
			{
				MenuHud menuHud = overlayPage.gameObject.GetComponent<MenuHud>();
				if (menuHud != null)
				{
					menuHud.EnableInbox();
				}
			}
		}

		public void HideInboxIcon()
		{
			OverlayPage overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>(48440092);
			if (overlayPage != null)
			{
				MenuHud menuHud = overlayPage.gameObject.GetComponent<MenuHud>();
				if (menuHud != null)
				{
					menuHud.DisableInbox();
				}
			}
		}
	}
}
