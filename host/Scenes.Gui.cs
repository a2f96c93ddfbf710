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
                { "landing", new[] { typeof(SplashPage), typeof(LandingScreen) } },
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
                { "revive", new[] { typeof(DialogPage) } },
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
                { "ingame_switch", new[] { typeof(CharacterSwitchPage) } },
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
        { "ingameHUD", content => MakeUI<DistanceRunLabel>("Distance Label", content) },
        { "ingame_floating_score", FloatingScoreContent },
        { "character_select", content => MakeUI<CharacterSelectedInfo>("Selected Character Info", content) },
    };

    /// <summary>The landing page's three team slots and its companion slots (the first is the tutorial's).</summary>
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
    /// content's components of that type.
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
