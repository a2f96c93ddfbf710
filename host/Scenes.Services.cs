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
/// button, the settings page's toggles and age button, the age gate's date pickers, the dialogs'
/// confirm, cancel and close buttons (the back key presses a live "close" or "cancel" one), the
/// daily login bonus's days, the sprite drop's open and buy, the VIP dialog and the ring store.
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
    /// Settings: the page fills its controls when shown (Enable: the toggles, the version and the
    /// account number); each toggle calls its handler when it changes; the replay button replays
    /// the tutorial; the sign-in button signs in or out; the achievements button shows them; the
    /// age button opens the age gate.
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
        Set(settings, "m_VersionText", MakeUI<Text>("Version Text", content));
        Set(settings, "m_AccountNumText", MakeUI<Text>("Account Number Text", content));
        Button signIn = MakeUI<Button>("Sign In Button", content);
        Set(Set(signIn.gameObject.AddComponent<SonicDash.DebugMenu.FacebookButtonHandler>(), "m_logInText", MakeUI<Text>("Log In Text", signIn.transform).gameObject), "m_logOutText", MakeUI<Text>("Log Out Text", signIn.transform).gameObject);
        MakeUI<Button>("Achievements Button", content).onClick.AddListener(settings.DisplayAchievements);
        // The age button is interactable while AgeLimitHelper.CanChangeAge holds: as the page shows and as a dialog (the age gate) closes.
        GameObject age = OpenerButton<OpenDialogPage>("Age Button", content, (DialogPageIdentifier)GuiList.IdentifierToCRC("age_gate")).gameObject;
        AgeLimitHelper helper = age.AddComponent<AgeLimitHelper>();
        UnityEngine.Events.UnityAction follow = () => age.GetComponent<Button>().interactable = helper.CanChangeAge;
        settings.m_onShow.AddListener(follow);
        ((UnityEngine.Events.UnityEvent)Field(age.AddComponent<DialogSystemListener>(), "m_onDialogSystemClosed").GetValue(age.GetComponent<DialogSystemListener>())).AddListener(follow);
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
        references.Add(new NamedReference { m_referenceName = "Button", m_referenceValue = confirm.gameObject });
        dialog.m_onShow.AddListener(dialog.SetupReferences);
        // The confirm closes the dialog after the age it stores (SetupReferences adds StoreCurrentAge as the dialog shows).
        dialog.m_onShow.AddListener(() => { confirm.onClick.RemoveListener(dialog.Close); confirm.onClick.AddListener(dialog.Close); });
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

    /// <summary>A button whose click calls the actions in turn.</summary>
    private static Button ActionButton(string name, Transform parent, params UnityEngine.Events.UnityAction[] actions)
    {
        Button button = MakeUI<Button>(name, parent);
        foreach (UnityEngine.Events.UnityAction action in actions)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    /// <summary>A button that closes the current dialog (CloseDialogPage), then calls the actions, as the dialogs' own buttons close first.</summary>
    private static Button DialogButton(string name, Transform parent, params UnityEngine.Events.UnityAction[] actions)
    {
        Button button = MakeUI<Button>(name, parent);
        button.onClick.AddListener(button.gameObject.AddComponent<CloseDialogPage>().ClosePage);
        foreach (UnityEngine.Events.UnityAction action in actions)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    /// <summary>
    /// The shared information dialog: the positive button confirms, the negative and the close
    /// button only close; as it shows, those two show as its properties allow (the back key presses
    /// the first live one).
    /// </summary>
    private static void GeneralInformationControls(GuiPage page, Transform content)
    {
        DialogGeneralInformation info = page.GetComponent<DialogGeneralInformation>();
        DialogButton("Positive Button", content, info.Confirm);
        GameObject negative = DialogButton("Cancel Button", content).gameObject, close = DialogButton("Close Button", content).gameObject;
        page.m_onShow.AddListener(() => { negative.SetActive(info.NegativeButtonEnabled); close.SetActive(info.CloseButtonEnabled); });
    }

    /// <summary>The purchase confirmation's confirm and cancel buttons.</summary>
    private static void PurchaseConfirmationControls(GuiPage page, Transform content)
    {
        ActionButton("Confirm Purchase Button", content, ((PurchaseDialog)page).ConfirmPurchase);
        ActionButton("Cancel Purchase Button", content, ((PurchaseDialog)page).CancelPurchase);
    }

    /// <summary>The revive offer: revive for its price, by a video (shown while one is ready), and decline, its cancel button.</summary>
    private static void ReviveControls(GuiPage page, Transform content)
    {
        ReviveDialog revive = (ReviveDialog)page;
        ActionButton("Revive Button", content, revive.ReviveWithRings);
        Set(revive, "m_videoButton", ActionButton("Video Revive Button", content, revive.ReviveWithVideo).gameObject);
        ActionButton("Cancel Revive Button", content, revive.Decline);
    }

    /// <summary>The shortfall offer: the red star ring and the money buy buttons (the page shows the one its product takes) and cancel.</summary>
    private static void CurrencyShortfallControls(GuiPage page, Transform content)
    {
        CurrencyShortfallDialog shortfall = (CurrencyShortfallDialog)page;
        Set(shortfall, "m_buyWithRedRings", ActionButton("Buy With Red Star Rings Button", content, shortfall.ConfirmPurchase).gameObject);
        Set(shortfall, "m_buyWithMoney", ActionButton("Buy With Money Button", content, shortfall.ConfirmPurchase).gameObject);
        ActionButton("Cancel Shortfall Button", content, shortfall.CancelPurchase);
    }

    /// <summary>Buying a character the team holds: its strings filled as it shows, buy and cancel.</summary>
    private static void CharacterPurchaseControls(GuiPage page, Transform content)
    {
        CharacterPurchase purchase = page.GetComponent<CharacterPurchase>();
        page.m_onShow.AddListener(purchase.RefreshTextFields);
        DialogButton("Buy Character Button", content, purchase.PurchaseCharacter);
        DialogButton("Cancel Character Button", content, purchase.CancelPurchaseCharacter);
    }

    /// <summary>
    /// The daily login bonus: a day item per bonus day (its state's marker and its prize type's
    /// icon shown by its events, its prize's image and text), the day labels and totals the page
    /// sets up as it shows, and the claim button that claims and closes.
    /// </summary>
    private static void DailyLoginBonusControls(GuiPage page, Transform content)
    {
        DailyLoginBonusPage bonus = page.GetComponent<DailyLoginBonusPage>();
        List<Action> labels = new List<Action>();
        for (int day = 1; day <= 7; ++day)
        {
            Transform item = MakeUI("Day " + day, content).transform;
            DailyLoginBonusEvents events = item.gameObject.AddComponent<DailyLoginBonusEvents>();
            events.m_claimDay = day;
            GameObject[] markers = { MakeUI("Claimed", item), MakeUI("Claim Today", item), MakeUI("Locked", item) };
            string[] states = { "m_OnEnableClaimed", "m_OnEnableUnlockedClaim", "m_OnEnableLockedClaim" };
            for (int i = 0; i < markers.Length; ++i)
            {
                GameObject shown = markers[i];
                ((UnityEngine.Events.UnityEvent)Field(events, states[i]).GetValue(events)).AddListener(() => Array.ForEach(markers, marker => marker.SetActive(marker == shown)));
            }
            DailyLoginBonusPrizeEvent prize = item.gameObject.AddComponent<DailyLoginBonusPrizeEvent>();
            prize.m_claimDay = day;
            Set(Set(prize, "m_prizeImage", MakeUI<Image>("Prize Image", item)), "m_prizeDescription", MakeUI<Text>("Prize Description", item));
            foreach (string type in new[] { "Rings", "RedRings", "SpritePack" })
            {
                GameObject icon = MakeUI(type + " Icon", item);
                icon.SetActive(false);
                ((UnityEngine.Events.UnityEvent)Field(prize, "m_OnEnable" + type).GetValue(prize)).AddListener(() => icon.SetActive(true));
            }
            Text label = MakeUI<Text>("Day Label", item), total = MakeUI<Text>("Day Total", item);
            string suffix = day.ToString();
            labels.Add(() => { label.text = (string)Field(bonus, "m_prizeLableDay" + suffix).GetValue(bonus); total.text = Field(bonus, "m_prizeTotalDay" + suffix).GetValue(bonus).ToString(); });
        }
        page.m_onShow.AddListener(bonus.SetAllDailyPrizeTotals);
        page.m_onShow.AddListener(() => labels.ForEach(show => show()));
        DialogButton("Claim Button", content).onClick.AddListener(bonus.ClaimBonuses);
    }

    /// <summary>
    /// The free sprite drop: its buy content (the buy button over its price), shown by the page
    /// while the drop is not ready, hides the open button while it shows; the VIP button (its
    /// interactable set by the page) opens the VIP dialog.
    /// </summary>
    private static void SpriteDropControls(GuiPage page, Transform content)
    {
        SpriteDropScreenController drop = (SpriteDropScreenController)page;
        GameObject buyContent = MakeUI("Buy Content", content);
        PriceHelper(ActionButton("Buy Button", buyContent.transform, drop.OnPressBuyButton).transform, "Cost", Vendor.Constants.SpriteDropProductName);
        GameObject open = ActionButton("Open Button", content, drop.OnPressOpenButton).gameObject;
        MonoBehaviourEvents events = buyContent.AddComponent<MonoBehaviourEvents>();
        ((UnityEngine.Events.UnityEvent)Field(events, "m_onEnable").GetValue(events)).AddListener(() => open.SetActive(false));
        ((UnityEngine.Events.UnityEvent)Field(events, "m_onDisable").GetValue(events)).AddListener(() => open.SetActive(true));
        Set(drop, "m_contentToggle", buyContent);
        Button vip = OpenerButton<OpenDialogPage>("VIP Button", content, DialogPageIdentifier.vip_main).GetComponent<Button>();
        Set(drop, "m_vipModeButton", Set(new PropertyReference { target = vip }, "m_propertyName", "interactable"));
    }

    /// <summary>
    /// The sprite inventory pop-up: its confirmation label (a localised string whose text each
    /// mode's event picks), the sprite's image, level, name, ability and sale price, confirm and cancel.
    /// </summary>
    private static void SpriteInventoryControls(GuiPage page, Transform content)
    {
        DialogSpriteInventory popup = page.GetComponent<DialogSpriteInventory>();
        Lorsalio.Localisation.HLLocalisedString label = MakeUI<Text>("Confirmation Label", content).gameObject.AddComponent<Lorsalio.Localisation.HLLocalisedString>();
        popup.m_spriteConfirmationLabel = new PropertyReference { target = label };
        popup.m_OnEnableSpriteConfirm.AddListener(() => label.StringID = Lorsalio.Localisation.LanguageStringIdentifier.LABEL_SELL_SPRITE);
        popup.m_OnEnableSlotConfirm.AddListener(() => label.StringID = Lorsalio.Localisation.LanguageStringIdentifier.LABEL_BUY_SPRITE_SLOT);
        popup.m_OnEnableRowConfirm.AddListener(() => label.StringID = Lorsalio.Localisation.LanguageStringIdentifier.LABEL_BUY_SLOT);
        popup.m_spriteImage = Set(new PropertyReference { target = MakeUI<Image>("Sprite Image", content) }, "m_propertyName", "sprite");
        Text level = MakeUI<Text>("Sprite Level", content);
        popup.m_spriteLevelContent = Set(new PropertyReference { target = level }, "m_propertyName", "enabled");
        popup.m_spriteLevel = Set(new PropertyReference { target = level }, "m_propertyName", "text");
        popup.m_spriteName = Set(new PropertyReference { target = MakeUI<Text>("Sprite Name", content) }, "m_propertyName", "text");
        popup.m_spriteAbility = Set(new PropertyReference { target = MakeUI<Text>("Sprite Ability", content) }, "m_propertyName", "text");
        popup.m_spriteSalePrice = Set(new PropertyReference { target = MakeUI<Text>("Sprite Sale Price", content) }, "m_propertyName", "text");
        ActionButton("Confirm Sprite Button", content, popup.OnConfirmed);
        DialogButton("Cancel Sprite Button", content);
    }

    /// <summary>
    /// The VIP dialog: its screens set as it shows, the offer (advert) and the VIP's own (bought),
    /// each with the buy buttons (money, red star rings), and close.
    /// </summary>
    private static void VipControls(GuiPage page, Transform content)
    {
        VipMode vip = page.GetComponent<VipMode>();
        page.m_onShow.AddListener(vip.SetScreenState);
        GameObject advert = MakeUI("Advert", content), bought = MakeUI("Bought", content);
        Set(Set(vip, "m_advertTriggers", advert), "m_boughtTriggers", bought);
        foreach (GameObject screen in new[] { advert, bought })
        {
            ActionButton("Buy VIP Button", screen.transform, vip.PurchaseVipModeMoney);
            ActionButton("Buy VIP With Red Star Rings Button", screen.transform, vip.PurchaseVipModeRedStarRings);
        }
        DialogButton("Close VIP Button", content);
    }

    /// <summary>
    /// The ring store page: the two tabs' products (the gold ring pack; VIP and the red star ring
    /// pack), the hidden banner the store copies for each (its click buys, or opens the VIP dialog),
    /// the tab buttons (the ring tab opens as the page shows), and a ring pack's purchase button that
    /// the currency shop confirms.
    /// </summary>
    private static void RingStoreControls(GuiPage page, Transform content)
    {
        RingStore store = page.GetComponent<RingStore>();
        Transform items = MakeUI("Store Items", content).transform;
        Func<string, RingStoreItem> item = id => { RingStoreItem entry = MakeUI<RingStoreItem>(id, items); entry.ProductId = id; return entry; };
        Set(store, "m_storeItems", new[] { item("GoldRingPack") });
        Set(store, "m_storeItemsRedRing", new[] { item(Vendor.Constants.VIPModePaidProductName), item("RedStarRingPack") });
        RectTransform scroll = (RectTransform)MakeUI("Store Scroll", content).transform;
        GameObject banner = MakeUI("Store Banner", scroll);
        RingStoreBanner template = banner.AddComponent<RingStoreBanner>();
        Set(template, "m_colour", Set(new PropertyReference { target = banner.AddComponent<Image>() }, "m_propertyName", "color"));
        Persistent(banner.AddComponent<Button>().onClick, template, "Buy");
        banner.SetActive(false);
        Set(Set(store, "m_storeBannerTemplate", banner), "m_scrollContainer", scroll);
        page.m_onShow.AddListener(store.ShowRingTab);
        ActionButton("Rings Tab", content, store.ShowRingTab);
        ActionButton("Red Star Rings Tab", content, store.ShowRedRingTab);
        SonicDash.Inventory.PurchaseButton pack = Set(MakeUI<SonicDash.Inventory.PurchaseButton>("Ring Pack Button", content), "m_productID", "GoldRingPack");
        pack.gameObject.AddComponent<Button>().onClick.AddListener(() => SonicDash.Inventory.CurrencyShop.Instance.BuyRings(pack));
    }

    /// <summary>A handler named in the event's data (a persistent call), so that a copy of the object calls its own copy of the target.</summary>
    private static void Persistent(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Object target, string method)
    {
        object group = Field(unityEvent, "m_PersistentCalls").GetValue(unityEvent);
        System.Collections.IList calls = (System.Collections.IList)Field(group, "m_Calls").GetValue(group);
        calls.Add(Set(Set(Activator.CreateInstance(calls.GetType().GetGenericArguments()[0], true), "m_Target", target), "m_MethodName", method));
    }
}
