/*
 * Describes one sellable product as a scene component: its price in gold rings, in red star rings
 * or in the app store, and the inventory items and amounts it grants. Vendor collects these
 * components, reads their prices through CalculateCost, grants InventoryItems, and uses
 * ContainsItems and GetQuantityOfItem to choose a top-up product when funds run short.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(ABTesting))]
public class VendorProduct : MonoBehaviour
{
    public enum ProductType
    {
        InGame,
        InAppPurchase
    }

	[Serializable]
	public class ProductItem
	{
		[SerializeField]
		private string m_inventoryId;

		[SerializeField]
		private int m_quantity;
        
		public string InventoryId { get { return m_inventoryId; } }
		public int Quantity { get { return m_quantity; } }
	}

	[Serializable]
	public class ProductCost
	{
		public enum Type
		{
			GoldRings,
			RedStarRings
		}

		[SerializeField]
		public Type m_type;

		[SerializeField]
		public int m_cost;
	}

    [SerializeField] private ProductType m_productType;
    [SerializeField] private ProductItem[] m_items;
    /// <summary>
    /// Alternative prices for in-game products, chosen by PurchaseContext.PurchaseIndex.
    /// </summary>
    [SerializeField] private ProductCost[] m_cost;
    [SerializeField] private bool m_considerWhenShortOfFunds;
    [SerializeField] private string m_id = string.Empty;
    [SerializeField] private string m_appStoreId = string.Empty;

    public string ProductID { get { return m_id; } }
    public string AppStoreID { get { return m_appStoreId; } }

    public ProductType PurchaseType { get { return m_productType; } }
    public ProductItem[] InventoryItems { get { return m_items; } }
    public bool ConsiderWhenShortOfFunds { get { return m_considerWhenShortOfFunds; } }

    public void CalculateCost(Vendor.PurchaseContext context, out int cost, out VendorProduct.ProductCost.Type type)
	{
		// First figure out cost at the purchase index
		CalculateCost(context.PurchaseIndex, out cost, out type);

		// Now apply price mult if there is any
		if (context.PriceMultiplier != 1.0f)
		{
			// Rounds up so a multiplied price never drops a fraction; for example, 75 × 1.1 = 82.5
			// becomes 83.
			cost = Mathf.CeilToInt(cost * context.PriceMultiplier);
		}
	}
    public void CalculateCost(int productindex, out int cost, out VendorProduct.ProductCost.Type type)
	{
        var cinfo = m_cost[productindex];
        cost = cinfo.m_cost;
        type = cinfo.m_type;
	}

    /// <summary>
    /// True if any single item entry has this ID and at least the amount; amounts across several
    /// entries with the same ID are not summed.
    /// </summary>
    public bool ContainsItems(string inventoryID, int quantity)
    {
        for (int i = 0; i < InventoryItems.Length; ++i)
        {
            var item = InventoryItems[i];
            if (item.InventoryId == inventoryID && item.Quantity >= quantity)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the amount of the first entry with this ID, or 0 if there is none.
    /// </summary>
    public int GetQuantityOfItem(string inventoryID)
    {
        for (int i = 0; i < InventoryItems.Length; ++i)
        {
            var item = InventoryItems[i];
            if (item.InventoryId == inventoryID)
            {
                return item.Quantity;
            }
        }

        return 0;
    }

    public bool GetSupportsProductCostIndex(int index)
    {
		return index < m_cost.Length;
    }
    public int GetCostIndexCount()
    {
		return m_cost.Length;
    }

	public bool IsAppStoreProduct() { return m_productType == ProductType.InAppPurchase; }

	/// <summary>
	/// App store products return the store's price string. In-game products return the cost number
	/// at the index, or an empty string when the index is out of range.
	/// </summary>
	public string GetFormattedCost(int index = 0)
    {
		if ( IsAppStoreProduct() )
		{
			return Lorsalio.Store.GetProductCost( AppStoreID );
		}
		else
		{
			if (index >= 0 && index < m_cost.Length)
			{
				return m_cost[index].m_cost.ToString();
			}
		}

		return string.Empty;
	}
    
    /// <summary>
    /// The arrays are new, but Array.Copy copies references to ProductCost and ProductItem objects,
    /// so both products share the same elements.
    /// </summary>
    public void CopyFromProduct(VendorProduct prod)
    {
        m_id = prod.ProductID;
        m_productType = prod.PurchaseType;
        m_appStoreId = prod.AppStoreID;
        m_considerWhenShortOfFunds = prod.ConsiderWhenShortOfFunds;

        m_cost = new ProductCost[prod.m_cost.Length];
        Array.Copy(prod.m_cost, m_cost, m_cost.Length);

        m_items = new ProductItem[prod.m_items.Length];
        Array.Copy(prod.m_items, m_items, m_items.Length);
    }
}
