/*
 * Controls the sprite drop screen, where the player buys or opens a box that awards a sprite.
 * While this is the current page, Update refreshes the normal and VIP countdown strings, shows or
 * hides content by drop readiness, sets the VIP button and watches the purchase index so prices
 * follow it. Buying and opening both finish in PurchaseCallback, which on success queues the
 * sprite drop dialog and sets up the next drop with the writer it was given.
 */
namespace SonicDash.UI{
    using Lorsalio;
    using Lorsalio.Localisation;
    using SonicDash.Vip;
    using System;
    using UnityEngine;
    using UnityEngine.Events;

    public class SpriteDropScreenController : MenuPage
    {
        private bool m_WantDurableFTUESprite;
        private bool m_WantConsumeableFTUESprite;

        private int m_CurrentPurchaseIndex;

        /// <summary>
        /// Placeholder text shown until Update first runs while this page is current.
        /// </summary>
        private string m_nextSpriteTimeString = "99h 99m 99s";
        public string NextSpriteTimeString { get { return m_nextSpriteTimeString; } private set { } }

        private string m_nextSpriteTimeStringVip = "99h 99m 99s";
        public string NextSpriteTimeStringVip { get { return m_nextSpriteTimeStringVip; } private set { } }
        [SerializeField] private GameObject m_contentToggle;

        public bool WantDurableFTUESprite  { get{ return m_WantDurableFTUESprite; } private set { m_WantDurableFTUESprite = value; } }
        public bool WantConsumeableFTUESprite { get { return m_WantConsumeableFTUESprite; } private set { m_WantConsumeableFTUESprite = value; } }
        public int CurrentPurchaseIndex { get { return m_CurrentPurchaseIndex; } private set { } }

        /// <summary>
        /// True when there is no VipManager or the player is not VIP.
        /// </summary>
        public bool ShowVipTimer
        {
            get
            {
                if (MonoSingleton<VipManager>.Instance != null)
                {
                    return !MonoSingleton<VipManager>.Instance.IsVip;
                }

                return true;
            }
            set { }
        }

        [SerializeField] private PropertyReference m_vipModeButton;

        public override void Show()
        {
            base.Show();

            // The untrusted-time warning is skipped while the tutorial is active.
            if (!MonoSingleton<SpriteDropManager>.Instance.IsTimeTrusted() && !MonoSingleton<SonicDash.FTUE.FTUEManager>.Instance.IsFTUEActive())
            {
                WarnAboutUntrustedTime();
            }

            // Updates the price fields on entry. Update only catches later changes.
            UpdateCurrentPurchaseIndex(MonoSingleton<SpriteDropManager>.Instance.GetCurrentPurchaseIndex());
        }

        public void DialogGeneralInformationConfirm()
        {
            // Get the previous page and open it
            OpenPreviousMenuPage previousPage = FindObjectOfType<OpenPreviousMenuPage>();

            // If no OpenPreviousMenuPage exists in the scene, confirming does nothing more here.
            if (previousPage != null)
            {
                previousPage.OpenPage();
            }

        }

        public void WarnAboutUntrustedTime()
        {
            DialogGeneralInformation.DisplayProperties properties = new DialogGeneralInformation.DisplayProperties();

            properties.m_confirmationCallback = DialogGeneralInformationConfirm;
            properties.m_titleID = LanguageStringIdentifier.TRUSTED_TIME_TITLE;
            properties.m_informationLabelID = LanguageStringIdentifier.TRUSTED_TIME_INFO;
            properties.m_confirmationLabelID = LanguageStringIdentifier.LABEL_TIME_EXPIRED;
            properties.m_negativeButtonLabelID = LanguageStringIdentifier.ACTION_OK;
            properties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
            // With the negative and close buttons off, the player confirms, which runs
            // DialogGeneralInformationConfirm.
            properties.m_negativeButtonEnabled = false;
            properties.m_closeButtonEnabled = false;

            DialogGeneralInformationHelper.OpenDialogGeneralInformation(properties, false);
        }

        private void Update()
        {
            if ((MenuSystem.Instance.CurrentPage == this) && (MonoSingleton<SpriteDropManager>.Instance != null))
            {
                TimeSpan timeUntilSpriteDrop = MonoSingleton<SpriteDropManager>.Instance.GetTimeUntilNextSpriteDrop();
                // Each part is padded to two digits, so 3 h 5 min 9 s becomes 03, 05 and 09.
                m_nextSpriteTimeString = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPRITE_COUNTDOWN), timeUntilSpriteDrop.Hours.ToString("00"), timeUntilSpriteDrop.Minutes.ToString("00"), timeUntilSpriteDrop.Seconds.ToString("00"));

                // The VIP countdown is the same time minus the VIP reduction, so 3 h left with a 1
                // h reduction shows 02 h. At or below zero, the ready label replaces the
                // countdown.
                timeUntilSpriteDrop = timeUntilSpriteDrop - MonoSingleton<SpriteDropManager>.Instance.VipTimeReduction;
                if (timeUntilSpriteDrop <= TimeSpan.Zero)
                {
                    m_nextSpriteTimeStringVip = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPRITE_READY);
                }
                else
                {
                    m_nextSpriteTimeStringVip = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPRITE_COUNTDOWN), timeUntilSpriteDrop.Hours.ToString("00"), timeUntilSpriteDrop.Minutes.ToString("00"), timeUntilSpriteDrop.Seconds.ToString("00"));
                }

                if (m_contentToggle != null)
                {
                    // The content object is hidden once a drop is ready.
                    m_contentToggle.SetActive(!MonoSingleton<SpriteDropManager>.Instance.IsSpriteDropReady());
                }

                if(m_vipModeButton != null)
                {
                    // The VIP mode button is shown only to players who are not VIP.
                    if (MonoSingleton<VipManager>.Instance.IsVip)
                    {
                        m_vipModeButton.Set(false);
                    }
                    else
                    {
                        m_vipModeButton.Set(true);
                    }
                }

                int purchaseIndex = MonoSingleton<SpriteDropManager>.Instance.GetCurrentPurchaseIndex();
                // Checked every frame; the price helper is refreshed only when the index changes.
                if (purchaseIndex != m_CurrentPurchaseIndex)
                {
                    UpdateCurrentPurchaseIndex(purchaseIndex);
                }
            }
        }

        void UpdateCurrentPurchaseIndex(int purchaseIndex)
        {
            m_CurrentPurchaseIndex = purchaseIndex;

            // Update any cost UI controls to be relevant to the new purchase index
            ProductPriceHelper priceHelper = GetComponentInChildren<ProductPriceHelper>();
            // Unity's object test is false when there is no ProductPriceHelper child, and then
            // only the index is stored.
            if (priceHelper)
            {
                priceHelper.RefreshFields();
            }
        }

        #region UI Actions

        void SetupSpriteDialog(bool ftueSprite = false)
        {
            SpriteDropDialog dialog = FindObjectOfType<SpriteDropDialog>();
            dialog.SpriteWon = MonoSingleton<SpriteDropManager>.Instance.AwardedSprite;
            // The dialog is flagged as awarding a tutorial sprite when either FTUE flag is set.
            dialog.AwardingFTUESprite = ftueSprite;
        }

        bool PurchaseCallback(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            if (success)
            {
                // Order on success: set up the dialog, fire the open-box event, queue the dialog
                // after the current page, then set up the next drop with the same writer.
                SetupSpriteDialog(m_WantDurableFTUESprite || m_WantConsumeableFTUESprite);

                // Invoke unity events
                m_onOpenBox.Invoke();

                DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.sprite_drop_dialog);

                MonoSingleton<SpriteDropManager>.Instance.SetupNewSpriteDrop(writer);
            }

            // Returns true whether or not the purchase succeeded; a failure only skips the award
            // steps.
            return true;
        }

        /// <summary>
        /// This handler attached to the button press in the layout.
        /// </summary>
        public void OnPressBuyButton()
        {
            Vendor.PurchaseContext context = new Vendor.PurchaseContext("SpriteDrop");
            context.PromptWhenShortOfFunds = true;
            context.PurchaseIndex = MonoSingleton<SpriteDropManager>.Instance.GetCurrentPurchaseIndex();

            // The tutorial drop is set up before Metadata is read below, so the context takes
            // AwardedSprite after that setup.
            if (m_WantDurableFTUESprite || m_WantConsumeableFTUESprite)
            {
                MonoSingleton<SpriteDropManager>.Instance.SetupFTUESpriteDrop(m_WantDurableFTUESprite);
            }

            context.Metadata = MonoSingleton<SpriteDropManager>.Instance.AwardedSprite;

            MonoSingleton<Vendor>.Instance.AttemptPurchase(context, PurchaseCallback);
        }

        [SerializeField]
        UnityEvent m_onOpenBox = new UnityEvent();

        public void OnPressOpenButton()
        {
            // Award the content as though it were a free purchase
            if (m_WantDurableFTUESprite || m_WantConsumeableFTUESprite)
            {
                MonoSingleton<SpriteDropManager>.Instance.SetupFTUESpriteDrop(m_WantDurableFTUESprite);
            }

            // The writer is disposed when this block ends, after RewardContent returns.
            using (PlayerStateWriter writer = new PlayerStateWriter("SpriteDropOnPressOpenButton"))
            {
                Vendor.RewardContext context = new Vendor.RewardContext("SpriteDrop");
                context.Metadata = MonoSingleton<SpriteDropManager>.Instance.AwardedSprite;
                MonoSingleton<Vendor>.Instance.RewardContent(context, writer, PurchaseCallback, "SpriteDrop");
            }
        }
        #endregion
    }
}
