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
                { "landing", new[] { typeof(SplashPage), typeof(LandingScreen), typeof(AndroidBackButtonTrigger) } },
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
            }
        },
        { PageType.Dialog, new Dictionary<string, Type[]>
            {
                { "character_unpurchased", new[] { typeof(CharacterInfoDialog) } },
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
                { "info", new[] { typeof(OverlayPage), typeof(InfoBar) } },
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
        { "character_select", content => MakeUI<CharacterSelectedInfo>("Selected Character Info", content) },
        { "tickets", content => { foreach (string label in new[] { "m_nextTicket", "m_ticketCountdownText", "m_buyTicketsText" }) { MakeUI<UnityEngine.UI.Text>(label, content).gameObject.AddComponent<Lorsalio.Localisation.HLLocalisedString>(); } } },
        { "pause", content => MakeUI<RequestPause>("Pause Buttons", content) },
        { "menu_hud", MenuHudContent },
        { "inbox", content => ListContent(content, "Inbox Panel", "InboxBanner", typeof(InboxBanner), typeof(InboxPrizeIcon)) },
        { "events", content => { Transform banner = ListContent(content, "Events Panel", "Event Banner", typeof(EventBanner), null).transform; Set(banner.GetComponent<EventBanner>(), "m_progressLabel", PercentageLabel(banner)); } },
        { "results", ResultsContent },
    };

    /// <summary>The references and events a page's scene points at objects under its content.</summary>
    private static readonly Dictionary<string, Action<GuiPage, Transform>> s_pageWiring = new Dictionary<string, Action<GuiPage, Transform>>
    {
        { "inbox", (page, content) => { ((InboxMenu)page).m_inboxPanel = content.Find("Inbox Panel").gameObject; ((InboxMenu)page).m_inboxBanner = content.Find("Inbox Panel").GetChild(0).gameObject; } },
        { "events", (page, content) => { ((EventsMenu)page).m_eventsPanel = content.Find("Events Panel").gameObject; ((EventsMenu)page).m_eventBanner = content.Find("Events Panel").GetChild(0).gameObject; } },
        { "results", ResultsWiring },
        { "ingame_switch", SwitchWiring },
        { "Events_Info", LeaderboardContent },
        { "landing", (page, content) => OpenerButton<OpenMenuPage>("Settings Button", content, MenuPageIdentifier.settings) },
        { "settings", SettingsControls },
        { "age_gate", AgeGateControls },
    };

    /// <summary>
    /// The team swap's page: a pick freezes the game while the next zone loads; left to time out,
    /// the runner in the middle lane runs on.
    /// </summary>
    private static void SwitchWiring(GuiPage page, Transform content)
    {
        CharacterSwitchPage switchPage = (CharacterSwitchPage)page;
        ((UnityEngine.Events.UnityEvent)Field(page, "m_onCharacterSelected").GetValue(page)).AddListener(page.GetComponent<CharacterSwitchEvents>().StartLoadingNextZone);
        foreach (string timeOut in new[] { "m_on2SlotSelectionTimeOut", "m_on3SlotSelectionTimeOut" })
        {
            ((UnityEngine.Events.UnityEvent)Field(page, timeOut).GetValue(page)).AddListener(() => switchPage.SelectCharacterInLane(1));
        }
    }

    /// <summary>The menu bar's inbox and events buttons (`tap InboxButton/OpenMenuPage.OpenPage`).</summary>
    private static void MenuHudContent(Transform content)
    {
        Set(MakeUI<OpenMenuPage>("InboxButton", content), "m_pageToOpen", (MenuPageIdentifier)GuiList.IdentifierToCRC("inbox"));
        Set(MakeUI<OpenMenuPage>("EventsButton", content), "m_pageToOpen", MenuPageIdentifier.events);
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
            Set(picker, layout, MakeUI<RankingEventEntry>(layout, row.transform).gameObject);
        }
        row.SetActive(false);
        return panel;
    }

    /// <summary>
    /// The results page: per team slot, the distance bar of the slot's character (Sonic has no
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
        GameObject hideHud = MakeUI("Hide Gameplay HUD", content);
        CloseOverlayPage close = Set(hideHud.AddComponent<CloseOverlayPage>(), "m_pageToClose", OverlayPageIdentifier.ingameHUD);
        ((UnityEngine.Events.UnityEvent)Field(hideHud.AddComponent<MonoBehaviourEvents>(), "m_onEnable").GetValue(hideHud.GetComponent<MonoBehaviourEvents>())).AddListener(close.ClosePage);
    }

    /// <summary>StartCounters starts the distance bars; each bar's end tells the page.</summary>
    private static void ResultsWiring(GuiPage page, Transform content)
    {
        ResultsPage results = (ResultsPage)page;
        foreach (DistanceBarHandler bar in content.GetComponentsInChildren<DistanceBarHandler>(true))
        {
            ((UnityEngine.Events.UnityEvent)Field(results, "m_onStartCounters").GetValue(results)).AddListener(bar.StartCounter);
            ((UnityEngine.Events.UnityEvent)Field(bar, "m_onFinished").GetValue(bar)).AddListener(results.OnDistanceCounterFinished);
        }
    }

    /// <summary>The landing page's three team slots, its companion slots (the first is the tutorial's) and the tutorial's pointer.</summary>
    private static void LandingContent(Transform content)
    {
        for (int slot = 0; slot < 3; ++slot)
        {
            Set(MakeUI<CharacterSlotSpecificContent>("Character Slot " + slot, content), "m_slot", slot);
        }
        GameObject ftueSlot = MakeUI("Sprite Slot FTUE", content);
        ftueSlot.AddComponent<SpriteSlotImageSelector>();
        ftueSlot.AddComponent<SonicDash.FTUE.FTUEHelper>();
        for (int slot = 0; slot < 3; ++slot)
        {
            Set(MakeUI<SpriteSlotImageSelector>("Sprite Slot " + slot, content), "m_slot", slot);
        }
        // The tutorial's pointer at the start button: shown while the first phase (FTUE_Start) runs.
        UnityEngine.UI.Image pointer = MakeUI<UnityEngine.UI.Image>("FTUE Start Pointer", content);
        pointer.enabled = false;
        Set(pointer.gameObject.AddComponent<SonicDash.FTUE.FTUEUIComponent>(), "m_PropertyToModify", Set(new PropertyReference { target = pointer }, "m_propertyName", "enabled"));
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

        // The development build's debug menu: one button per handler (`tap DebugGainRingsHandler.Click`).
        Transform debugMenu = MakeUI("Debug Display", null).transform;
        foreach (Type handler in new[] { typeof(SonicDash.DebugMenu.DebugGainRingsHandler), typeof(SonicDash.DebugMenu.DebugUnlockCharsHandler), typeof(SonicDash.DebugMenu.DebugUnlockSpritesHandler),
            typeof(SonicDash.DebugMenu.DebugAddInboxRewards), typeof(SonicDash.DebugMenu.ResetSaveButtonHandler), typeof(SonicDash.DebugMenu.DebugShowAdHandler) })
        {
            MakeUI(handler.Name, debugMenu).AddComponent(handler);
        }
        Set(debugMenu.GetComponentInChildren<SonicDash.DebugMenu.DebugShowAdHandler>(), "m_adType", SonicDash.DebugMenu.DebugShowAdHandler.AdType.Rewarded);
        GameObject fakeLogin = MakeUI("Fake Login Yesterday", debugMenu);
        Set(fakeLogin.AddComponent<DebugDailyLoginHandler>(), "m_fakeLoginYesterday", fakeLogin.AddComponent<UnityEngine.UI.Button>());

        foreach (KeyValuePair<PageType, Dictionary<string, Type[]>> pages in s_pages)
        {
            foreach (string identifier in pages.Value.Keys)
            {
                BuildPage(pages.Key, identifier, roots[pages.Key]);
            }
        }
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
