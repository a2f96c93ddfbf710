/*
 * Each RefreshFields call looks the product up again by ID and writes its formatted cost into the
 * bound property. Carousel.UpdatePurchaseStatus calls it on every helper inside its elements.
 */
using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Shows the formatted cost of a vendor product in a bound property.
    /// </summary>
    public class ProductPriceHelper : MonoBehaviour
    {
        [SerializeField]
        private string m_productID = string.Empty;

        [SerializeField]
        private int m_costIndex = 0;

        [SerializeField]
        private PropertyReference m_price = new PropertyReference();

        public string ProductID
        {
            get { return m_productID; }
            set { m_productID = value; }
        }

        public void RefreshFields()
        {
            // If there is no vendor or no matching product, nothing is written and the last shown
            // price stays.
            VendorProduct product = Vendor.Instance != null ? Vendor.Instance.GetProduct(m_productID) : null;
            if (product != null)
            {
                m_price.Set(product.GetFormattedCost(m_costIndex));
            }
        }
    }
}
