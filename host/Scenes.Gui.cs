using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using SonicDash;
using SonicDash.UI;
using SonicDash.UI.Content;

/// <summary>
/// The GUI: s_gui (the page roots, the page systems' helpers and every page) and the page scenes
/// s_menu_&lt;id&gt;, s_dialog_&lt;id&gt;, s_overlay_&lt;id&gt;, each holding one page: a GameObject with
/// the page component, its Identifier and the content components the page's jobs use.
/// </summary>
public static partial class Scenes
{
    /// <summary>Each page scene: its identifier, the page component, then its content components.</summary>
    private static readonly Dictionary<PageType, Dictionary<string, Type[]>> s_pages = new Dictionary<PageType, Dictionary<string, Type[]>>
    {
        { PageType.Menu, new Dictionary<string, Type[]>
            {
                { "landing", new[] { typeof(SplashPage), typeof(LandingScreen), typeof(AndroidBackButtonTrigger), typeof(SplashScreenNotification) } },
                { "results", new[] { typeof(ResultsPage) } },
                { "pause", new[] { typeof(MenuPage), typeof(PauseScreenContent) } },
                { "settings", new[] { typeof(SettingsPage) } },
                { "events", new[] { typeof(EventsMenu) } },
                { "Events_Info", new[] { typeof(SonicDash.UI.Content.EventInfo) } },
                { "mission_prize", new[] { typeof(MenuPage), typeof(MissionPrize) } },
                { "sprite_drop", new[] { typeof(SpriteDropScreenController) } },
                { "character_select", new[] { typeof(CharacterSelectPage) } },
                { "sprite_select", new[] { typeof(SpriteSelectPage) } },
                { "sprite_store", new[] { typeof(SpriteStorePage) } },
                { "inbox", new[] { typeof(InboxMenu) } },
                { "team_xp", new[] { typeof(TeamXpPage) } },
                { "ring_store", new[] { typeof(MenuPage), typeof(RingStore) } },
            }
        },
        { PageType.Dialog, new Dictionary<string, Type[]>
            {
                { "character_unpurchased", new[] { typeof(CharacterInfoDialog), typeof(CharacterPurchase) } },
                { "currency_shortfall", new[] { typeof(CurrencyShortfallDialog) } },
                { "daily_login_bonus", new[] { typeof(DialogPage), typeof(DailyLoginBonusPage) } },
                { "general_information", new[] { typeof(DialogPage), typeof(DialogGeneralInformation) } },
                { "inbox_message", new[] { typeof(DialogPage), typeof(InboxMessageBox) } },
                { "purchaseconfirmation", new[] { typeof(PurchaseDialog) } },
                { "revive", new[] { typeof(ReviveDialog) } },
                { "sprite_drop_dialog", new[] { typeof(DialogPage), typeof(SpriteDropDialog) } },
                { "sprite_evolve_results", new[] { typeof(DialogPage), typeof(SpriteEvolveDialog) } },
                { "sprite_inventory_popups", new[] { typeof(DialogPage), typeof(DialogSpriteInventory) } },
                { "tickets", new[] { typeof(TicketsDialog) } },
                { "ticketsconfirm", new[] { typeof(DialogPage), typeof(TicketsConfirm) } },
                { "upgrade_confirm", new[] { typeof(DialogPage), typeof(DialogConfirmedPurchase) } },
                { "vip_main", new[] { typeof(DialogPage), typeof(SonicDash.UI.Content.VipMode) } },
                { "age_gate", new[] { typeof(AgeGateDialog) } },
                { "event_complete", new[] { typeof(EventComplete) } },
                { "ad_dismiss", new[] { typeof(AdDismissDialog) } },
            }
        },
        { PageType.Overlay, new Dictionary<string, Type[]>
            {
                { "menu_hud", new[] { typeof(MenuHud) } },
                { "ingameHUD", new[] { typeof(GameplayHud) } },
                { "combo", new[] { typeof(ComboOverlay) } },
                { "ingame_switch", new[] { typeof(CharacterSwitchPage), typeof(CharacterSwitchEvents) } },
                { "ingame_ringsbanked", new[] { typeof(RingsBanked) } },
                { "ingame_spritebehaviourcommon", new[] { typeof(SpriteBehaviourOverlay) } },
                { "ftue_text_box", new[] { typeof(GenericTextBox) } },
                { "ingame_mission", new[] { typeof(MissionComplete) } },
                { "award", new[] { typeof(AwardDialog) } },
                { "event_pop_up", new[] { typeof(OverlayPage), typeof(EventPopUp) } },
                { "info", new[] { typeof(MenuHud), typeof(InfoBar) } },
                { "ingame_floating_score", new[] { typeof(OverlayPage) } },
                { "ingame_countdown", new[] { typeof(OverlayPage) } },
                { "ingame_dashchargedprompt", new[] { typeof(OverlayPage) } },
                { "ingame_freerevive", new[] { typeof(OverlayPage) } },
                { "ingame_combo_protected", new[] { typeof(OverlayPage) } },
                { "ingame_spriteBehaviour_addBankedRings", new[] { typeof(OverlayPage) } },
                { "knuckle_slam", new[] { typeof(OverlayPage) } },
                { "purchase_blocker", new[] { typeof(OverlayPage) } },
                { "rewind_prompt", new[] { typeof(OverlayPage) } },
                { "sprite_ingame_feedback", new[] { typeof(OverlayPage) } },
                { "gesture_left", new[] { typeof(OverlayPage) } },
                { "gesture_right", new[] { typeof(OverlayPage) } },
                { "gesture_up", new[] { typeof(OverlayPage) } },
                { "gesture_down", new[] { typeof(OverlayPage) } },
            }
        },
    };

    /// <summary>The children a page's code looks for among its own (slots, counters).</summary>
    private static readonly Dictionary<string, Action<Transform>> s_pageContent = new Dictionary<string, Action<Transform>>
    {
        { "landing", LandingContent },
        { "ingameHUD", content => { MakeUI<DistanceRunLabel>("Distance Label", content); MakeUI<UnityEngine.UI.Button>("Pause Button", content).gameObject.AddComponent<PauseButton>(); } },
        { "ingame_floating_score", FloatingScoreContent },
        // The combo's score labels, used in turn as its scores come (ComboOverlay.ShowLabel).
        { "combo", content => { for (int i = 1; i <= 3; ++i) { MakeUI<ComboScoreLabel>("Combo Score Label " + i, content).gameObject.SetActive(false); } } },
        { "character_select", CharacterSelectContent },
        { "sprite_select", SpriteSelectContent },
        { "tickets", content => { foreach (string label in new[] { "m_nextTicket", "m_ticketCountdownText", "m_buyTicketsText" }) { MakeUI<UnityEngine.UI.Text>(label, content).gameObject.AddComponent<Lorsalio.Localisation.HLLocalisedString>(); } } },
        { "pause", content => MakeUI<RequestPause>("Pause Buttons", content) },
        { "menu_hud", MenuHudContent },
        { "inbox", content => ListContent(content, "Inbox Panel", "InboxBanner", typeof(InboxBanner), typeof(InboxPrizeIcon)) },
        { "events", content => EventBannerContent(ListContent(content, "Events Panel", "Event Banner", typeof(EventBanner), null).GetComponent<EventBanner>()) },
        { "results", ResultsContent },
        { "ingame_countdown", content => SelfClosing(content, OverlayPageIdentifier.ingame_countdown, 1f) },
        { "ingame_ringsbanked", content => SelfClosing(content, OverlayPageIdentifier.ingame_ringsbanked, 2f) },
        { "mission_prize", MissionPrizeContent },
        { "upgrade_confirm", content => { CloseDialogPage ok = MakeUI<CloseDialogPage>("Confirmed OK Button", content); ok.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(ok.ClosePage); } },
    };

    /// <summary>The references and events a page's scene points at objects under its content.</summary>
    private static readonly Dictionary<string, Action<GuiPage, Transform>> s_pageWiring = new Dictionary<string, Action<GuiPage, Transform>>
    {
        { "inbox", (page, content) => { ((InboxMenu)page).m_inboxPanel = content.Find("Inbox Panel").gameObject; ((InboxMenu)page).m_inboxBanner = content.Find("Inbox Panel").GetChild(0).gameObject; } },
        { "events", (page, content) => { ((EventsMenu)page).m_eventsPanel = content.Find("Events Panel").gameObject; ((EventsMenu)page).m_eventBanner = content.Find("Events Panel").GetChild(0).gameObject; } },
        { "results", ResultsWiring },
        { "ingame_switch", SwitchWiring },
        { "Events_Info", LeaderboardContent },
        { "landing", LandingWiring },
        { "character_select", CharacterSelectWiring },
        { "sprite_select", SpriteSelectWiring },
        { "settings", SettingsControls },
        { "age_gate", AgeGateControls },
        { "team_xp", (page, content) => MakeUI<UnityEngine.UI.Button>("Skip Button", content).onClick.AddListener(((TeamXpPage)page).SkipDelay) },
        { "mission_prize", MissionPrizeWiring },
        { "info", InfoWiring },
        { "general_information", GeneralInformationControls },
        { "tickets", (page, content) => DialogButton("Close Tickets Button", content) },
        { "sprite_drop_dialog", (page, content) => DialogButton("Close Sprite Drop Button", content) },
        { "inbox_message", (page, content) => DialogButton("Close Message Button", content) },
        { "purchaseconfirmation", PurchaseConfirmationControls },
        { "revive", ReviveControls },
        { "currency_shortfall", CurrencyShortfallControls },
        { "character_unpurchased", CharacterPurchaseControls },
        { "daily_login_bonus", DailyLoginBonusControls },
        { "sprite_drop", SpriteDropControls },
        { "sprite_inventory_popups", SpriteInventoryControls },
        { "vip_main", VipControls },
        { "ring_store", RingStoreControls },
    };

    /// <summary>
    /// The team swap's page: a pick freezes the game while the next zone loads; left to time out,
    /// the runner in the middle lane runs on; closed as the swap ends, it brings the in-run HUD
    /// (which the swap hid) back.
    /// </summary>
    private static void SwitchWiring(GuiPage page, Transform content)
    {
        CharacterSwitchPage switchPage = (CharacterSwitchPage)page;
        page.m_onHide.AddListener(Set(MakeUI<OpenOverlayPage>("Show HUD", content), "m_pageToOpen", OverlayPageIdentifier.ingameHUD).OpenPage);
        ((UnityEngine.Events.UnityEvent)Field(page, "m_onCharacterSelected").GetValue(page)).AddListener(page.GetComponent<CharacterSwitchEvents>().StartLoadingNextZone);
        foreach (string timeOut in new[] { "m_on2SlotSelectionTimeOut", "m_on3SlotSelectionTimeOut" })
        {
            ((UnityEngine.Events.UnityEvent)Field(page, timeOut).GetValue(page)).AddListener(() => switchPage.SelectCharacterInLane(1));
        }
    }

    /// <summary>The menu bar's inbox, events and store buttons (`press EventsButton`).</summary>
    private static void MenuHudContent(Transform content)
    {
        OpenerButton<OpenMenuPage>("InboxButton", content, (MenuPageIdentifier)GuiList.IdentifierToCRC("inbox"));
        OpenerButton<OpenMenuPage>("EventsButton", content, MenuPageIdentifier.events);
        OpenerButton<OpenMenuPage>("StoreButton", content, (MenuPageIdentifier)GuiList.IdentifierToCRC("ring_store"));
    }

    /// <summary>
    /// An event banner: its button opening its own event (a call named in the event's data, so each
    /// copy of the banner opens its own), the progress panel with its percentage label, and the
    /// ranking panel (the player's rank and the number of players); the banner shows the one its event's kind takes.
    /// </summary>
    private static void EventBannerContent(EventBanner banner)
    {
        Persistent(banner.gameObject.AddComponent<UnityEngine.UI.Button>().onClick, banner, "ShowEventInfo");
        GameObject progress = MakeUI("Progress", banner.transform);
        Set(Set(banner, "m_progress", progress), "m_progressLabel", PercentageLabel(progress.transform));
        GameObject ranking = MakeUI("Ranking", banner.transform);
        Set(Set(Set(banner, "m_ranking", ranking), "m_rank", MakeUI<UnityEngine.UI.Text>("Rank", ranking.transform).gameObject), "m_total", MakeUI<UnityEngine.UI.Text>("Total", ranking.transform).gameObject);
    }

    /// <summary>A scrolling list: the panel and its first, tagged banner (the template the page copies), with five prize icons if it has them.</summary>
    private static GameObject ListContent(Transform content, string panel, string tag, Type banner, Type icon)
    {
        GameObject template = MakeUI(tag, MakeUI(panel, content).transform);
        template.tag = tag;
        template.AddComponent(banner);
        for (int i = 0; icon != null && i < 5; ++i)
        {
            MakeUI("Prize Icon " + i, template.transform).AddComponent(icon);
        }
        return template;
    }

    /// <summary>A progress label: a text showing the localised percentage format.</summary>
    private static GameObject PercentageLabel(Transform parent)
    {
        GameObject label = MakeUI<UnityEngine.UI.Text>("Progress Label", parent).gameObject;
        Set(label.AddComponent<Lorsalio.Localisation.HLLocalisedString>(), "m_stringID", Lorsalio.Localisation.LanguageStringIdentifier.LABEL_PROGRESS_PERCENTAGE);
        return label;
    }

    /// <summary>
    /// An event's page: the ranking leaderboard, the progress tab's leaderboard (the tab's target),
    /// and the progress panel in its scroll area (prize boxes would sit in it); the page sets itself
    /// up as it shows. Made after the page, which lays the rows out before they update.
    /// </summary>
    private static void LeaderboardContent(GuiPage page, Transform content)
    {
        GameObject ranking = Leaderboard(content, "Ranking");
        Set(Set(page, "m_rankingScrollPanel", ranking.transform.parent.gameObject), "m_ranking", ranking);
        Set(page, "m_tabProgressEvent", new PropertyReference { target = Leaderboard(content, "Progress Leaderboard").transform });
        GameObject progressScroll = MakeUI("Progress Scroll", MakeUI("Progress Area", content).transform);
        progressScroll.AddComponent<UnityEngine.UI.ScrollRect>();
        Set(Set(page, "m_progressScrollPanel", progressScroll), "m_progress", MakeUI("Progress Panel", progressScroll.transform));
        page.m_onShow.AddListener(((SonicDash.UI.Content.EventInfo)page).Setup);
    }

    /// <summary>
    /// A leaderboard: an area, its scroll view and the panel of rows, whose first, tagged row (the
    /// template, shown once the page lays it out) picks one of its four layouts by rank and player.
    /// Returns the panel.
    /// </summary>
    private static GameObject Leaderboard(Transform content, string name)
    {
        GameObject panel = MakeUI(name + " Panel", MakeUI(name + " Scroll", MakeUI(name + " Area", content).transform).transform);
        GameObject row = MakeUI("Ranking Leaderboard Entry", panel.transform);
        ((RectTransform)panel.transform.parent).sizeDelta = new Vector2(600f, 600f);
        ((RectTransform)row.transform).sizeDelta = new Vector2(600f, 100f);
        row.tag = "Ranking Leaderboard Entry";
        RankingEventEntryPicker picker = row.AddComponent<RankingEventEntryPicker>();
        foreach (string layout in new[] { "m_normalLayout", "m_promotionLayout", "m_normalPlayerLayout", "m_promotionPlayerLayout" })
        {
            RankingEventEntry entry = MakeUI<RankingEventEntry>(layout, row.transform);
            foreach (string label in new[] { "Rank", "Name", "Score" })
            {
                Set(entry, "m_" + label.ToLowerInvariant(), Set(new PropertyReference { target = MakeUI<UnityEngine.UI.Text>(label, entry.transform) }, "m_propertyName", "text"));
            }
            Set(picker, layout, entry.gameObject);
        }
        row.SetActive(false);
        return panel;
    }

    /// <summary>
    /// The results page: per team slot, the distance bar of the slot's character (the first character has no
    /// distance prizes, an empty slot shows none), its fill bound to an image; and, as the page
    /// shows, the in-run HUD closed.
    /// </summary>
    private static void ResultsContent(Transform content)
    {
        for (int slot = 0; slot < 3; ++slot)
        {
            CharacterSlotSpecificContent slotContent = Set(MakeUI<CharacterSlotSpecificContent>("Slot " + slot, content), "m_slot", slot);
            GameObject[] bars = new GameObject[Enum.GetValues(typeof(SonicDash.Constants.CharacterDefines.Type)).Length];
            for (int character = (int)SonicDash.Constants.CharacterDefines.Type.Tails; character < bars.Length; ++character)
            {
                DistanceBarHandler bar = Set(MakeUI<DistanceBarHandler>("Distance Bar " + (SonicDash.Constants.CharacterDefines.Type)character, slotContent.transform), "m_slot", slot);
                Set(bar, "m_progressBar", Set(new PropertyReference { target = MakeUI<UnityEngine.UI.Image>("Fill", bar.transform) }, "m_propertyName", "fillAmount"));
                bars[character] = bar.gameObject;
            }
            Set(slotContent, "m_characterContent", bars);
        }
        Set(OpenerButton<OpenMenuPage>("Results Next Button", content, (MenuPageIdentifier)GuiList.IdentifierToCRC("team_xp")), "m_replaceCurrent", true);
        GameObject hideHud = MakeUI("Hide Gameplay HUD", content);
        CloseOverlayPage close = Set(hideHud.AddComponent<CloseOverlayPage>(), "m_pageToClose", OverlayPageIdentifier.ingameHUD);
        ((UnityEngine.Events.UnityEvent)Field(hideHud.AddComponent<MonoBehaviourEvents>(), "m_onEnable").GetValue(hideHud.GetComponent<MonoBehaviourEvents>())).AddListener(close.ClosePage);
    }

    /// <summary>StartCounters starts the distance bars; each bar's end tells the page; the score label.</summary>
    private static void ResultsWiring(GuiPage page, Transform content)
    {
        ResultsPage results = (ResultsPage)page;
        foreach (DistanceBarHandler bar in content.GetComponentsInChildren<DistanceBarHandler>(true))
        {
            ((UnityEngine.Events.UnityEvent)Field(results, "m_onStartCounters").GetValue(results)).AddListener(bar.StartCounter);
            ((UnityEngine.Events.UnityEvent)Field(bar, "m_onFinished").GetValue(bar)).AddListener(results.OnDistanceCounterFinished);
        }
        // The run's score label, its number formatted in the language's way as the page shows.
        UnityEngine.UI.Text score = MakeUI<UnityEngine.UI.Text>("Score Label", content);
        SonicDash.UI.Converters.NumberFormatter formatter = score.gameObject.AddComponent<SonicDash.UI.Converters.NumberFormatter>();
        Set(formatter, "m_numberInput", Set(new PropertyReference { target = results }, "m_propertyName", "ScoreValue"));
        results.m_onShow.AddListener(() => score.text = formatter.Output);
        // The page's show animation starts the counters as it ends, a second after the page shows.
        GameObject counters = MakeUI("Start Counters After Animation", content);
        DelayedUnityEvent delayed = Set(counters.AddComponent<DelayedUnityEvent>(), "m_delayTime", 1f);
        ((UnityEngine.Events.UnityEvent)Field(delayed, "m_event").GetValue(delayed)).AddListener(results.StartCounters);
        results.m_onShow.AddListener(delayed.Trigger);
    }

    /// <summary>The landing page's three team slots, its companion slots (the first is the tutorial's) and the tutorial's pointer.</summary>
    private static void LandingContent(Transform content)
    {
        for (int slot = 0; slot < 3; ++slot)
        {
            Set(MakeUI<CharacterSlotSpecificContent>("Character Slot " + slot, content), "m_slot", slot);
        }
        GameObject ftueSlot = MakeUI("Sprite Slot FTUE", content);
        SpriteImage(ftueSlot.AddComponent<SpriteSlotImageSelector>());
        ftueSlot.AddComponent<SonicDash.FTUE.FTUEHelper>();
        for (int slot = 0; slot < 3; ++slot)
        {
            SpriteImage(Set(MakeUI<SpriteSlotImageSelector>("Sprite Slot " + slot, content), "m_slot", slot));
        }
        // The tutorial's pointer at the start button: shown while the first phase (FTUE_Start) runs.
        UnityEngine.UI.Image pointer = MakeUI<UnityEngine.UI.Image>("FTUE Start Pointer", content);
        pointer.enabled = false;
        Set(pointer.gameObject.AddComponent<SonicDash.FTUE.FTUEUIComponent>(), "m_PropertyToModify", Set(new PropertyReference { target = pointer }, "m_propertyName", "enabled"));
    }

    /// <summary>
    /// The landing page's buttons: settings, and one per team slot (`press Character Right Button`)
    /// that opens the team page, LandingScreen's handler picking the slot as the same click's listener.
    /// </summary>
    private static void LandingWiring(GuiPage page, Transform content)
    {
        OpenerButton<OpenMenuPage>("Settings Button", content, MenuPageIdentifier.settings);
        page.m_onShow.AddListener(page.GetComponent<SplashScreenNotification>().EnteredSplashScreen);
        foreach (string side in new[] { "Left", "Centre", "Right" })
        {
            OpenMenuPage opener = OpenerButton<OpenMenuPage>("Character " + side + " Button", content, (MenuPageIdentifier)GuiList.IdentifierToCRC("character_select"));
            Set(page.GetComponent<LandingScreen>(), "m_characterSelect" + side, opener.GetComponent<UnityEngine.UI.Button>());
        }
        OpenerButton<OpenMenuPage>("Sprites Button", content, (MenuPageIdentifier)GuiList.IdentifierToCRC("sprite_select"));
    }

    /// <summary>
    /// The sprites page: the grid (its buttons copied from the grid button prefab: the item, its
    /// events and image; `tap SpriteSelectPage.OnInteractionButton N` picks cell N), the three team
    /// slots' images, the upgrade and evolve buttons (the upgrade's price under it; each calls the
    /// page's handler), the next upgrade's text and the done button back to the landing page
    /// (hiding saves the slots).
    /// </summary>
    private static void SpriteSelectContent(Transform content)
    {
        MakeUI<UnityEngine.UI.GridLayoutGroup>("Sprite Grid", content);
        for (int slot = 0; slot < 3; ++slot)
        {
            SpriteImage(Set(MakeUI<SpriteSlotImageSelector>("Sprite Slot " + slot, content), "m_slot", slot));
        }
        foreach (string image in new[] { "Info Panel Image", "Button Panel Image", "Evolve Current Image", "Evolve Evolved Image" })
        {
            SpriteImage(MakeUI<SpriteImageSelector>(image, content));
        }
        PriceHelper(MakeUI<UnityEngine.UI.Button>("Upgrade Button", content).transform, "Cost", Vendor.Constants.SpriteUpgradeProductName);
        MakeUI<UnityEngine.UI.Button>("Evolve Button", content);
        MakeUI<UnityEngine.UI.Text>("Next Upgrade Text", content);
        OpenPreviousMenuPage done = MakeUI<OpenPreviousMenuPage>("Sprites Done Button", content);
        done.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(done.OpenPage);
    }

    /// <summary>A sprite image: its picture (an image) shown with a sprite, its "none" content without.</summary>
    private static SpriteImageSelector SpriteImage(SpriteImageSelector selector)
    {
        Set(selector, "m_spriteContent", MakeUI<UnityEngine.UI.Image>("Sprite Image", selector.transform).gameObject);
        return Set(selector, "m_noneContent", MakeUI("No Sprite", selector.transform));
    }

    private static void SpriteSelectWiring(GuiPage page, Transform content)
    {
        SpriteSelectPage sprites = (SpriteSelectPage)page;
        GameObject gridButton = Prefab("Sprite Grid Button", typeof(RectTransform), typeof(SpriteGridItem), typeof(SpriteGridItemEvents), typeof(SpriteImageSelector), typeof(UnityEngine.UI.Button));
        Engine.AsAssets(() => SpriteImage(gridButton.GetComponent<SpriteImageSelector>()));
        Set(page, "m_spriteButtonPrefab", gridButton);
        Set(page, "m_infoPanelImage", content.Find("Info Panel Image").GetComponent<SpriteImageSelector>());
        Set(page, "m_buttonPanelImage", content.Find("Button Panel Image").GetComponent<SpriteImageSelector>());
        Set(page, "m_evolveCurrentImage", content.Find("Evolve Current Image").GetComponent<SpriteImageSelector>());
        Set(page, "m_evolveEvolvedImage", content.Find("Evolve Evolved Image").GetComponent<SpriteImageSelector>());
        Set(page, "m_spriteGrid", content.Find("Sprite Grid").GetComponent<UnityEngine.UI.GridLayoutGroup>());
        sprites.m_spriteSlotImageSelectors = content.GetComponentsInChildren<SpriteSlotImageSelector>(true);
        UnityEngine.UI.Button upgrade = content.Find("Upgrade Button").GetComponent<UnityEngine.UI.Button>(), evolve = content.Find("Evolve Button").GetComponent<UnityEngine.UI.Button>();
        Set(page, "m_upgradeLevelButton", upgrade);
        Set(page, "m_evolveLevelButton", evolve);
        Set(page, "m_nextUpgradeObject", content.Find("Next Upgrade Text").GetComponent<UnityEngine.UI.Text>());
        Set(page, "m_nextUpgradeString", Lorsalio.Localisation.LanguageStringIdentifier.SPRITE_NEXT_UPGRADE);
        upgrade.onClick.AddListener(sprites.OnUpgradeClicked);
        evolve.onClick.AddListener(sprites.OnEvolveClicked);
    }

    /// <summary>
    /// The team page: the selected character's info, the three team slots (a portrait per
    /// character), the carousel of characters (each with its border button, its unlock price and
    /// its locked badge), the buy and upgrade buttons (each a price helper over its cost label), the
    /// info and runners buttons (the page offers no handler for the info button: it stays out of
    /// sight), and the done button back to the landing page (hiding saves the team).
    /// </summary>
    private static void CharacterSelectContent(Transform content)
    {
        MakeUI<CharacterSelectedInfo>("Selected Character Info", content);
        int characters = Enum.GetValues(typeof(SonicDash.Constants.CharacterDefines.Type)).Length;
        for (int slot = 0; slot < 3; ++slot)
        {
            CharacterSlotSpecificContent slotContent = Set(MakeUI<CharacterSlotSpecificContent>("Slot " + slot, content), "m_slot", slot);
            GameObject[] portraits = new GameObject[characters];
            for (int character = (int)SonicDash.Constants.CharacterDefines.Type.Sonic; character < characters; ++character)
            {
                portraits[character] = MakeUI<UnityEngine.UI.Image>("Portrait " + (SonicDash.Constants.CharacterDefines.Type)character, slotContent.transform).gameObject;
            }
            Set(slotContent, "m_characterContent", portraits);
        }
        GameObject[] elements = new GameObject[characters - 1];
        Carousel carousel = MakeUI<Carousel>("Character Carousel", content);
        for (int character = (int)SonicDash.Constants.CharacterDefines.Type.Sonic; character < characters; ++character)
        {
            SonicDash.Constants.CharacterDefines.Type type = (SonicDash.Constants.CharacterDefines.Type)character;
            GameObject element = elements[character - 1] = MakeUI(type.ToString(), carousel.transform);
            element.AddComponent<UnityEngine.UI.Button>();
            Set(element.AddComponent<CharacterSelectionButton>(), "m_characterContentLocked", MakeUI("Locked", element.transform)).SetCharacter(type);
            PriceHelper(element.transform, "Price", SonicDash.Constants.CharacterDefines.GetProductName(type));
        }
        Set(carousel, "m_carouselElements", elements);
        PriceHelper(MakeUI<UnityEngine.UI.Button>("Buy Button", content).transform, "Cost", string.Empty);
        PriceHelper(MakeUI<UnityEngine.UI.Button>("Upgrade Button", content).transform, "Cost", Vendor.Constants.CharacterUpgradeName);
        MakeUI<UnityEngine.UI.Button>("Info Button", content).gameObject.SetActive(false);
        MakeUI<UnityEngine.UI.Button>("Show Runners Button", content);
        OpenPreviousMenuPage done = MakeUI<OpenPreviousMenuPage>("Done Button", content);
        done.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(done.OpenPage);
    }

    /// <summary>A product's price shown on a label under the given object, which holds the price helper.</summary>
    private static void PriceHelper(Transform holder, string label, string productID)
    {
        ProductPriceHelper helper = holder.gameObject.AddComponent<ProductPriceHelper>();
        helper.ProductID = productID;
        Set(helper, "m_price", Set(new PropertyReference { target = MakeUI<UnityEngine.UI.Text>(label, holder) }, "m_propertyName", "text"));
    }

    /// <summary>The team page's buttons (buy, upgrade and each character's, which puts it in the current slot, call the page's handlers) and the labels its bindings show.</summary>
    private static void CharacterSelectWiring(GuiPage page, Transform content)
    {
        Transform buy = content.Find("Buy Button"), upgrade = content.Find("Upgrade Button");
        Set(page, "m_purchaseCharacterInteraction", Set(new PropertyReference { target = buy.GetComponent<UnityEngine.UI.Button>() }, "m_propertyName", "interactable"));
        Set(page, "m_purchaseCharacterButton", Set(new PropertyReference { target = buy.GetComponent<UnityEngine.UI.Button>() }, "m_propertyName", "enabled"));
        Set(page, "m_purchaseCharacterCost", Set(new PropertyReference { target = buy.Find("Cost").GetComponent<UnityEngine.UI.Text>() }, "m_propertyName", "text"));
        Set(page, "m_abilityUpgradeButton", Set(new PropertyReference { target = upgrade.GetComponent<UnityEngine.UI.Button>() }, "m_propertyName", "enabled"));
        Set(page, "m_abilityUpgradeInteractive", upgrade.GetComponent<UnityEngine.UI.Button>());
        Set(page, "m_abilityUpgradeCost", Set(new PropertyReference { target = upgrade.Find("Cost").GetComponent<UnityEngine.UI.Text>() }, "m_propertyName", "text"));
        Set(page, "m_infoButtonInteraction", content.Find("Info Button").GetComponent<UnityEngine.UI.Button>());
        Set(page, "m_showRunnersButton", content.Find("Show Runners Button").GetComponent<UnityEngine.UI.Button>());
        buy.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(((CharacterSelectPage)page).PurchaseCharacter);
        upgrade.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(((CharacterSelectPage)page).UpgradeAbilityLevel);
        foreach (CharacterSelectionButton element in content.GetComponentsInChildren<CharacterSelectionButton>(true))
        {
            SonicDash.Constants.CharacterDefines.Type character = element.GetCharacter();
            element.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => ((CharacterSelectPage)page).AddToCurrentSlot(character));
        }
    }

    /// <summary>
    /// The missions after the results (reached from the team XP page): a box per chain and the next
    /// button, shown once the boxes are done, which goes on as the results page does.
    /// </summary>
    private static void MissionPrizeContent(Transform content)
    {
        Set(MakeUI<MissionBox>("Mission Box A", content), "m_IsChainA", true);
        Set(MakeUI<MissionBox>("Mission Box B", content), "m_IsChainA", false);
        MakeUI<UnityEngine.UI.Button>("Missions Next Button", content).onClick.AddListener(() => GuiPageRegistry.Instance.GetGuiPage<ResultsPage>().GotoNextScreen());
    }

    /// <summary>
    /// Shown, the page starts its boxes; a completed mission's award (its animation's end) hands
    /// the mission on; all done, the next button shows.
    /// </summary>
    private static void MissionPrizeWiring(GuiPage page, Transform content)
    {
        MissionPrize prize = page.GetComponent<MissionPrize>();
        GameObject next = content.Find("Missions Next Button").gameObject;
        page.m_onShow.AddListener(() => next.SetActive(false));
        page.m_onShow.AddListener(prize.ScreenActive);
        foreach (MissionBox box in content.GetComponentsInChildren<MissionBox>(true))
        {
            box.gameObject.AddComponent<Animator>();
            ((UnityEngine.Events.UnityEvent)Field(box, "m_onCompletedMission").GetValue(box)).AddListener(box.AwardAnimationComplete);
        }
        ((UnityEngine.Events.UnityEvent)Field(prize, "m_onShowNextButton").GetValue(prize)).AddListener(() => next.SetActive(true));
    }

    /// <summary>
    /// The in-run info overlay: the bar naming a completed mission (hidden as a run starts), and
    /// the run's mission panels (one alone, or chain A's and chain B's side by side), each a
    /// mission box shown as the run starts.
    /// </summary>
    private static void InfoWiring(GuiPage page, Transform content)
    {
        GameObject bar = MakeUI("Info Bar", content);
        Set(page.GetComponent<InfoBar>(), "m_missionNameText", MakeUI<UnityEngine.UI.Text>("Mission Name", bar.transform));
        Set(page.GetComponent<InfoBar>(), "m_animList", new[] { new InfoBar.TransitionAnimation { m_object = bar } });
        IngameMission missions = MakeUI<IngameMission>("Ingame Mission", content);
        missions.m_singleMission = MissionPanel("Single Mission", missions.transform, true);
        missions.m_leftMission = MissionPanel("Left Mission", missions.transform, true);
        missions.m_rightMission = MissionPanel("Right Mission", missions.transform, false);
    }

    private static IngameMission.MissionDetails MissionPanel(string name, Transform parent, bool chainA)
    {
        GameObject panel = Set(MakeUI<MissionBox>(name, parent), "m_IsChainA", chainA).gameObject;
        panel.SetActive(false);
        return new IngameMission.MissionDetails { m_mission = panel };
    }

    /// <summary>
    /// An overlay that closes itself as its animation ends, the given real seconds after it shows:
    /// the resume countdown (the pause system's second), the rings banked at a tunnel.
    /// </summary>
    private static void SelfClosing(Transform content, OverlayPageIdentifier overlay, float seconds)
    {
        GameObject closer = MakeUI("Close After Animation", content);
        CloseOverlayPage close = Set(closer.AddComponent<CloseOverlayPage>(), "m_pageToClose", overlay);
        DelayedUnityEvent delayed = Set(closer.AddComponent<DelayedUnityEvent>(), "m_delayTime", seconds);
        ((UnityEngine.Events.UnityEvent)Field(delayed, "m_event").GetValue(delayed)).AddListener(close.ClosePage);
        MonoBehaviourEvents events = closer.AddComponent<MonoBehaviourEvents>();
        ((UnityEngine.Events.UnityEvent)Field(events, "m_onEnable").GetValue(events)).AddListener(delayed.Trigger);
    }

    /// <summary>The in-run score labels: the manager and the labels it cycles through.</summary>
    private static void FloatingScoreContent(Transform content)
    {
        MakeUI<FloatingScoreManager>("Floating Scores", content);
        for (int i = 0; i < 3; ++i)
        {
            MakeUI<FloatingScoreLabel>("Floating Score Label " + i, content);
        }
    }

    /// <summary>
    /// The GUI scene as the build holds it: the tagged page roots with every page under its root
    /// (what GuiLoader.ReparentGuiPages arranges in the editor's page-by-page loading), the page
    /// systems' helpers, and GuiInitializer opening the landing page first.
    /// </summary>
    private static void BuildGui()
    {
        Dictionary<PageType, Transform> roots = new Dictionary<PageType, Transform>
        {
            { PageType.Menu, Make("Menu Root", null, "Menu Root").transform },
            { PageType.Dialog, Make("Dialog Root", null, "Dialog Root").transform },
            { PageType.Overlay, Make("Overlay Root", null, "Overlay Root").transform },
        };

        GuiInitializer initializer = Make<GuiInitializer>();
        Set(initializer, "m_defaultMenuPageIdentifier", (MenuPageIdentifier)GuiList.IdentifierToCRC("landing"));
        Set(initializer, "m_defaultOverlayPageIdentifier", OverlayPageIdentifier.menu_hud);

        GameObject bloom = Make("Menu Bloom Transition");
        Set(bloom.AddComponent<MenuBloomTransition>(), "m_whiteOut", bloom.AddComponent<CanvasGroup>());

        // The development build's debug menu, an overlay on the debug layer (the back key leaves it alone): one button per handler (`tap DebugGainRingsHandler.Click`).
        OverlayPage debugOverlay = Set(MakeUI<OverlayPage>("Debug Display", null), "m_overlayTarget", OverlayPage.OverlayTarget.Debug);
        debugOverlay.Identifier = "debug";
        Transform debugMenu = debugOverlay.transform;
        foreach (Type handler in new[] { typeof(SonicDash.DebugMenu.DebugGainRingsHandler), typeof(SonicDash.DebugMenu.DebugUnlockCharsHandler), typeof(SonicDash.DebugMenu.DebugUnlockSpritesHandler),
            typeof(SonicDash.DebugMenu.DebugAddInboxRewards), typeof(SonicDash.DebugMenu.ResetSaveButtonHandler), typeof(SonicDash.DebugMenu.DebugShowAdHandler),
            typeof(SonicDash.DebugMenu.DebugEmailLogs), typeof(SonicDash.DebugMenu.DebugCrash), typeof(TriggerNotificationDebugHandler) })
        {
            MakeUI(handler.Name, debugMenu).AddComponent(handler);
        }
        Set(debugMenu.GetComponentInChildren<SonicDash.DebugMenu.DebugShowAdHandler>(), "m_adType", SonicDash.DebugMenu.DebugShowAdHandler.AdType.Rewarded);
        GameObject fakeLogin = MakeUI("Fake Login Yesterday", debugMenu);
        Set(fakeLogin.AddComponent<DebugDailyLoginHandler>(), "m_fakeLoginYesterday", fakeLogin.AddComponent<UnityEngine.UI.Button>());
        DebugMenuPages(debugMenu);

        foreach (KeyValuePair<PageType, Dictionary<string, Type[]>> pages in s_pages)
        {
            foreach (string identifier in pages.Value.Keys)
            {
                BuildPage(pages.Key, identifier, roots[pages.Key]);
            }
        }
    }

    /// <summary>
    /// The rest of the debug menu: the crash button's crasher (off until pressed), the test
    /// notification (the free sprite drop's), the smash mode hook, the frame rate readout, and two
    /// pages, each shown by its tab: the status bar, hidden at start by its toggler (its tab flips it), and the
    /// abilities page (off in the scene; its buttons change the selected character and its level).
    /// </summary>
    private static void DebugMenuPages(Transform debugMenu)
    {
        GameObject crasher = MakeUI("Crasher", debugMenu);
        crasher.SetActive(false);
        debugMenu.GetComponentInChildren<SonicDash.DebugMenu.DebugCrash>().m_crasher = crasher;
        debugMenu.GetComponentInChildren<TriggerNotificationDebugHandler>().m_notificationType = NotificationManager.NotificationType.FreeSpriteDrop;
        SonicDash.DebugMenu.DebugSmashMode smash = MakeUI<SonicDash.DebugMenu.DebugSmashMode>("DebugSmashMode", debugMenu);
        smash.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(smash.TriggerSmashMode);
        MakeUI<UnityEngine.UI.Text>("FPS Text", debugMenu).gameObject.AddComponent<FPSText>();
        DebugStatusBar status = MakeUI<DebugStatusBar>("Debug Status Bar", debugMenu);
        foreach (string label in new[] { "m_versionText", "m_bundleText", "m_serverText", "m_gameplaySectionText", "m_adRewardedText", "m_adInterstitialText" })
        {
            Set(status, label, MakeUI<UnityEngine.UI.Text>(label, status.transform));
        }
        SonicDash.DebugToggle.DebugToggler toggler = status.gameObject.AddComponent<SonicDash.DebugToggle.DebugToggler>();
        // The tab hides and shows the bar through its toggler, which shows again only a bar it hid while shown; the first show is the tab's own.
        MakeUI<UnityEngine.UI.Button>("Status Tab", debugMenu).onClick.AddListener(() =>
        {
            bool show = !status.gameObject.activeSelf;
            toggler.SetDebugObjectActive(show);
            if (show && !status.gameObject.activeSelf) { status.gameObject.SetActive(true); }
        });
        GameObject abilities = MakeUI("Abilities Page", debugMenu);
        abilities.SetActive(false);
        AbilitiesDebugHandler handler = abilities.AddComponent<AbilitiesDebugHandler>();
        foreach (string button in new[] { "m_decreaseAbility", "m_increaseAbility", "m_toggleSlot1", "m_toggleSlot2", "m_decreaseChar", "m_increaseChar" })
        {
            Set(handler, button, MakeUI<UnityEngine.UI.Button>(button, abilities.transform));
        }
        foreach (string label in new[] { "m_selectedCharacterText", "m_UpgradableLevelText", "m_BonusSlot1StatusText", "m_BonusSlot2StatusText" })
        {
            Set(handler, label, MakeUI<UnityEngine.UI.Text>(label, abilities.transform));
        }
        MakeUI<UnityEngine.UI.Button>("Abilities Tab", debugMenu).onClick.AddListener(() => abilities.SetActive(true));
    }

    /// <summary>Builds s_&lt;menu|dialog|overlay&gt;_&lt;identifier&gt;; false if it is no page scene.</summary>
    private static bool LoadPageScene(string sceneName)
    {
        foreach (KeyValuePair<PageType, Dictionary<string, Type[]>> pages in s_pages)
        {
            foreach (string identifier in pages.Value.Keys)
            {
                if (GuiList.IdentifierToSceneName(identifier, pages.Key) == sceneName)
                {
                    Engine.Batch(() => BuildPage(pages.Key, identifier, null));
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A page: the page component with its Identifier, and its content under an inactive "Content"
    /// child that the page activates when shown (as a page scene is saved).
    /// </summary>
    private static GuiPage BuildPage(PageType type, string identifier, Transform root)
    {
        Type[] components = s_pages[type][identifier];
        GameObject go = MakeUI(GuiList.IdentifierToSceneName(identifier, type), root);
        GameObject content = MakeUI("Content", go.transform);
        content.SetActive(false);
        Action<Transform> build;
        if (s_pageContent.TryGetValue(identifier, out build))
        {
            build(content.transform);
        }
        GuiPage page = (GuiPage)go.AddComponent(components[0]);
        page.Identifier = identifier;
        page.m_objectsToActivate.Add(content);
        // Saved as GuiPage.OnEditorSceneSave leaves it: not interactable until it has shown, a
        // dialog after its show animation (so the back key that opens one does not close it); a
        // menu page or a dialog stays current until its hide animation ends (so the back key that
        // leaves one is not taken again by the page below).
        page.SetInteractable(false);
        if (type != PageType.Overlay)
        {
            Set(page, "m_pageTransitionDelay", 0.25f);
        }
        if (type == PageType.Dialog)
        {
            Set(page, "m_showDuration", 0.25f);
        }
        List<Component> wired = new List<Component> { page };
        for (int i = 1; i < components.Length; ++i)
        {
            wired.Add(go.AddComponent(components[i]));
        }
        Action<GuiPage, Transform> wire;
        if (s_pageWiring.TryGetValue(identifier, out wire))
        {
            wire(page, content.transform);
        }
        wired.AddRange(content.GetComponentsInChildren<MonoBehaviour>(true));
        foreach (Component component in wired)
        {
            Wire(component, content.transform);
        }
        return page;
    }

    /// <summary>A UI object (laid out by a RectTransform) under a parent.</summary>
    private static GameObject MakeUI(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    /// <summary>A UI object holding one component.</summary>
    private static T MakeUI<T>(string name, Transform parent) where T : Component
    {
        return MakeUI(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// Points a page component's unset references as the page's scene wires them: to the object of
    /// that type under the page's content, else (a GameObject or a Unity UI widget such as Text,
    /// Image, Button) to a placeholder child; an empty array of a game component type gets the
    /// content's components of that type; a PropertyReference, to the localised label named after it.
    /// </summary>
    private static void Wire(Component component, Transform content)
    {
        for (Type t = component.GetType(); t != typeof(GuiPage) && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                {
                    continue;
                }
                Type type = f.FieldType;
                if (type == typeof(PropertyReference) && f.GetValue(component) is PropertyReference reference && reference.target == null && content.Find(f.Name) != null)
                {
                    reference.target = content.Find(f.Name).GetComponent<Lorsalio.Localisation.HLLocalisedString>();
                }
                if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()) && (f.GetValue(component) == null || ((Array)f.GetValue(component)).Length == 0))
                {
                    Component[] found = content.gameObject.GetComponentsInChildren(type.GetElementType(), true);
                    Array entries = Array.CreateInstance(type.GetElementType(), found.Length);
                    Array.Copy(found, entries, found.Length);
                    f.SetValue(component, entries);
                }
                if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) || f.GetValue(component) as UnityEngine.Object != null)
                {
                    continue;
                }
                Component existing = type == typeof(GameObject) ? null : content.gameObject.GetComponentInChildren(type, true);
                if (existing != null)
                {
                    f.SetValue(component, existing);
                }
                else if (type == typeof(GameObject) || (type.Assembly == typeof(Component).Assembly && !type.IsAbstract))
                {
                    GameObject child = MakeUI(f.Name, content);
                    f.SetValue(component, type == typeof(GameObject) ? (object)child : child.GetComponent(type) ?? child.AddComponent(type));
                }
            }
        }
    }
}
