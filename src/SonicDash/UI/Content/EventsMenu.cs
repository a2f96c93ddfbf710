/*
 * Menu page that lists the visible events as banners stacked down a scroll panel. It reuses
 * existing banner children, destroys surplus ones and instantiates more from a template. Show lays
 * out the list and may warn about offline progress. While this page is current, Update counts down
 * the controller's refresh interval, then refreshes event data and each existing banner. Showing
 * also switches the menu HUD to tickets. When the menu has no back step, it pushes the landing
 * page so that Hide can pop it again.
 */
using System.Collections.Generic;
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.UI.Content
{
    public class EventsMenu : MenuPage
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static EventsMenu Instance { get; private set; }
        [SerializeField] public GameObject m_eventBanner = null;
        [SerializeField] private float m_bannerGap = 32.0f;
        [SerializeField] public GameObject m_eventsPanel = null;
        private float m_refreshTime = 0.0f;
        private bool m_showTickets = false;
        private bool m_forcingPreviousMenu = false;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public override void Show()
        {
            // The forcing flag is cleared before ShowTickets may set it again, so Hide only pops a
            // page pushed during this showing.
            m_forcingPreviousMenu = false;
            m_showTickets = true;
            ShowTickets();
            base.Show();
            // The countdown starts at a full interval, and Refresh runs right away so the list
            // matches the current events without waiting.
            m_refreshTime = SonicDash.Events.EventsController.Instance.EventRefreshTime;
            Refresh();

            // Warns only when offline with transactions still pending; the dialog has a single OK
            // button.
            if (!ServerDispatch.IsConnectedToInternet() && PlayerStateManager.Instance.HasTransactionsPending)
            {
                DialogGeneralInformation.DisplayProperties props = new DialogGeneralInformation.DisplayProperties();
                props.m_titleID = LanguageStringIdentifier.NO_INTERNET_TITLE;
                props.m_informationLabelID = LanguageStringIdentifier.NO_INTERNET_LOST_PROGRESS;
                props.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                props.m_negativeButtonEnabled = false;
                props.m_closeButtonEnabled = false;
                DialogGeneralInformationHelper.OpenDialogGeneralInformation(props, false);
            }
            
            SonicDash.Events.EventsController.Instance.ClearNumNewEvents();

        }


        public override void Hide() {

            OverlayPage overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)OverlayPageIdentifier.menu_hud);

            if (overlayPage != null) {
                MenuHud menuHud = overlayPage.gameObject.GetComponent<MenuHud>();

                if (menuHud != null) {

                    MenuPage nextPage = MenuSystem.Instance.NextPage;
                    // The inbox is restored except when moving on to the event info page.
                    if (nextPage != EventInfo.Instance)
                    {
                        menuHud.ShowInbox();
                    }

                    if (m_forcingPreviousMenu) {
                        menuHud.PopPreviousMenuPage();
                    }
                }
            }

            base.Hide();
        }

        private void Update()
        {
           // Nothing counts down while another page is current, so the timer resumes where it
           // stopped; Show resets it.
           if (MenuSystem.Instance.CurrentPage == this)
            {
                m_refreshTime = m_refreshTime - Time.deltaTime;

                if (m_refreshTime <= 0.0f)
                {
                    // Adding the interval keeps any overshoot. With a 30-second interval and the
                    // timer at -0.02, the next refresh comes after 29.98 seconds.
                    m_refreshTime = m_refreshTime + SonicDash.Events.EventsController.Instance.EventRefreshTime;

                    SonicDash.Events.EventsController.Instance.RefreshEvents();

                    // Only banners already in the panel are refreshed here and the list is not
                    // re-laid out, so a change in the number of events appears only after the next
                    // Refresh.
                    RectTransform eventsRectPanel = (RectTransform)m_eventsPanel.transform;

                    for (int i = 0; i < eventsRectPanel.childCount; i++)
                    {
                        Transform child = eventsRectPanel.GetChild(i);

                        if (child.gameObject.tag == "Event Banner")
                        {
                            EventBanner eventBanner = child.gameObject.GetComponent <EventBanner>();
                            eventBanner.Refresh();
                        }
                    }
                }

                // Called every frame because ShowTickets keeps retrying until the menu HUD page
                // exists, and only then clears its flag.
                ShowTickets();
            }
            
        }

        public void Refresh()
        {
            if (m_eventsPanel == null)
            {
                return;
            }

            RectTransform eventRect = (RectTransform)m_eventBanner.transform;
            RectTransform eventsRectPanel = (RectTransform)m_eventsPanel.transform;

            List<RectTransform> eventBanners = new List<RectTransform>();

            for (int i = 0; i < eventsRectPanel.childCount; i++)
            {
                Transform child = eventsRectPanel.GetChild(i);

                if (child.gameObject.tag == "Event Banner")
                {
                    RectTransform rectTransform = (RectTransform)child;
                    eventBanners.Add(rectTransform);
                }
            }

            // With no tagged banner in the panel nothing is laid out, which is why the first
            // banner is hidden rather than destroyed below.
            if (eventBanners.Count > 0)
            {
                List<SonicDash.Events.Event> visibleEvents = new List<SonicDash.Events.Event>();
                SonicDash.Events.EventsController.Instance.GetVisibleEvents(visibleEvents);
                int numEvents = visibleEvents.Count;

                float posY = 0;

                for (int i = 0; i < eventBanners.Count; i++)
                {
                    if (i < numEvents)
                    {
                        // Setup the evnt banner
                        SonicDash.Events.Event eventItem = visibleEvents[i];

                        eventBanners[i].anchoredPosition = new Vector2(0, posY);
                        eventBanners[i].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        EventBanner eventBanner = eventBanners[i].gameObject.GetComponent<EventBanner>();
                        eventBanner.Setup(eventItem);

                        // Spacing uses the template's height, not each banner's. A 200-unit banner
                        // with the default 32 gap places banners at 0, -232 and -464.
                        posY -= (eventRect.rect.height + m_bannerGap);
                    }
                    else
                    {
                        // Destroy it
                        if (i > 0)
                        {
                            // Unity defers Destroy, so detaching first removes the banner from the
                            // panel's children straight away.
                            eventBanners[i].transform.parent = null;
                            GameObject.Destroy(eventBanners[i].gameObject);
                        }
                        else
                        {
                            // Make sure the first event is always active but hide it!
                            eventBanners[i].gameObject.SetActive(false);
                        }

                    }
                }

                for (int i = eventBanners.Count; i < numEvents; i++)
                {

                    // Setup the evnt banner
                    SonicDash.Events.Event eventItem = visibleEvents[i];

                    // Instantiate it
                    GameObject newBannerObj = (GameObject)Instantiate(m_eventBanner);
                    RectTransform newBannerRect = (RectTransform)newBannerObj.transform;
                    // Passing false keeps the banner's local values, so the anchored position set
                    // next is relative to the panel.
                    newBannerRect.SetParent(eventsRectPanel, false);

                    newBannerRect.anchoredPosition = new Vector2(0, posY);
                    newBannerRect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    EventBanner eventBanner = newBannerRect.gameObject.GetComponent<EventBanner>();
                    eventBanner.Setup(eventItem);

                    posY -= (eventRect.rect.height + m_bannerGap);

                }

                // The panel height is 128 plus the stacked banners. Three banners at 232 spacing
                // leave posY at -696, giving 824; with no events it stays 128.
                float height = 128.0f;
                float diff = height - posY;

                eventsRectPanel.sizeDelta = new Vector2(eventsRectPanel.sizeDelta.x, diff);
            }
        }

        /// <summary>
        /// Refreshes only the controller's data; this method does not touch the banners.
        /// </summary>
        public void PullDownRefresh()
        {
            SonicDash.Events.EventsController.Instance.RefreshEvents();
        }

        private void ShowTickets() {
            if (m_showTickets) {
                OverlayPage overlayPage = GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)OverlayPageIdentifier.menu_hud);

                if (overlayPage != null) {
                    MenuHud menuHud = overlayPage.gameObject.GetComponent<MenuHud>();

                    if (menuHud != null) {
                        menuHud.ShowTickets();
                        // When the menu has no back step, landing is pushed as the previous page,
                        // and the flag tells Hide to pop it.
                        if (!MenuSystem.Instance.CanMoveBack) {
                            menuHud.PushPreviousMenuPage(MenuPageIdentifier.landing);
                            m_forcingPreviousMenu = true;
                        }
                    }

                    m_showTickets = false;
                }
            }
        }

	}
}
