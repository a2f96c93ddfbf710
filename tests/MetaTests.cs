using System.Reflection;
using NUnit.Framework;
using SonicDash;
using SonicDash.Inventory;
using SonicDash.Missions;
using SonicDash.Player;
using UnityEngine;

/// <summary>
/// The meta game: J25 missions, J21 characters, J22 sprites, J27 prize boxes, J31 purchases,
/// J35 social sign-in.
/// </summary>
public class MetaTests : GameTest
{
    private static void Set(object target, string field, object value)
    {
        System.Type type = target.GetType();
        FieldInfo info = null;
        for (; info == null && type != null; type = type.BaseType)
        {
            info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }
        info.SetValue(target, value);
    }

    /// <summary>The profile managers the boot scene holds, then the profile load (a new player).</summary>
    private static void StartProfile()
    {
        Engine.Batch(() =>
        {
            GameObject managers = new GameObject("managers");
            managers.AddComponent<PlayerStateManager>();
            managers.AddComponent<PlayerStats>();
            managers.AddComponent<ServerDispatchEvents>();
        });
        Engine.Step();
        HLPropertyStore.Key = "PROPERTY_STORE_KEY";
        HLPropertyStore.Load();
    }

    private static Reward AddReward(GameObject owner, string productId, int quantity)
    {
        Reward reward = owner.AddComponent<Reward>();
        reward.ProductID = productId;
        reward.RewardInteger = quantity;
        return reward;
    }

    /// <summary>A vendor product as the product prefabs hold it: its items and, for in-game products, its prices.</summary>
    private static VendorProduct AddProduct(GameObject parent, string id, string itemId, int itemQuantity, VendorProduct.ProductCost.Type costType = VendorProduct.ProductCost.Type.GoldRings, params int[] costs)
    {
        GameObject productObject = new GameObject(id);
        productObject.transform.parent = parent.transform;
        productObject.AddComponent<ABTesting>();
        VendorProduct product = productObject.AddComponent<VendorProduct>();
        VendorProduct.ProductItem item = new VendorProduct.ProductItem();
        Set(item, "m_inventoryId", itemId);
        Set(item, "m_quantity", itemQuantity);
        VendorProduct.ProductCost[] prices = new VendorProduct.ProductCost[costs.Length];
        for (int i = 0; i < costs.Length; ++i)
        {
            prices[i] = new VendorProduct.ProductCost();
            prices[i].m_type = costType;
            prices[i].m_cost = costs[i];
        }
        Set(product, "m_id", id);
        Set(product, "m_items", new[] { item });
        Set(product, "m_cost", prices);
        return product;
    }

    /// <summary>The store scene: the vendor and the prize managers, with the ring products.</summary>
    private static GameObject BuildStore()
    {
        GameObject store = new GameObject("Store");
        store.AddComponent<Vendor>();
        store.AddComponent<PrizeManager>();
        store.AddComponent<PrizeBoxManager>();
        AddProduct(store, "GoldRing", Vendor.Constants.GoldRingsItemName, 1);
        AddProduct(store, "RedStarRing", Vendor.Constants.RedStarRingsItemName, 1);
        return store;
    }

    #region J25 missions

    /// <summary>The mission scene: the manager holding a distance criterion, and chain A's first two missions.</summary>
    private static Mission[] BuildMissions()
    {
        Mission[] missions = new Mission[2];
        Engine.Batch(() =>
        {
            new GameObject("Team").AddComponent<Team>();
            BuildStore();
            new GameObject("Inbox").AddComponent<InboxManager>();

            MissionManager manager = new GameObject("MissionManager").AddComponent<MissionManager>();
            MissionCriteria distance = new MissionCriteria("Distance");
            distance.Type = MissionCriteria.CriteriaType.CriteriaDistance;
            distance.PlayerStat = PlayerStats.Stat.DistanceRun_Run;
            Set(manager, "m_criteria", new[] { distance });

            for (int i = 0; i < missions.Length; ++i)
            {
                GameObject missionObject = new GameObject("Mission" + i);
                missions[i] = missionObject.AddComponent<Mission>();
                missions[i].m_ID = i + 1;
                missions[i].m_NumericalTarget = 500 * (i + 1);
                Set(missions[i], "m_primaryCriteria", MissionCriteria.CriteriaType.CriteriaDistance);
                AddReward(missionObject, "RedStarRing", 5);
            }
        });
        Engine.Step();
        return missions;
    }

    [Test]
    public void J25_AFinishedRunMeetingTheCriterionAdvancesTheChainAndAwardsToTheInbox()
    {
        StartProfile();
        Mission[] missions = BuildMissions();
        Assert.That(MissionManager.Instance.GetCurrentMission(true), Is.SameAs(missions[0]));

        HLEventDispatch.GenerateEvent("StartRunning");
        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, 620);
        Engine.Step();
        Assert.That(missions[0].IsComplete(), Is.True);

        using (PlayerStateWriter writer = new PlayerStateWriter("run end"))
        {
            HLEventDispatch.GenerateEvent("EndRunning", writer, "Died");
        }
        // The results screen's chain A box, once its award animation ends.
        MissionManager.Instance.ProcessEndRun(1);

        Assert.That(PlayerState.Instance.ChainAMission, Is.EqualTo(1));
        Assert.That(MissionManager.Instance.GetCurrentMission(true), Is.SameAs(missions[1]));
        Assert.That(PlayerState.Instance.LocalInboxItems.Count, Is.EqualTo(1));
        Assert.That(PlayerState.Instance.LocalInboxItems[0].ProductId, Is.EqualTo("RedStarRing"));
        Assert.That(PlayerState.Instance.LocalInboxItems[0].RewardInteger, Is.EqualTo(5));
    }

    [Test]
    public void J25_ARunEndingShortOfTheTargetAwardsNothing_AndAMultiRunMissionCarriesItsProgress()
    {
        StartProfile();
        Mission[] missions = BuildMissions();
        missions[0].m_InOneRun = false;

        HLEventDispatch.GenerateEvent("StartRunning");
        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, 300);
        Engine.Step();
        using (PlayerStateWriter writer = new PlayerStateWriter("run end"))
        {
            HLEventDispatch.GenerateEvent("EndRunning", writer, "Died");
        }
        MissionManager.Instance.ProcessEndRun(1);

        Assert.That(missions[0].IsComplete(), Is.False);
        Assert.That(PlayerState.Instance.ChainAMission, Is.EqualTo(0));
        Assert.That(PlayerState.Instance.ChainAMissionProgress, Is.EqualTo(300));
        Assert.That(PlayerState.Instance.LocalInboxItems.Count, Is.EqualTo(0));

        HLEventDispatch.GenerateEvent("StartRunning");
        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, 250);
        Engine.Step();
        Assert.That(missions[0].IsComplete(), Is.True);
    }

    #endregion

    #region J27 prize boxes

    [Test]
    public void J27_ClaimingAPrizeBoxFromTheInboxAwardsOneOfItsPrizeSets()
    {
        StartProfile();
        Engine.Batch(() =>
        {
            GameObject store = BuildStore();
            AddProduct(store, "BronzeBox", Vendor.Constants.PrizeBoxItemName, 1);
            GameObject box = new GameObject("BronzeBox");
            box.transform.parent = store.transform;
            Set(box.AddComponent<PrizeBox>(), "m_productId", "BronzeBox");
            GameObject rings = new GameObject("Rings");
            rings.transform.parent = box.transform;
            AddReward(rings, "GoldRing", 100);
            GameObject redRings = new GameObject("RedRings");
            redRings.transform.parent = box.transform;
            AddReward(redRings, "RedStarRing", 2);
            new GameObject("Inbox").AddComponent<InboxManager>();
        });
        Engine.Step();

        InboxManager.Instance.AddItem(Lorsalio.Localisation.LanguageStringIdentifier.INBOX_DEFAULT_TITLE, Lorsalio.Localisation.LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "BronzeBox", 1);
        InboxManager.Instance.ClaimPrize(PlayerState.Instance.LocalInboxItems[0]);

        Assert.That(PlayerState.Instance.LocalInboxItems.Count, Is.EqualTo(0));
        bool gotRings = PlayerState.Instance.Rings == 100 && PlayerState.Instance.RedStarRings == 0;
        bool gotRedRings = PlayerState.Instance.Rings == 0 && PlayerState.Instance.RedStarRings == 2;
        Assert.That(gotRings || gotRedRings, Is.True, "rings " + PlayerState.Instance.Rings + ", red star rings " + PlayerState.Instance.RedStarRings);
    }

    #endregion

    #region J31 purchases

    [Test]
    public void J31_APurchaseShortOfRingsWithNoRingPackToCoverItFails_AndSpendsNothing()
    {
        StartProfile();
        Engine.Batch(() => AddProduct(BuildStore(), "Revive", "Revive", 1, VendorProduct.ProductCost.Type.GoldRings, 500));
        Engine.Step();
        using (PlayerStateWriter writer = new PlayerStateWriter("rings"))
        {
            writer.PlayerState.AddRings(200);
        }

        bool? result = null;
        Vendor.Instance.AttemptPurchase("Revive", 0, true, (success, writer, context) => { result = success; return true; });
        Engine.Step(2);

        Assert.That(result, Is.False);
        Assert.That(PlayerState.Instance.Rings, Is.EqualTo(200));
        Assert.That(PlayerState.Instance.GetInventoryCount("Revive"), Is.EqualTo(0));
    }

    #endregion

    #region J35 social sign-in

    [Test]
    public void J35_TheSignInButtonEndsNotSignedIn()
    {
        GameObject logIn = null;
        GameObject logOut = null;
        UnityEngine.UI.Button button = null;
        Engine.Batch(() =>
        {
            logIn = new GameObject("LogIn");
            logOut = new GameObject("LogOut");
            GameObject buttonObject = new GameObject("Facebook");
            button = buttonObject.AddComponent<UnityEngine.UI.Button>();
            SonicDash.DebugMenu.FacebookButtonHandler handler = buttonObject.AddComponent<SonicDash.DebugMenu.FacebookButtonHandler>();
            Set(handler, "m_logInText", logIn);
            Set(handler, "m_logOutText", logOut);
        });
        Engine.Step();

        button.onClick.Invoke();
        Engine.Step();

        Assert.That(SLPluginSocial.IsSocialLoggedIn(), Is.False);
        Assert.That(logIn.activeSelf, Is.True);
        Assert.That(logOut.activeSelf, Is.False);
    }

    #endregion
}
