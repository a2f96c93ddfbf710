using UnityEngine;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Inventory;
using SonicDash.Missions;
using SonicDash.Player;
using Constants = Vendor.Constants;
using Cost = VendorProduct.ProductCost.Type;

/// <summary>
/// The content scenes: what the vendor sells, the missions, the daily login bonus days and the
/// prizes, each with only the fields their jobs read. Prices and amounts are placeholders.
/// </summary>
public static partial class Scenes
{
    /// <summary>The vendor and the products it sells (Vendor.Load finds them with FindObjectsOfType).</summary>
    private static void BuildVendor()
    {
        Transform products = Make<Vendor>().transform;
        Make<CurrencyShop>();
        Product(products, Constants.GoldRingProductName, Constants.GoldRingsItemName, 1, Cost.GoldRings);
        Product(products, Constants.RedStarRingProductName, Constants.RedStarRingsItemName, 1, Cost.RedStarRings);
        Product(products, Constants.TicketProductName, Constants.TicketsItemName, 1, Cost.RedStarRings, 1);
        Product(products, Constants.ReviveProductName, null, 0, Cost.RedStarRings, 1, 2, 4, 8);
        Product(products, Constants.SpriteDropProductName, Constants.SpriteItemName, 1, Cost.RedStarRings, 1, 2, 3);
        // Sprite prizes: a random sprite, a durable one at the level given as the quantity, a consumable one of the rank given.
        Product(products, Constants.SpriteProductName, Constants.SpriteItemName, 1, Cost.RedStarRings);
        Product(products, Constants.DurableSpriteProductName, Constants.SpriteItemName, 1, Cost.RedStarRings);
        Product(products, Constants.ConsumeableProductName, Constants.SpriteItemName, 1, Cost.RedStarRings);
        Product(products, Constants.XPProductName, Constants.XPItemName, 1, Cost.GoldRings);
        // One price per level a sprite is upgraded from (Level1 to Level14).
        Product(products, Constants.SpriteUpgradeProductName, null, 0, Cost.GoldRings, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 500);
        Product(products, Constants.SpriteInventorySlotProductName, null, 0, Cost.RedStarRings, 5);
        Product(products, Constants.SpriteInventoryRowProductName, null, 0, Cost.RedStarRings, 20);
        Product(products, Constants.VIPModeRSRProductName, Constants.VIPModeItemName, 1, Cost.RedStarRings, 50);
        // VIP won as a prize: a day and a week (the VIPMode item's quantity is hours).
        Product(products, Constants.VIPModePrizeProductName, Constants.VIPModeItemName, 24, Cost.RedStarRings);
        Product(products, Constants.VIPModePrizeProductName2, Constants.VIPModeItemName, 168, Cost.RedStarRings);
        // A mission skip (each chain mission names it): MissionBox picks a later price the further the mission is along.
        Product(products, "MissionSkip", null, 0, Cost.RedStarRings, 4, 3, 2, 1);
        // One price per level an ability is upgraded from: the price the upgrade button lists.
        Product(products, Constants.CharacterUpgradeName, null, 0, Cost.GoldRings, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000);
        foreach (string character in new[] { Constants.CharacterTailsName, Constants.CharacterKnucklesName, Constants.CharacterAmyName, Constants.CharacterSticksName })
        {
            Product(products, character, character, 1, Cost.RedStarRings, 75);
        }
        int[] boxPrices = { 5, 10, 20, 40 };
        for (int i = 0; i < s_prizeBoxes.Length; ++i)
        {
            Product(products, s_prizeBoxes[i], Constants.PrizeBoxItemName, 1, Cost.RedStarRings, boxPrices[i % 4]);
        }
        // The real-money packs, sold through the store under their store ids.
        Set(Set(Set(Product(products, "RedStarRingPack", Constants.RedStarRingsItemName, 100, Cost.RedStarRings), "m_productType", VendorProduct.ProductType.InAppPurchase), "m_considerWhenShortOfFunds", true), "m_appStoreId", "redstarrings_100");
        Set(Set(Set(Product(products, "GoldRingPack", Constants.GoldRingsItemName, 5000, Cost.GoldRings), "m_productType", VendorProduct.ProductType.InAppPurchase), "m_considerWhenShortOfFunds", true), "m_appStoreId", "goldrings_5000");
        Set(Set(Product(products, Constants.VIPModePaidProductName, Constants.VIPModeItemName, 720, Cost.RedStarRings), "m_productType", VendorProduct.ProductType.InAppPurchase), "m_appStoreId", "vip_30days");
        Set(Set(Product(products, Constants.VIPModePaidFirstTimeProductName, Constants.VIPModeItemName, 1440, Cost.RedStarRings), "m_productType", VendorProduct.ProductType.InAppPurchase), "m_appStoreId", "vip_60days_first");
    }

    /// <summary>The prize boxes, as products and as PrizeBoxManager's boxes: four with an XP prize, then the same four without.</summary>
    private static readonly string[] s_prizeBoxes = { Constants.BronzeBoxProductName, Constants.SilverBoxProductName, Constants.GoldBoxProductName, Constants.PlatinumBoxProductName,
        Constants.BronzeBoxNoXpProductName, Constants.SilverBoxNoXpProductName, Constants.GoldBoxNoXpProductName, Constants.PlatinumBoxNoXpProductName };

    /// <summary>A product: its id, the item it holds (if any) and its price by purchase index.</summary>
    private static VendorProduct Product(Transform parent, string id, string item, int quantity, Cost costType, params int[] costs)
    {
        GameObject go = Make(id, parent);
        go.AddComponent<ABTesting>();
        VendorProduct product = go.AddComponent<VendorProduct>();
        Set(product, "m_id", id);
        if (item != null)
        {
            VendorProduct.ProductItem entry = new VendorProduct.ProductItem();
            Set(entry, "m_inventoryId", item);
            Set(entry, "m_quantity", quantity);
            Set(product, "m_items", new[] { entry });
        }
        VendorProduct.ProductCost[] prices = new VendorProduct.ProductCost[costs.Length];
        for (int i = 0; i < costs.Length; ++i)
        {
            prices[i] = new VendorProduct.ProductCost { m_type = costType, m_cost = costs[i] };
        }
        return Set(product, "m_cost", prices);
    }

    /// <summary>A reward a mission, day or prize set gives: a product id and its amount.</summary>
    private static Reward Reward(GameObject owner, string productId, int quantity)
    {
        Reward reward = owner.AddComponent<Reward>();
        reward.ProductID = productId;
        reward.RewardInteger = quantity;
        return reward;
    }

    /// <summary>
    /// The missions: the "MissionManager" object (Mission.cs finds it by name) with the criteria
    /// they and the events (by key) track, and two chains of missions, each mission rewarding on
    /// completion.
    /// </summary>
    private static void BuildMissions()
    {
        MissionManager manager = Make<MissionManager>("MissionManager");
        MissionCriteria distance = new MissionCriteria("Distance") { Type = MissionCriteria.CriteriaType.CriteriaDistance, PlayerStat = PlayerStats.Stat.DistanceRun_Run, InfoStringId = LanguageStringIdentifier.MISSION_DISTANCE_SINGLE_RUN };
        MissionCriteria rings = new MissionCriteria("Rings") { Type = MissionCriteria.CriteriaType.CriteriaCollectRings, PlayerStat = PlayerStats.Stat.RingsCollected_Run, InfoStringId = LanguageStringIdentifier.MISSION_COLLECT_RINGS };
        MissionCriteria score = new MissionCriteria("Score") { Type = MissionCriteria.CriteriaType.CriteriaScore, UsePlayerStat = false, InfoStringId = LanguageStringIdentifier.MISSION_SCORE_POINTS };
        Set(manager, "m_criteria", new[] { distance, rings, score });
        for (int i = 0; i < 4; ++i)
        {
            Mission mission = Make<Mission>("Mission" + (i + 1), manager.transform);
            mission.m_ID = i / 2 + 1;
            mission.m_IsChainA = i % 2 == 0;
            // Chain A's missions are done within one run, chain B's add up over runs (the run's
            // telemetry reports one of each kind).
            mission.m_InOneRun = mission.m_IsChainA;
            mission.m_NumericalTarget = mission.m_IsChainA ? 500 * mission.m_ID : 50 * mission.m_ID;
            Set(mission, "m_primaryCriteria", mission.m_IsChainA ? distance.Type : rings.Type);
            mission.m_skipProductID = "MissionSkip";
            Reward(mission.gameObject, Constants.RedStarRingProductName, mission.m_ID);
        }
        // The first run's mission, before the chains: met past the tutorial track's end (about
        // 100 m), it ends that run; awarded after the results, it moves the tutorial to its last phase.
        Mission tutorial = Make<Mission>("MissionFTUE", manager.transform);
        tutorial.m_IsFTUEMission = true;
        tutorial.m_endRunOnCompletion = true;
        tutorial.m_NumericalTarget = 150;
        tutorial.m_goToFTUEPhaseOnCompletion = "FTUE_Final";
        tutorial.m_completeGameplayTutorial = true;
        Set(tutorial, "m_primaryCriteria", distance.Type);
    }

    /// <summary>The daily login bonus manager and its week of days, "DLV_&lt;day&gt;" objects carrying Rewards.</summary>
    private static void BuildDailyLoginBonuses()
    {
        Transform days = Make<DailyLoginBonusManager>().transform;
        for (int day = 1; day <= 7; ++day)
        {
            GameObject bonus = Make("DLV_" + day, days);
            bonus.AddComponent<DailyLoginBonus>();
            if (day == 7)
            {
                Reward(bonus, Constants.BronzeBoxProductName, 1);
            }
            else if (day == 5)
            {
                Reward(bonus, Constants.RedStarRingProductName, 2);
            }
            else
            {
                Reward(bonus, Constants.GoldRingProductName, 100 * day);
            }
        }
    }

    /// <summary>
    /// The prizes: the prize manager, the four prize boxes (each child a prize set of Rewards) and
    /// the prizes for distances run.
    /// </summary>
    private static void BuildPrizes()
    {
        Make<PrizeManager>();
        Transform boxes = Make<PrizeBoxManager>().transform;
        LanguageStringIdentifier[] labels = { LanguageStringIdentifier.LABEL_BRONZE_PRIZE, LanguageStringIdentifier.LABEL_SILVER_PRIZE, LanguageStringIdentifier.LABEL_GOLD_PRIZE, LanguageStringIdentifier.LABEL_PLATINUM_PRIZE };
        for (int i = 0; i < s_prizeBoxes.Length; ++i)
        {
            PrizeBox box = Make<PrizeBox>(s_prizeBoxes[i], boxes);
            Set(box, "m_productId", s_prizeBoxes[i]);
            Set(box, "m_stringID", labels[i % 4]);
            int scale = 1 << (i % 4);
            Reward(Make("Rings", box.transform), Constants.GoldRingProductName, 250 * scale);
            Reward(Make("Red Star Rings", box.transform), Constants.RedStarRingProductName, 2 * scale);
            Reward(Make("Sprite", box.transform), Constants.ConsumeableProductName, 1);
            if (i < 4)
            {
                Reward(Make("XP", box.transform), Constants.XPProductName, 100 * scale);
            }
        }

        GameObject distancePrizes = Make("DistancePrizeManager");
        // In kilometres of a character's total distance (DistanceBarHandler scales them by 1000).
        Set(distancePrizes.AddComponent<DistancePrizeManager>(), "m_distanceThresholds", new[] { 1, 3, 5 });
        Set(distancePrizes.GetComponent<DistancePrizeManager>(), "m_distancePrizes", new[]
        {
            Reward(distancePrizes, Constants.GoldRingProductName, 250),
            Reward(distancePrizes, Constants.RedStarRingProductName, 2),
            Reward(distancePrizes, Constants.BronzeBoxProductName, 1),
        });
    }
}
