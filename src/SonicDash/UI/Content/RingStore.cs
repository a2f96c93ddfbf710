/*
 * Builds the ring store list by cloning a banner template once per store item, stacking the clones
 * vertically and darkening alternate rows. ShowRingTab and ShowRedRingTab each pass one of two
 * serialized item arrays to PopulateList. PopulateList first removes the clones from the previous
 * call, so switching tabs replaces the list rather than adding to it.
 */
namespace SonicDash.UI.Content
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Vip;

    public class RingStore : MonoBehaviour
    {
        [SerializeField] private GameObject m_storeBannerTemplate;
        [SerializeField] private RectTransform m_scrollContainer;

        [SerializeField] private RingStoreItem[] m_storeItems;
        [SerializeField] private RingStoreItem[] m_storeItemsRedRing;

        [SerializeField] private float m_initialBannerY;
        [SerializeField] private float m_bannerGap = 50;

        [SerializeField] private Color m_darkColour = Color.black;

        /// <summary>
        /// Holds only the clones made by PopulateList. The template is never added, so
        /// RemoveBanners leaves it in place.
        /// </summary>
        private List<GameObject> m_banners = new List<GameObject>();

        public void RemoveBanners()
        {
            for (int i = 0; i < m_banners.Count; ++i)
            {
                Destroy(m_banners[i]);
            }

            // Unity's Destroy takes effect at the end of the frame, but the list is cleared at
            // once so the next PopulateList starts from an empty record.
            m_banners.Clear();
        }

        public void ShowRingTab()
        {
            PopulateList(m_storeItems);
        }

        public void ShowRedRingTab()
        {
            PopulateList(m_storeItemsRedRing);
        }

        private void PopulateList(RingStoreItem[] products)
        {
            RemoveBanners();

            // setup top banners
            float y = m_initialBannerY;

            for (int i = 0; i < products.Length; ++i)
            {
                var productInfo = products[i];

                // Set payment product id
                if ((productInfo.ProductId == "VIPModePaid") && (PlayerState.Instance != null) && (PlayerState.Instance.VipPurchases == 0))
                {
                    // While the player has no VIP purchases, a paid VIP item is given its
                    // first-time id, and the banner is set up with that id.
                    productInfo.ProductId = "VIPModePaidFirstTime";
                }

                var go = Instantiate(m_storeBannerTemplate) as GameObject;
                go.transform.SetParent(m_storeBannerTemplate.transform.parent, false);

                var rt = go.transform as RectTransform;
                rt.anchoredPosition = new Vector2(0, y);
                rt.localScale = new Vector3(1, 1, 1);

                var banner = go.GetComponent<RingStoreBanner>();
                banner.Setup(productInfo);

                // Odd rows (1, 3, 5...) get the dark colour, giving alternating stripes.
                if ((i & 1) != 0)
                {
                    banner.Colour.Set(m_darkColour);
                }

                go.SetActive(true);

                y += m_bannerGap;

                m_banners.Add(go);
            }

            if (m_scrollContainer != null)
            {
                // Height is the absolute value of rows times gap plus the start offset. For
                // example, four banners with a gap of 50 and an initial Y of -20 give |200 - 20| =
                // 180.
                m_scrollContainer.sizeDelta = new Vector2(m_scrollContainer.sizeDelta.x, Mathf.Abs((m_banners.Count * m_bannerGap) + m_initialBannerY));
            }
        }
    }
}
