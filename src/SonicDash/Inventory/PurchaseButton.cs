/*
 * Ties a UI button to a vendor product ID set in the inspector. Each read of Rings or RedRings
 * asks the Vendor how many gold or red star rings that product grants, and both return 0 when the
 * Vendor has no such product.
 */
using SonicDash.Inventory;
using SonicDash.UI;
using UnityEngine;
using Lorsalio;
using Lorsalio.Localisation;

namespace SonicDash.Inventory
{
	public class PurchaseButton : MonoBehaviour
	{
		public string ProductID 
		{
			get
			{
				return m_productID;
			}
			private set
			{
				m_productID = value;
			}
		}

		[SerializeField] private string m_productID;

		public int RedRings
		{
			get
			{
				return GetProductItemQuantity(ProductID, "RedStarRings");
			}
			// The setter discards the value, so reads always come from the product.
			set
			{
			}
		}

		public int Rings
		{
			get
			{
				return GetProductItemQuantity(ProductID, "GoldRings");
			}
			set
			{
			}
		}

		private int GetProductItemQuantity(string productID, string itemID)
		{
			VendorProduct product = Vendor.Instance.GetProduct(productID);
			if(product == null)
			{
				return 0;
			}
			else
			{
				return product.GetQuantityOfItem(itemID);
			}
		}
	}
}
