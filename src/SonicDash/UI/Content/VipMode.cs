/*
 * Drives the VIP screen: SetScreenState picks the advert or the bought group from VipManager.IsVip
 * and rebuilds the benefit and price strings that the read-only properties expose. Two purchase
 * paths, money and red star rings, both go through Vendor.AttemptPurchase with the same callback.
 * On success the callback fires the completion event, counts the purchase in player state and
 * calls SetScreenState again, so the screen switches to the bought view.
 */
using UnityEngine;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Inventory;
using SonicDash.Vip;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Content adapter to control the state of the VIP mode screens
    /// </summary>
    public class VipMode : MonoBehaviour
    {
        /// <summary>
        /// Initial text returned by the properties until SetScreenState replaces it.
        /// </summary>
        private string m_vipBenefits   = "VIP Benefit Text Top";
        private string m_vipBenefit1     = "VIP Benefit Text 1";
        private string m_vipBenefit2   = "VIP Benefit Text 2";
        private string m_priceMoney         = "$X.XX"; 
        private string m_priceRedStarRings  = "9999";

        [SerializeField] private GameObject m_advertTriggers;
        [SerializeField] private GameObject m_boughtTriggers;
        [SerializeField] private ProductPriceHelper m_priceHelper;
        [SerializeField] private UnityEngine.Events.UnityEvent m_onPurchaseComplete;

        /// <summary>
        /// Formatted into PriceRedStarRings; for example, 500 becomes "500".
        /// </summary>
        [SerializeField]
        int m_vipModePriceRedStarRings = 500;

        //------------------------------------------------------------------------------------
        // PUBLICLY ACCESSIBLE PROPERTIES 
        //------------------------------------------------------------------------------------
        public string VipBenefits { get { return m_vipBenefits;  } private set { } }
        /// <summary>
        /// Setters are empty, so these values change only through SetScreenState.
        /// </summary>
        public string VipBenefit1   { get { return m_vipBenefit1;    } private set { } }
        public string VipBenefit2 { get { return m_vipBenefit2;  } private set { } }
        public string PriceMoney        { get { return m_priceMoney;        } private set { } }
        public string PriceRedStarRings { get { return m_priceRedStarRings; } private set { } }

        public string PurchaseProductName
        {
            get
            {
                // Zero past VIP purchases selects the first-time product; a missing PlayerState
                // falls through to the regular one.
                if (PlayerState.Instance != null && PlayerState.Instance.VipPurchases == 0)
                {
                    return "VIPModePaidFirstTime";
                }

                return "VIPModePaid";
            }
            private set { }
        }
        

        //------------------------------------------------------------------------------------
        // PUBLIC METHODS 
        //------------------------------------------------------------------------------------
        /// <summary>
        /// This function determines which of the screens needs to be active, the advert or the purchased one,
        /// and sets up the benefit and price strings.
        /// </summary>
        public void SetScreenState()
        {
            // Without a VipManager, neither group is toggled and the benefit strings keep their
            // earlier text, but the prices below are still set.
            if (MonoSingleton<VipManager>.Instance != null)
            {
                if (MonoSingleton<VipManager>.Instance.IsVip)
                {
                    if (m_advertTriggers != null)
                    {
                        m_advertTriggers.SetActive(false);
                    }

                    if (m_boughtTriggers != null)
                    {
                        m_boughtTriggers.SetActive(true);
                    }
                }
                else
                {
                    if (m_advertTriggers != null)
                    {
                        m_advertTriggers.SetActive(true);
                    }

                    if (m_boughtTriggers != null)
                    {
                        m_boughtTriggers.SetActive(false);
                    }
                }

                m_vipBenefits = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.HINT_VIP_BENEFITS),
                    MonoSingleton<VipManager>.Instance.SubscriptionDays);

                // VipRefreshTime is converted from seconds to hours; for example, 7200 gives 2.
                const float cSECONDS_PER_HOUR = 3600.0f;

                // Set up the strings
                m_vipBenefit1 = string.Format(HLLanguage.Strings.GetString(
                    LanguageStringIdentifier.LABEL_VIP_BENEFIT_01),
                    MonoSingleton<SpriteDropManager>.Instance.VipRefreshTime / cSECONDS_PER_HOUR);

                // Benefit 2 is rebuilt only while a TicketManager exists, although its value comes
                // from VipManager.
                if (MonoSingleton<TicketManager>.Instance != null)
                {
                    m_vipBenefit2 = string.Format(HLLanguage.Strings.GetString(
                    LanguageStringIdentifier.LABEL_VIP_BENEFIT_02),
                    MonoSingleton<VipManager>.Instance.VipTicketCapIncreaseValue);
                }

                if (m_priceHelper != null)
                {
                    m_priceHelper.RefreshFields();
                }
            }

            m_priceMoney = "$4.99";
            m_priceRedStarRings = m_vipModePriceRedStarRings.ToString();
        }

        public void PurchaseVipModeMoney()
        {
            // The product name is read at call time, so it reflects the purchase count at that
            // moment.
            MonoSingleton<Vendor>.Instance.AttemptPurchase(PurchaseProductName, 0, true, PurchaseVipModeCallback);
        }

        bool PurchaseVipModeCallback(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            if (success)
            {
                if (m_onPurchaseComplete!= null)
                {
                    m_onPurchaseComplete.Invoke();    
                }
                
                // Incrementing here makes later money purchases use the regular product name; the
                // completion event runs before it.
                writer.PlayerState.IncrementVipPurchases();
                SetScreenState();
            }

            // Returns true whether or not the purchase succeeded.
            return true;
        }

        public void PurchaseVipModeRedStarRings()
        {
            // Shares the money path's callback, so a red star ring purchase also counts toward
            // VipPurchases.
            MonoSingleton<Vendor>.Instance.AttemptPurchase("VIPModeRSR", 0, true, PurchaseVipModeCallback);
        }

    } // class
}
