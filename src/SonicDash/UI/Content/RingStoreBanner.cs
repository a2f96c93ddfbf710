/*
 * Holds the display data for one store banner, which Setup fills from a store item, the Vendor's
 * product record and localized strings. A buy press goes either to the VIP page or to a Vendor
 * purchase. VIP state is read from VipManager and PlayerState each time the VIP properties are
 * read, not stored by Setup.
 */
using Lorsalio.Localisation;
using SonicDash.Vip;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
    public class RingStoreBanner : MonoBehaviour
    {
        [SerializeField]
        private PropertyReference m_colour;

        public PropertyReference Colour { get { return m_colour; } }

        public string ProductId { get; private set; }
        public string ProductName { get; private set; }
        public string ProductDescription { get; private set; }
        public bool IsRedRingPurchase { get; private set; }
        public string PurchaseCostString { get; private set; }
        public Sprite BannerImage { get; private set; }

        public bool IsVipBanner
        {
            get
            {
                // True only for the two VIP product ids while the player currently has VIP.
                return (IsVipProduct && MonoSingleton<VipManager>.Instance.IsVip);
            }
            private set
            {

            }
        }

        public bool IsVipProduct
        {
            get
            {
                return ProductId == "VIPModePaid" || ProductId == "VIPModePaidFirstTime";
            }
            private set
            {

            }
        }

        public string VipTimeRemaining
        {
            get
            {
                if (MonoSingleton<VipManager>.Instance != null && MonoSingleton<VipManager>.Instance.IsVip)
                {
                    // Expiry is the subscription date plus the duration in hours, and only whole
                    // days are reported, so 4 days 12 hours left gives "4".
                    DateTime expirationDate = PlayerState.Instance.VipSubscriptionDate.AddHours(PlayerState.Instance.VipDurationHours);
                    TimeSpan timespan = expirationDate - DateTime.Now;
                    return timespan.Days.ToString();
                }
                else
                {
                    return "0";
                }
            }
            private set
            {

            }
        }


        public void Setup(RingStoreItem item)
        {
            ProductId = item.ProductId;

            BannerImage = item.ProductImage;

            VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(ProductId);

            PurchaseCostString = product.GetFormattedCost(0);
            // Any product the Vendor does not mark as an app store product counts as a red ring
            // purchase.
            IsRedRingPurchase = !product.IsAppStoreProduct();

            // The item's description key supplies the localized banner name. The description text
            // itself is built below from the bundle contents.
            ProductName = HLLanguage.Strings.GetString(item.ProductDescription);

            int gold = product.GetQuantityOfItem("GoldRings");
            int rsr = product.GetQuantityOfItem("RedStarRings");

            // The template follows which currencies the bundle grants. For example, 500 gold and
            // no red star rings picks the gold template with 500. When both are positive the mixed
            // template gets red star rings first, then gold. When neither is positive the generic
            // text is used.
            if (gold > 0 && rsr == 0)
            {
                ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_GOLD), gold);
            }
            else if (gold == 0 && rsr > 0)
            {
                ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_RSR), rsr);
            }
            else if (gold > 0 && rsr > 0)
            {
                ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_MIXED), rsr, gold);
            }
            else
            {
                ProductDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_GENERIC);
            }
        }

        public void Buy()
        {
            if (IsVipProduct)
            {
                // VIP products are not bought here; the press opens the VIP page instead.
                DialogSystem.Instance.ShowPage(DialogPageIdentifier.vip_main);
            }
            else
            {
                MonoSingleton<Vendor>.Instance.AttemptPurchase(ProductId, 0, true, null);
            }
        }
    }
}
