using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SonicDash.AgeLimit;
using SonicDash.UI;
using SonicDash.UI.Content;

/// <summary>
/// The page controls that a page's scene wires to its handlers (a toggle's onValueChanged, a
/// button's onClick, the page's m_onShow), listed in s_pageWiring: the landing page's settings
/// button, the settings page's toggles and age button, and the age gate's date pickers.
/// </summary>
public static partial class Scenes
{
    /// <summary>A button holding a page opener (OpenMenuPage / OpenDialogPage) that its click calls.</summary>
    private static T OpenerButton<T>(string name, Transform parent, object pageToOpen) where T : MonoBehaviour
    {
        T opener = MakeUI<T>(name, parent);
        Set(opener, "m_pageToOpen", pageToOpen);
        Button button = opener.gameObject.AddComponent<Button>();
        button.onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), opener, "OpenPage"));
        return opener;
    }

    /// <summary>
    /// Settings: the page fills its controls when shown (Enable); each toggle calls its handler
    /// when it changes; the replay button replays the tutorial; the age button opens the age gate.
    /// </summary>
    private static void SettingsControls(GuiPage page, Transform content)
    {
        SettingsPage settings = (SettingsPage)page;
        settings.m_onShow.AddListener(settings.Enable);
        SettingsToggle(settings, content, "Music Toggle", "m_MusicToggle", settings.ToggleMusicVolume);
        SettingsToggle(settings, content, "SFX Toggle", "m_SFXToggle", settings.ToggleSfxVolume);
        SettingsToggle(settings, content, "Sprite Notifications Toggle", "m_SpriteNotification", settings.ToggleSpriteNotification);
        SettingsToggle(settings, content, "Ticket Notifications Toggle", "m_TicketNotification", settings.ToggleTicketNotification);
        SettingsToggle(settings, content, "New Event Notifications Toggle", "m_NewEventNotification", settings.ToggleNewEventNotification);
        SettingsToggle(settings, content, "Event Nearly Over Notifications Toggle", "m_EventNearlyOverNotification", settings.ToggleventNearlyOverNotification);
        SettingsToggle(settings, content, "Event Over Notifications Toggle", "m_EventOverNotification", settings.ToggleEventOverNotification);
        SettingsToggle(settings, content, "Play Reminder Notifications Toggle", "m_PlayReminderNotification", settings.TogglePlayReminderNotification);
        SettingsToggle(settings, content, "Friends Notifications Toggle", "m_FriendsNotification", settings.ToggleFriendsNotification);
        Button replay = MakeUI<Button>("Replay Tutorial Button", content);
        replay.onClick.AddListener(settings.ReplayTutorial);
        Set(settings, "m_resetTutorialButton", replay);
        OpenerButton<OpenDialogPage>("Age Button", content, (DialogPageIdentifier)GuiList.IdentifierToCRC("age_gate")).gameObject.AddComponent<AgeLimitHelper>();
    }

    private static void SettingsToggle(SettingsPage page, Transform content, string name, string field, UnityEngine.Events.UnityAction handler)
    {
        Toggle toggle = MakeUI<Toggle>(name, content);
        toggle.isOn = true;
        toggle.onValueChanged.AddListener(on => handler());
        Set(page, field, toggle);
    }

    /// <summary>
    /// The age gate: day, month and year boxes each holding a drag picker, and the confirm button
    /// (off until a valid date is picked) that closes the dialog; all named for SetupReferences,
    /// which the page runs when shown.
    /// </summary>
    private static void AgeGateControls(GuiPage page, Transform content)
    {
        AgeGateDialog dialog = (AgeGateDialog)page;
        List<NamedReference> references = (List<NamedReference>)Field(dialog, "m_namedReferences").GetValue(dialog);
        foreach (string box in new[] { "Day", "Month", "Year" })
        {
            GameObject boxObject = MakeUI(box, content);
            Picker(box + " Picker", boxObject.transform);
            references.Add(new NamedReference { m_referenceName = box, m_referenceValue = boxObject });
        }
        Button confirm = MakeUI<Button>("Confirm Age Button", content);
        confirm.interactable = false;
        confirm.onClick.AddListener(dialog.Close);
        references.Add(new NamedReference { m_referenceName = "Button", m_referenceValue = confirm.gameObject });
        dialog.m_onShow.AddListener(dialog.SetupReferences);
    }

    /// <summary>A drag picker: its value label at rest, five scrolling labels while held.</summary>
    private static ScrollList Picker(string name, Transform parent)
    {
        GameObject go = MakeUI(name, parent);
        go.AddComponent<ExtendedButton>();
        ScrollList picker = go.AddComponent<ScrollList>();
        picker.m_inactive = MakeUI("Value", go.transform);
        MakeUI<Text>("Value Text", picker.m_inactive.transform);
        picker.m_scroller = MakeUI("Scroller", go.transform);
        picker.m_buttons = new GameObject[5];
        for (int i = 0; i < picker.m_buttons.Length; ++i)
        {
            picker.m_buttons[i] = MakeUI<Text>("Label " + i, picker.m_scroller.transform).gameObject;
        }
        return picker;
    }
}
