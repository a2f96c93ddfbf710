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
                { "Events_Info", new[] { typeof(EventInfo) } },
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
    private static readonly Dictionary<string, Action<GameObject>> s_pageContent = new Dictionary<string, Action<GameObject>>
    {
        { "landing", LandingContent },
    };

    /// <summary>The landing page's three team slots and its companion slots (the first is the tutorial's).</summary>
    private static void LandingContent(GameObject page)
    {
        for (int slot = 0; slot < 3; ++slot)
        {
            Set(Make<CharacterSlotSpecificContent>("Character Slot " + slot, page.transform), "m_slot", slot);
        }
        GameObject ftueSlot = Make("Sprite Slot FTUE", page.transform);
        ftueSlot.AddComponent<SpriteSlotImageSelector>();
        ftueSlot.AddComponent<SonicDash.FTUE.FTUEHelper>();
        for (int slot = 0; slot < 3; ++slot)
        {
            Set(Make<SpriteSlotImageSelector>("Sprite Slot " + slot, page.transform), "m_slot", slot);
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

    private static GuiPage BuildPage(PageType type, string identifier, Transform root)
    {
        Type[] components = s_pages[type][identifier];
        GameObject go = Make(GuiList.IdentifierToSceneName(identifier, type), root);
        Action<GameObject> content;
        if (s_pageContent.TryGetValue(identifier, out content))
        {
            content(go);
        }
        GuiPage page = (GuiPage)go.AddComponent(components[0]);
        page.Identifier = identifier;
        Wire(page);
        for (int i = 1; i < components.Length; ++i)
        {
            Wire(go.AddComponent(components[i]));
        }
        return page;
    }

    /// <summary>
    /// Points a page component's unset UI references (a GameObject, or a Unity UI component such as
    /// Text, Image, Button) at placeholder children, as the page's scene wires them to its widgets.
    /// </summary>
    private static void Wire(Component component)
    {
        for (Type t = component.GetType(); t != typeof(GuiPage) && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                bool widget = f.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(Component).Assembly && !f.FieldType.IsAbstract);
                if (serialized && widget && f.GetValue(component) as UnityEngine.Object == null)
                {
                    GameObject child = Make(f.Name, component.transform);
                    f.SetValue(component, f.FieldType == typeof(GameObject) ? (object)child : child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType));
                }
            }
        }
    }
}
