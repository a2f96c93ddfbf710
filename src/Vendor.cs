/*
 * Sells and grants products described by the VendorProduct components found in the scene, and
 * reports each outcome through an OnPurchaseComplete callback. A purchase context goes through
 * AttemptPurchase, waits for loading, then pays by rewarded ad, by gold or red star rings, or by
 * an app store payment. Successful paths end in ProvideContent, which adds each product item to
 * the player state through a PlayerStateWriter and then calls the callback. A store payment is
 * tracked by one pending IAPRecord whose random identifier is matched when the ProvideContent
 * event arrives; the record is dropped on PaymentFailed or when its timer runs out in Update.
 * Rewards skip payment and go through RewardContent with a writer supplied by the caller.
 */
using Lorsalio;
using Lorsalio.Localisation;
using Newtonsoft.Json;
using SonicDash;
using SonicDash.Analytics;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.UI;
using SonicDash.Vip;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Vendor : MonoSingleton<Vendor>
{
   	/// <summary>
   	/// Describes what is being bought or granted; Quantity starts at 1 and multiplies every item
   	/// amount in ProvideContent.
   	/// </summary>
   	public abstract class VendorContext
    {
        public VendorContext(string productID)
        {
            ProductID = productID;
            Quantity = 1;
        }

        public abstract ProvideContentSource Source { get; }

        public string ProductID { get; private set; }
        public int Quantity
        {
            get;
            set;
        }
        /// <summary>
        /// ProvideContent casts a non-null value to SpriteInstance and grants that sprite instead
        /// of rolling one; afterwards it holds the sprite actually granted, so the callback can
        /// read it.
        /// </summary>
        public object Metadata
        {
            get;
            set;
        }
    }
    /// <summary>
    /// The defaults describe a single full-price purchase at the first cost entry, paid with
    /// currency or through the store, that prompts for a top-up when funds are short.
    /// </summary>
    public class PurchaseContext : VendorContext
    {
        public PurchaseContext(string productID) : base(productID)
        {
            Quantity = 1;
            PromptWhenShortOfFunds = true;
            PurchaseIndex = 0;
            PriceMultiplier = 1.0f;
            IsAutoSuggestedPurchase = false;
            Metadata = null;
            PayWithIncentivisedAd = false;
        }

        /// <summary>
        /// When true and the balance is below the cost, PromptForExtraFunds is given the
        /// difference.
        /// </summary>
        public bool PromptWhenShortOfFunds
        {
            get;
            set;
        }
        /// <summary>
        /// Indexes the product's cost list in VendorProduct.CalculateCost; an index past the end
        /// makes the array access throw.
        /// </summary>
        public int PurchaseIndex
        {
            get;
            set;
        }
        /// <summary>
        /// Scales the base cost, which is then rounded up; 1.0 leaves the cost as it is.
        /// </summary>
        public float PriceMultiplier
        {
            get;
            set;
        }
        /// <summary>
        /// Read only for the completed in-app purchase telemetry.
        /// </summary>
        public bool IsAutoSuggestedPurchase
        {
            get;
            set;
        }
        /// <summary>
        /// Sends AttemptPurchaseCoroutine down the rewarded ad path, which always grants a quantity
        /// of 1 whatever Quantity holds.
        /// </summary>
        public bool PayWithIncentivisedAd
        {
            get;
            set;
        }
        public override ProvideContentSource Source { get { return ProvideContentSource.Purchase; } }
    }
    /// <summary>
    /// Used by RewardContent; its Reward source makes granted red star rings count as free ones.
    /// </summary>
    public class RewardContext : VendorContext
    {
        public RewardContext(string productID) : base(productID)
        {
        }
        public override ProvideContentSource Source { get { return ProvideContentSource.Reward; } }
    }

    /// <summary>
    /// The item-name constants are compared with ProductItem.InventoryId, and product names such as
    /// DurableSpriteProductName with ProductID, inside ProvideContent.
    /// </summary>
    public class Constants
    {
        public const string GoldRingProductName = "GoldRing";
        public const string RedStarRingProductName = "RedStarRing";
        public const string SpriteProductName = "Sprite";
        public const string SpriteDropProductName = "SpriteDrop";

        public const string VIPModeRSRProductName = "VIPModeRSR";
        public const string VIPModePrizeProductName = "VIPModePrize";
        public const string VIPModePrizeProductName2 = "VIPModePrize2";
        public const string VIPModePaidProductName = "VIPModePaid";
        public const string VIPModePaidFirstTimeProductName = "VIPModePaidFirstTime";

        public const string SpriteUpgradeProductName = "SpriteUpgrade";
        public const string SpriteInventorySlotProductName = "SpriteInventorySlot";
        public const string SpriteInventoryRowProductName = "SpriteInventoryRow";
        public const string TicketProductName = "Ticket";

        public const string BronzeBoxProductName = "BronzeBox";
        public const string SilverBoxProductName = "SilverBox";
        public const string GoldBoxProductName = "GoldBox";
        public const string PlatinumBoxProductName = "PlatinumBox";

        public const string BronzeBoxNoXpProductName = "BronzeBoxnoXP";
        public const string SilverBoxNoXpProductName = "SilverBoxnoXP";
        public const string GoldBoxNoXpProductName = "GoldBoxnoXP";
        public const string PlatinumBoxNoXpProductName = "PlatinumBoxnoXP";
        public const string SpriteBoxProductName = "PlatinumBoxnoXP";

        public const string XPProductName = "XP";
        public const string DurableSpriteProductName = "DurableSprite";
        public const string ConsumeableProductName = "ConsumeableSprite";
        public const string CharacterUpgradeName = "CharacterUpgrade";
        public const string CharacterSonicName = "CharacterSonic";
        public const string CharacterSticksName = "CharacterSticks";
        public const string CharacterTailsName = "CharacterTails";
        public const string CharacterAmyName = "CharacterAmy";
        public const string CharacterKnucklesName = "CharacterKnuckles";

        public const string ReviveProductName = "Revive";

        /// <summary>
        /// These two names equal the ProductCost.Type enum names, so the ToString checks in
        /// ProvideContent and the shortfall lookup by these names refer to the same items.
        /// </summary>
        public const string GoldRingsItemName = "GoldRings";
        public const string RedStarRingsItemName = "RedStarRings";
        public const string SpriteItemName = "Sprite";
        public const string VIPModeItemName = "VIPMode";
        public const string TicketsItemName = "Tickets";
        public const string PrizeBoxItemName = "PrizeBox";
        public const string XPItemName = "XP";
    }

    public const string ProductResourcesPath = "Assets/Dash Assets/Products/";

    /// <summary>
    /// On failure the writer is null; on success it is open only for the duration of the call. For
    /// ring and red star ring purchases, the returned value decides whether the cost is taken.
    /// </summary>
    public delegate bool OnPurchaseComplete(bool success, PlayerStateWriter writer, VendorContext context);

	// The maximum amount of time to hold up purchases waiting for a callback from the store, if we don't get a callback in this time, the system will reset and other purchases can come through
	[SerializeField]
	private float m_maxTimeToHonourChainPurchasesAndBlock = 10f;

    /// <summary>
    /// Keyed by ProductID and filled by Load.
    /// </summary>
    private Dictionary<string, VendorProduct> m_products = new Dictionary<string, VendorProduct>();

    private bool m_loaded = false;
    /// <summary>
    /// Found in the scene on the first shortfall prompt and reused afterwards.
    /// </summary>
    private CurrencyShortfallDialog m_currencyShortfallDialog = null;

    /// <summary>
    /// The single store payment awaiting a result, or null when none is pending; Update,
    /// Event_ProvideContent and Event_PaymentFailed clear it.
    /// </summary>
    private IAPRecord m_currentIAPPurchase;

	private void Start()
	{
		// Registers interest in the two store events, handled by Event_ProvideContent and
		// Event_PaymentFailed.
		HLEventDispatch.RegisterInterest("ProvideContent", this);
		HLEventDispatch.RegisterInterest("PaymentFailed", this);

		Load();
	}

    /// <summary>
    /// Collects every VendorProduct in the scene. A repeated ProductID makes Dictionary.Add throw,
    /// so m_loaded would stay false and queued purchases would keep waiting.
    /// </summary>
    private void Load()
    {
        m_loaded = false;
        var products = FindObjectsOfType<VendorProduct>();
        for (int p = 0; p < products.Length; ++p)
        {
            var product = products[p];
            if (product.IsAppStoreProduct())
            {
                Lorsalio.Store.GetProductState(products[p].AppStoreID);
            }

            m_products.Add(product.ProductID, product);
        }

        m_loaded = true;
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public VendorProduct GetProduct(string id)
    {
        VendorProduct product;
        if (m_products.TryGetValue(id, out product))
        {
            return product;
        }
        return null;
    }

    /// <summary>
    /// Linear scan that returns the first product with that store ID, or null if none matches.
    /// </summary>
    public VendorProduct GetProductFromAppStoreID(string appStoreID)
    {
        foreach (var pair in m_products)
        {
            if (pair.Value.AppStoreID == appStoreID)
            {
                return pair.Value;
            }
        }
        return null;
    }

    public bool CanPurchaseWithIncentivisedAd()
    {
        // True only when a rewarded ad is ready to show.
        return Lorsalio.Ads.IsRewardedReady();
    }

	private void Update()
	{        
		// Counts the pending store payment down in real frame time; with the default 10 seconds,
		// the record expires about 10 seconds after the request.
		if (m_currentIAPPurchase != null)
		{
			m_currentIAPPurchase.Timer -= Time.deltaTime;
            if (m_currentIAPPurchase.Timer <= 0f)
			{
                // Expired! Ditch the purchase, it's dead.
                if (m_currentIAPPurchase.Callback != null)
                {
                    // A timed-out payment reports failure with a null writer; a store delivery
                    // arriving later no longer matches a record and is handled without this
                    // callback.
                    m_currentIAPPurchase.Callback(false, null, m_currentIAPPurchase.Context);
                }

                ClearCurrentIAPPurchase();
            }
            
		}
    }

    /// <summary>
    /// Hides the purchase blocker opened for the store payment and forgets the pending record,
    /// which lets the next store purchase start.
    /// </summary>
    private void ClearCurrentIAPPurchase()
    {
        if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.purchase_blocker))
        {
            OverlaySystem.Instance.HidePage(OverlayPageIdentifier.purchase_blocker);
        }
        
        m_currentIAPPurchase = null;
    }



    /// <summary>
    /// Builds a context for one unit at the given cost index, at full price, and starts the
    /// purchase.
    /// </summary>
    public void AttemptPurchase(string productId, int priceIndex, bool showFundsPrompt, OnPurchaseComplete callback)
    {
		PurchaseContext context = new PurchaseContext(productId);
		context.PromptWhenShortOfFunds = showFundsPrompt;
		context.PurchaseIndex = priceIndex;

		AttemptPurchase(context, callback);
    }

	public void AttemptPurchase(PurchaseContext context, OnPurchaseComplete callback)
	{
		// Runs on this component, so the purchase stops if the component's coroutines are stopped.
		StartCoroutine(AttemptPurchaseCoroutine(context, callback));
	}

	/// <summary>
	/// Waits a frame at a time until Load has finished, then picks the payment route.
	/// </summary>
	private IEnumerator AttemptPurchaseCoroutine(PurchaseContext context, OnPurchaseComplete callback)
    {
        while (!m_loaded)
        {
            yield return null;
        }

		if (context.PayWithIncentivisedAd)
		{
			AttemptPurchaseWithAd(context, callback);
		}
		else
		{
			// The currency route is waited on; the ad route returns at once and finishes later
			// inside the ad callback.
			yield return StartCoroutine(AttemptPurchaseWithCurrencyCoroutine(context, callback));
		}
    }

    /// <summary>
    /// Shows a rewarded ad and grants one unit on success; reports failure when the ad fails or is
    /// not ready.
    /// </summary>
    private void AttemptPurchaseWithAd(PurchaseContext context, OnPurchaseComplete callback)
    {
		var product = GetProduct(context.ProductID);
        if (product != null)
        {
			if (CanPurchaseWithIncentivisedAd())
			{
				Lorsalio.Ads.ShowRewarded((bool success, string provider) =>
				{
					if (success)
					{
						// Started as a coroutine because granting must wait for any active
						// PlayerStateWriter transaction.
						StartCoroutine(CompleteIncentiviseAdPurchase(product, 1, context, callback, provider));
					}
					else if (callback != null)
					{
						callback(false, null, context);
					}
				});
			}
			else if (callback != null)
			{
				callback(false, null, context);
			}
        }
    }

    /// <summary>
    /// In-game products are paid from ring balances; other products go to the store if the device
    /// has a connection, otherwise an error dialog is shown.
    /// </summary>
    private IEnumerator AttemptPurchaseWithCurrencyCoroutine(PurchaseContext context, OnPurchaseComplete callback)
    {
		var product = GetProduct(context.ProductID);
        if (product != null)
        {
            if (product.PurchaseType == VendorProduct.ProductType.InGame)
            {
                int cost;
                VendorProduct.ProductCost.Type type;

                // The cost comes from the context's cost index and multiplier, then is multiplied
                // by Quantity; for example, base 100 with multiplier 1.5 gives 150, and Quantity 2
                // makes it 300.
                product.CalculateCost(context, out cost, out type);
                cost *= context.Quantity;

                if (type == VendorProduct.ProductCost.Type.RedStarRings)
				{
					// With a cost of 300 and 120 red star rings, the shortfall passed on is 180.
					if (context.PromptWhenShortOfFunds && PlayerState.Instance.RedStarRings < cost)
					{
						PromptForExtraFunds(VendorProduct.ProductCost.Type.RedStarRings, cost - PlayerState.Instance.RedStarRings, context, callback);
					}
					else if (PlayerState.Instance.RedStarRings >= cost)
					{
						yield return StartCoroutine(Vendor.Instance.CompleteRSRPurchase(product, cost, context,callback));
					}
				}
				else if (type == VendorProduct.ProductCost.Type.GoldRings)
				{
					if (context.PromptWhenShortOfFunds && PlayerState.Instance.Rings < cost)
					{
						PromptForExtraFunds(VendorProduct.ProductCost.Type.GoldRings, cost - PlayerState.Instance.Rings, context, callback);
					}
					else if (PlayerState.Instance.Rings >= cost)
					{
						yield return StartCoroutine(CompleteRingPurchase(product, cost, context, callback));
					}
				}
            }
            else if (ConnectionAvailableForIAP())
            {
                // The blocker overlay stays up until the record is cleared by a delivery, a
                // failure or the timeout.
                OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.purchase_blocker);
                m_currentIAPPurchase = new IAPRecord();
                m_currentIAPPurchase.Context = context;
                m_currentIAPPurchase.Callback = callback;
                // The random string is sent with the payment and compared in Event_ProvideContent
                // to tie the delivery back to this record; Random.Range with ints excludes the
                // upper bound.
                m_currentIAPPurchase.Identifier = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
                m_currentIAPPurchase.Timer = m_maxTimeToHonourChainPurchasesAndBlock;

				// Set just before the store request, which can take the app out of the foreground.
				Telemetry.RequestNotChangeSessionOnPause = true;
				Store.RequestPayment(product.AppStoreID, context.Quantity, m_currentIAPPurchase.Identifier);
            }
            else
            {
                // No internet so return
                var props = new DialogGeneralInformation.DisplayProperties();
                props.m_titleID = LanguageStringIdentifier.IAP_ERROR_NO_INTERNET_TITLE;
                props.m_informationLabelID = LanguageStringIdentifier.IAP_ERROR_NO_INTERNET_INFO;
                props.m_negativeButtonEnabled = false;
                props.m_closeButtonEnabled = false;
                props.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                props.m_confirmationLabelID = LanguageStringIdentifier.None;
                props.m_confirmationCallback = (() =>
                {
                    if (callback != null)
                    {
                        callback(false, null, context);
                    }
                });
                DialogGeneralInformationHelper.OpenDialogGeneralInformation(props, true);
            }
        }
    }

    /// <summary>
    /// Ring purchases grant first and deduct afterwards, inside one writer.
    /// </summary>
    public IEnumerator CompleteRingPurchase(VendorProduct product, int cost, PurchaseContext context, OnPurchaseComplete callback)
    {
		// Only one PlayerStateWriter transaction may be open, so this waits a frame at a time for
		// any current one to end.
		while (PlayerStateWriter.TransationActive) { yield return null; }       
        using (var writer = new PlayerStateWriter("GoldRingVendorPurchase"))
        {
			// Rings are spent only when ProvideContent returns true, which is the callback's
			// result when a callback is given and true otherwise.
			if(ProvideContent(product, context.Quantity, context, writer, ProvideContentSource.Purchase, callback, "ShopPurchase"))
			{
				writer.PlayerState.AddRings(-cost);

				// @Analytics - A3 + G1
				Telemetry.A3_BenefitUsed(product, context.Quantity,  context, "GoldRingPurchase");
			}
		}
    }

    /// <summary>
    /// Same flow as CompleteRingPurchase, spending red star rings instead of gold rings.
    /// </summary>
    public IEnumerator CompleteRSRPurchase(VendorProduct product, int cost, PurchaseContext context, OnPurchaseComplete callback)
    {
        while (PlayerStateWriter.TransationActive) { yield return null; }
        using (var writer = new PlayerStateWriter("RSRVendorPurchase"))
        {
			if(ProvideContent(product, context.Quantity, context, writer, ProvideContentSource.Purchase, callback, "ShopPurchase"))
			{
				writer.PlayerState.SpendRedStarRings(cost);

				// @Analytics - A3 + G1
				Telemetry.A3_BenefitUsed(product, context.Quantity,  context, "RSRPurchase");
			}
		}
    }
	
    /// <summary>
    /// Context and callback are null for store deliveries that match no pending record.
    /// </summary>
    private IEnumerator CompleteInAppPurchase(VendorProduct product, int quantity, PurchaseContext context, OnPurchaseComplete callback, CTNetTypes.IAPTransactionInfo iapData)
    {
		while (PlayerStateWriter.TransationActive) { yield return null; }
        using (var writer = new PlayerStateWriter("IAPPurchase"))
        {
			// Attaches the store transaction data to this writer.
			writer.AttachIAPData(iapData);
            // The result is ignored, so store content is kept whatever the callback returns.
            ProvideContent(product, quantity, context, writer, ProvideContentSource.Purchase, callback, "IAP");

			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RealMoneyPurchases, 1);

            // @Analytics A5
            bool auto = false;
            if(context != null)
            {
                auto = context.IsAutoSuggestedPurchase;
            }

			Telemetry.A5_InAppPurchaseCompleted(iapData, auto);
		}        
    }

	/// <summary>
	/// The ad reward goes through ProvideContent with the Purchase source, so granted red star
	/// rings count as purchased.
	/// </summary>
	private IEnumerator CompleteIncentiviseAdPurchase(VendorProduct product, int quantity, PurchaseContext context, OnPurchaseComplete callback, string provider)
	{
		while (PlayerStateWriter.TransationActive) { yield return null; }
		using (var writer = new PlayerStateWriter("IncentiviseAdPurchase"))
		{
			Telemetry.A12_IncentivisedAdRewarded(product, quantity, provider);            
            ProvideContent(product, quantity, context, writer, ProvideContentSource.Purchase, callback, "IncentivisedAd");
		}
	}

	/// <summary>
	/// Applies every item of the product to the writer's player state, scaling each item amount by
	/// quantity; for example, an item of 500 GoldRings with quantity 2 adds 1000 rings. Returns the
	/// callback's result, or true when there is no callback.
	/// </summary>
	private bool ProvideContent(VendorProduct product, int quantity, VendorContext context, PlayerStateWriter writer, ProvideContentSource source, OnPurchaseComplete callback, string benefitSource)
	{
		for (int i = 0; i < product.InventoryItems.Length; ++i)
		{
			var item = product.InventoryItems[i];
			// Red star rings are split by source: Purchase adds purchased ones, and any other
			// source adds free ones.
			if (item.InventoryId == VendorProduct.ProductCost.Type.RedStarRings.ToString())
			{
				if (source == ProvideContentSource.Purchase)
				{
					writer.PlayerState.AddPurchasedRedStarRings(item.Quantity * quantity);
				}
				else
				{
					writer.PlayerState.AddFreeRedStarRings(item.Quantity * quantity);
				}                
			}
			else if (item.InventoryId == VendorProduct.ProductCost.Type.GoldRings.ToString())
			{
				writer.PlayerState.AddRings(item.Quantity * quantity);
			}
			else if (item.InventoryId == Constants.SpriteItemName)
			{
				// Each Sprite item grants exactly one sprite; here quantity selects the kind of
				// sprite instead of multiplying the item amount.
				SpriteInstance spriteInstance = null;

				if (context.Metadata != null)
                {
					spriteInstance = (SpriteInstance)context.Metadata;
				}
				else if (product.ProductID == Constants.DurableSpriteProductName)
				{
					// For the durable sprite product, quantity is cast to the durable sprite
					// level.
					spriteInstance = SpriteInventory.Instance.CreateRandomDurableSpriteInstance((SonicDash.Sprites.DurableSprite.Level)quantity);
				}
                else if (product.ProductID == Constants.ConsumeableProductName)
                {
                    spriteInstance = SpriteInventory.Instance.CreateRandomConsumableSpriteInstance(quantity);
                }
                else
				{
					spriteInstance = SpriteInventory.Instance.CreateRandomSpriteInstance();
				}

                // @Analytics A19 /////////////////
                SonicDash.Analytics.Telemetry.A19_SpriteGranted(spriteInstance, benefitSource);
				
				// Stored back into the context so the callback can see which sprite was granted.
				context.Metadata = spriteInstance;
				SpriteInventory.Instance.Add(spriteInstance, writer);
            }
			else if (item.InventoryId == Constants.VIPModeItemName)
			{
				VipManager.Instance.PurchaseVipMode(item.Quantity * quantity, writer);
			}
			else if (item.InventoryId == Constants.TicketsItemName)
			{
				writer.PlayerState.AddTickets(item.Quantity * quantity);
			}
			else if (item.InventoryId == Constants.PrizeBoxItemName)
			{
				// Prize boxes are awarded by product ID and quantity; the item's own amount is not
				// used.
				PrizeBoxManager.Instance.AwardPrizeBox(product.ProductID, writer,quantity, false);
			}
            else if (item.InventoryId == Constants.XPItemName)
            {
				writer.PlayerState.AddXP(item.Quantity * quantity);
            }
            else
			{
				// Any other inventory ID is added to the generic inventory under that ID.
				writer.PlayerState.AddToInventory(item.InventoryId, item.Quantity * quantity);
			}
		}


        // Prize box products skip the benefit-granted telemetry event.
        if (PrizeBoxManager.Instance.IsProductPrizeBox(product.ProductID) == false)
        {
            // @Analytics A2 ///////////////////////
            Telemetry.A2_BenefitGranted(product, quantity, context, source, benefitSource);
        }

		// Invoke the callback, if there is one, because this is about to shutdown and invalidate the writer
		if (callback != null)
		{
			return callback(true, writer, context);
		}
		return true;
	}

    /// <summary>
    /// Grants a product without payment into the caller's open writer; returns false for an unknown
    /// product, and otherwise the result of ProvideContent.
    /// </summary>
    public bool RewardContent(RewardContext context, PlayerStateWriter writer, OnPurchaseComplete callback, string benefitsource)
    {
		VendorProduct product = GetProduct(context.ProductID);
        if (product == null)
        {
            return false;
        }

		return ProvideContent(product, context.Quantity, context, writer, ProvideContentSource.Reward, callback,benefitsource);
    }

    /// <summary>
    /// Picks the smallest top-up product that covers the shortfall on its own. Products must be
    /// marked for shortfall use and hold a single item entry of inventoryID with at least the
    /// shortfall. For a shortfall of 30 and candidates with 20, 50 and 200, the 20 is filtered out
    /// and the 50 is returned. Returns null when nothing qualifies.
    /// </summary>
    private VendorProduct FindProductForShortfall(string inventoryID, int shortfall)
    {
		List<VendorProduct> workingproducts = new List<VendorProduct>();
		foreach (var product in m_products)
		{
			VendorProduct p = product.Value;

			if (!p.ConsiderWhenShortOfFunds)
			{
				continue;
			}
			else if (!p.ContainsItems(inventoryID, shortfall))
			{
				continue;
			}
			workingproducts.Add(p);
		}

		// Sorts ascending by item amount, so the first entry is the smallest that still covers the
		// shortfall.
		workingproducts.Sort((VendorProduct p1, VendorProduct p2) => 
		{
			int quantity1 = p1.GetQuantityOfItem(inventoryID);
			int quantity2 = p2.GetQuantityOfItem(inventoryID);
			return quantity1 - quantity2;
		});

		if (workingproducts.Count > 0)
		{
			return workingproducts[0];
		}
		
		return null;
    }

	private void PromptForExtraFunds(VendorProduct.ProductCost.Type type, int shortfall, PurchaseContext context, OnPurchaseComplete callback)
    {
		// Gold ring costs look for GoldRings top-ups, and every other cost type looks for
		// RedStarRings.
		VendorProduct product = FindProductForShortfall(type == VendorProduct.ProductCost.Type.GoldRings ? Constants.GoldRingsItemName : Constants.RedStarRingsItemName, shortfall);
			
		if (product != null)
        {
            // The shortfall dialog is queued to open after the current page.
            DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.currency_shortfall);
            m_currencyShortfallDialog = m_currencyShortfallDialog ?? FindObjectOfType<CurrencyShortfallDialog>();
            // A successful top-up restarts the whole purchase with the same context, so the
            // balance is checked again before spending.
            m_currencyShortfallDialog.SetPurchase(product, (bool success) =>
            {
                if (success)
                {
                    // Retry original purchase
                    AttemptPurchase(context, callback);
                }
                else if (callback != null)
                {
                    callback(false, null, context);
                }
            });                
        }
        else if (callback != null)
        {
            callback(false, null, context);
        }
    }
    
    /// <summary>
    /// Handles a store delivery; only the Purchase source is acted on, and unknown store IDs are
    /// ignored.
    /// </summary>
    private void Event_ProvideContent(string appstoreId, int quantity, ProvideContentSource source, string identifier, string transactionId, string receiptData, string price, string currency, long timeStamp, string signature)
    {
		VendorProduct product = GetProductFromAppStoreID(appstoreId);
		if ( product == null )
		{
			return;
		}

        if (source == ProvideContentSource.Purchase)
        {
			CTNetTypes.IAPTransactionInfo info = new CTNetTypes.IAPTransactionInfo();
			info.DeviceId = AlleLor.Utils.GetDeviceId();
			info.IapPrice = price;
			info.IapCurrency = currency;
			info.Device = SystemInfo.deviceModel;
			info.PurchaseTimestamp = timeStamp;
			info.Platform = ServerDispatch.GetPlatform();
			info.TransactionId = transactionId;
			info.ProductId = appstoreId;
			info.Receipt = receiptData;
			info.Signature = signature;
			info.UserData = string.Empty;
			info.ClientVersion = "0.1.2";
			info.OsVersion = AlleLor.Utils.GetDeviceOS();
			info.Locale = AlleLor.Utils.GetDeviceLocale();

			// A delivery tied to the pending record completes it with its context and callback and
			// then clears it. Any other delivery, including one arriving after a timeout, is still
			// granted, but with no context or callback.
			if (m_currentIAPPurchase != null && identifier == m_currentIAPPurchase.Identifier)
			{
				StartCoroutine(CompleteInAppPurchase(product, quantity, m_currentIAPPurchase.Context, m_currentIAPPurchase.Callback, info));
				ClearCurrentIAPPurchase();
			}
			else
			{
				StartCoroutine(CompleteInAppPurchase(product, quantity, null, null, info));
			}            
        }
    }
	/// <summary>
	/// Acts only when the failure is for the store ID of the pending record's product; failures for
	/// other products are ignored.
	/// </summary>
	private void Event_PaymentFailed( string appstoreId, PaymentErrorCode errorCode )
	{
		if ( m_currentIAPPurchase != null )
		{
			var product = GetProduct( m_currentIAPPurchase.Context.ProductID );
			if ( product != null && product.AppStoreID == appstoreId )
			{
                if(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.purchase_blocker))
                {
                    OverlaySystem.Instance.HidePage(OverlayPageIdentifier.purchase_blocker);
                }

                var props = new DialogGeneralInformation.DisplayProperties();
                // The record is kept in a local before clearing so the dialog's confirm callback
                // can still report the failure with its context.
                var currentRecord = m_currentIAPPurchase;
                ClearCurrentIAPPurchase();

                props.m_negativeButtonEnabled = false;
				props.m_closeButtonEnabled = false;
				props.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
				props.m_confirmationLabelID = LanguageStringIdentifier.None;
				props.m_confirmationCallback = (() =>
				{
					if (currentRecord.Callback != null)
					{
						currentRecord.Callback(false, null, currentRecord.Context);
					}
				});

				ConfigureErrorMessage(errorCode, ref props);                
				DialogGeneralInformationHelper.OpenDialogGeneralInformation(props, true);

            }
		}
	}

	/// <summary>
	/// Fills the dialog title and text for the listed error codes; any other code leaves them
	/// unset.
	/// </summary>
	private void ConfigureErrorMessage(PaymentErrorCode errorCode, ref DialogGeneralInformation.DisplayProperties props)
	{
		switch (errorCode)
		{
			case PaymentErrorCode.ClientInvalid:
			// A cancelled payment shows the same payment error text as an invalid one.
			case PaymentErrorCode.PaymentCancelled:
			case PaymentErrorCode.PaymentInvalid:
			case PaymentErrorCode.PaymentNotAllowed:
			case PaymentErrorCode.InvalidReceipt:
			case PaymentErrorCode.UnverifiedReceipt:
				props.m_titleID = LanguageStringIdentifier.IAP_ERROR_PAYMENT_TITLE;
				props.m_informationLabelID = LanguageStringIdentifier.IAP_ERROR_PAYMENT_INFO;
				break;
			case PaymentErrorCode.HaveReachedSpendingLimit:
				props.m_titleID = LanguageStringIdentifier.IAP_ERROR_REACHED_SPENDING_LIMIT_TITLE;
				props.m_informationLabelID = LanguageStringIdentifier.IAP_ERROR_REACHED_SPENDING_LIMIT_INFO;
				break;
			case PaymentErrorCode.Unknown:
				props.m_titleID = LanguageStringIdentifier.IAP_ERROR_UNKNOWN_TITLE;
				props.m_informationLabelID = LanguageStringIdentifier.IAP_ERROR_UNKNOWN_INFO;
				break;
		}
	}

	/// <summary>
	/// Checks only that some network is reachable, not that the store responds.
	/// </summary>
	private bool ConnectionAvailableForIAP()
    {
        return (Application.internetReachability != NetworkReachability.NotReachable);
    }
   
    /// <summary>
    /// Links a pending store payment to its context and callback; Identifier matches the delivery
    /// event, and Timer holds the seconds left before Update gives up.
    /// </summary>
    private class IAPRecord
    {
        public IAPRecord() { }

        public PurchaseContext Context { get; set; }
        public OnPurchaseComplete Callback { get; set; }
        public string Identifier { get; set; }
        public float Timer { get; set; }
    }
}
