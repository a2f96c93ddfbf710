using System.Linq;
using System.Reflection;
using NUnit.Framework;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Missions;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// The meta game: J25 missions, J21 characters, J22 sprites, J27 prize boxes, J31 purchases,
/// J35 achievements and social sign-in.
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

    /// <summary>The string table and the dialog queue are statics: empty them for the next test.</summary>
    [TearDown]
    public void ClearStatics()
    {
        HLLanguage.Strings = null;
        ((System.Collections.Generic.LinkedList<DialogPage>)GetField(DialogSystem.Instance, "m_dialogQueue")).Clear();
        Set(DialogSystem.Instance, "m_pending", null);
        Set(DialogSystem.Instance, "m_state", DialogSystem.State.Empty);
    }

    private static object GetField(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    /// <summary>
    /// The profile managers the boot scene holds and the job's own objects, then the profile load
    /// (a new player).
    /// </summary>
    private static void StartProfile(System.Action buildScene = null)
    {
        Engine.Batch(() =>
        {
            GameObject managers = new GameObject("managers");
            managers.AddComponent<PlayerStateManager>();
            managers.AddComponent<PlayerStats>();
            managers.AddComponent<ServerDispatchEvents>();
            if (buildScene != null)
            {
                buildScene();
            }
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

    #region J21 characters

    /// <summary>
    /// The character page's scene: Tails for sale at 75 red star rings and a red star ring pack
    /// the shortfall prompt can offer, the unlock and ability managers, and the page with Tails
    /// selected in its centre slot; the player has finished the tutorial.
    /// </summary>
    private static CharacterSelectPage BuildCharacterPage()
    {
        CharacterSelectPage page = null;
        StartProfile(() =>
        {
            GameObject store = BuildStore();
            AddProduct(store, "CharacterTails", "CharacterTails", 1, VendorProduct.ProductCost.Type.RedStarRings, 75);
            VendorProduct pack = AddProduct(store, "RedStarRingPack", Vendor.Constants.RedStarRingsItemName, 100);
            Set(pack, "m_productType", VendorProduct.ProductType.InAppPurchase);
            Set(pack, "m_considerWhenShortOfFunds", true);

            GameObject characters = new GameObject("Characters");
            string[] unlockProducts = new string[System.Enum.GetValues(typeof(CharacterDefines.Type)).Length];
            unlockProducts[(int)CharacterDefines.Type.Tails] = "CharacterTails";
            Set(characters.AddComponent<CharacterUnLockCosts>(), "CharacterUnlockProducts", unlockProducts);
            characters.AddComponent<CharacterUnLocks>();
            characters.AddComponent<CharacterAbilityLevels>();
            ScoreMultiplier tailsAbility = characters.AddComponent<ScoreMultiplier>();
            Set(tailsAbility, "m_affectsCharacterType", CharacterDefines.Type.Tails);
            Set(tailsAbility, "m_abilityMultiplierStringID", "SCORE_MULTIPLIER_TAILS_PERCENT");
            new GameObject("MissionManager").AddComponent<MissionManager>();
            GameObject abilities = new GameObject("SignatureAbilities");
            abilities.AddComponent<BonusReviveController>();
            abilities.AddComponent<DashAttackController>();
            abilities.AddComponent<Magnetizer>();
            abilities.AddComponent<UnbreakableComboController>();

            GameObject language = new GameObject("Language");
            HLStrings strings = language.AddComponent<HLStrings>();
            HLStrings.Entry entry = new HLStrings.Entry();
            entry.m_name = "SCORE_MULTIPLIER_TAILS_PERCENT";
            entry.m_text = "+{0}% rings";
            Set(strings, "m_strings", new System.Collections.Generic.List<HLStrings.Entry> { entry });
            HLLanguage.Strings = language.AddComponent<HLLanguageStrings>();
            Set(HLLanguage.Strings, "m_hlStrings", strings);

            page = new GameObject("character_select").AddComponent<CharacterSelectPage>();
            Set(page, "m_characterSlots", new[] { CharacterDefines.Type.Sonic, CharacterDefines.Type.Tails, CharacterDefines.Type.None });
            Set(page, "m_abilityUpgradeInteractive", page.gameObject.AddComponent<UnityEngine.UI.Button>());
            GameObject upgradeCost = new GameObject("UpgradeCost");
            upgradeCost.transform.parent = page.transform;
            ((PropertyReference)GetField(page, "m_abilityUpgradeCost")).target = upgradeCost.AddComponent<UnityEngine.UI.Text>();
        });
        Engine.Batch(() => new GameObject("FTUE").AddComponent<SonicDash.FTUE.FTUEManager>());
        Engine.Step();
        SonicDash.FTUE.FTUEManager.Instance.GotoPhase("FTUE_Final", null);
        return page;
    }

    // J21: locked Tails put in the team page's centre slot; its purchase dialog's buy button spends
    // 75 red star rings and unlocks Tails.
    [Test]
    public void J21_BuyingACharacterWithEnoughRedStarRingsUnlocksIt()
    {
        Boot();
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();
        using (PlayerStateWriter writer = new PlayerStateWriter("red star rings"))
        {
            writer.PlayerState.AddFreeRedStarRings(80);
        }
        UnlockListener listener = Create<UnlockListener>();
        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Character", "Centre", "Button" }));
        Engine.Step(30);
        CharacterSelectPage page = (CharacterSelectPage)MenuSystem.Instance.CurrentPage;
        page.AddToCurrentSlot(CharacterDefines.Type.Tails);
        page.UnpurchasedCharacter();
        Engine.Step(30);
        Assert.That(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.character_unpurchased), Is.True);

        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Buy", "Character", "Button" }));
        Engine.Step(30);

        Assert.That(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails), Is.True);
        Assert.That(listener.Count, Is.EqualTo(1));
        Assert.That(PlayerState.Instance.RedStarRings, Is.EqualTo(5));
    }

    [Test]
    public void J21_BuyingACharacterWithTooFewRedStarRingsOpensTheShortfallDialog()
    {
        BuildCharacterPage();
        CurrencyShortfallDialog shortfall = null;
        Engine.Batch(() =>
        {
            shortfall = new GameObject("currency_shortfall").AddComponent<CurrencyShortfallDialog>();
            shortfall.Identifier = DialogPageIdentifier.currency_shortfall.ToString();
        });
        using (PlayerStateWriter writer = new PlayerStateWriter("red star rings"))
        {
            writer.PlayerState.AddFreeRedStarRings(20);
        }

        CharacterUnLocks.Instance.PurchaseCharacter(CharacterDefines.Type.Tails, false);
        Engine.Step(2);

        Assert.That(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails), Is.False);
        Assert.That(DialogSystem.Instance.CurrentPage, Is.SameAs(shortfall));
        Assert.That(((VendorProduct)GetField(shortfall, "m_product")).ProductID, Is.EqualTo("RedStarRingPack"));
        Assert.That(PlayerState.Instance.RedStarRings, Is.EqualTo(20));
    }

    /// <summary>Counts OnUnlockCharacter as the game's listeners (achievements, FTUE) receive it.</summary>
    public class UnlockListener : MonoBehaviour
    {
        public int Count;
        private void Awake() { HLEventDispatch.RegisterInterest("OnUnlockCharacter", this); }
        private void Event_OnUnlockCharacter(PlayerStateWriter writer) { ++Count; }
    }

    [Test]
    public void J21_EachAbilityUpgradeTakesTheListedPriceAndRaisesTheLevel()
    {
        Boot();
        using (PlayerStateWriter writer = new PlayerStateWriter("rings"))
        {
            writer.PlayerState.AddRings(2500);
        }
        MenuSystem.Instance.MoveToPage((MenuPageIdentifier)GuiList.IdentifierToCRC("character_select"));
        Engine.Step(30);
        CharacterSelectPage page = CharacterSelectPage.Instance;
        UnityEngine.UI.Text listed = page.GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == "Cost" && t.transform.parent.name == "Upgrade Button");

        // The first character (in the centre slot), upgraded twice with the page's upgrade button.
        for (int level = 1; level <= 2; ++level)
        {
            int expected = PlayerState.Instance.Rings - int.Parse(listed.text);
            page.UpgradeAbilityLevel();
            Engine.Step(2);
            Assert.That(PlayerState.Instance.Rings, Is.EqualTo(expected));
            Assert.That(CharacterAbilityLevels.Instance.GetUpgradableLevel(CharacterDefines.Type.Sonic), Is.EqualTo(level));
        }
        // The first level's confirmation names the character and its new bonus.
        Assert.That(DialogSystem.Instance.CurrentPage.GetComponent<DialogConfirmedPurchase>().m_AbilityDescription1, Is.EqualTo("Sonic now scores +10% more"));
    }

    #endregion

    #region J22 sprites

    [Test]
    public void J22_ASpriteIsAddedEquippedEvolvedAndSoldWithTheRightCurrencyChanges()
    {
        Boot();
        using (PlayerStateWriter writer = new PlayerStateWriter("rings"))
        {
            writer.PlayerState.AddRings(1000);
        }

        // Added: a sprite prize, at the level before its first evolution.
        using (PlayerStateWriter writer = new PlayerStateWriter("prize"))
        {
            PrizeManager.Instance.AwardPrize(Vendor.Constants.DurableSpriteProductName, (int)DurableSprite.Level.Level4, false, writer);
        }
        DurableSpriteInstance sprite = SpriteInventory.Instance.GetSpriteAsDurable(0);
        Assert.That(sprite.IsInEvolveLevel(), Is.True);

        // Equipped in the first run slot, as the sprite page saves its team.
        using (PlayerStateWriter writer = new PlayerStateWriter("team"))
        {
            SpriteInventory.Instance.SetSpriteSlots(new[] { 0, -1, -1 }, writer);
        }
        Assert.That(SpriteInventory.Instance.GetSpriteInSlot(0), Is.SameAs(sprite));

        // Evolved, paying the upgrade price of its level in rings.
        sprite.EvolvePayInRings(sprite.CompleteUpgrade);
        Engine.Step(2);
        Assert.That(sprite.GetLevel(), Is.EqualTo(DurableSprite.Level.Level5));
        Assert.That(sprite.HasEvolved(), Is.True);
        Assert.That(PlayerState.Instance.Rings, Is.EqualTo(500));
        Assert.That(PlayerState.Instance.SpriteInventoryState[0].PackedData, Is.EqualTo(sprite.PackData()));

        // Sold for its level's ring value, as the sprite page's sell confirmation does.
        using (PlayerStateWriter writer = new PlayerStateWriter("sell"))
        {
            Vendor.RewardContext sale = new Vendor.RewardContext(Vendor.Constants.GoldRingProductName);
            sale.Quantity = sprite.RingBreakdownValue;
            Vendor.Instance.RewardContent(sale, writer, null, "SellSprite");
            SpriteInventory.Instance.Remove(0, writer);
        }
        Assert.That(PlayerState.Instance.Rings, Is.EqualTo(750));
        Assert.That(SpriteInventory.Instance.GetNumSprites(), Is.EqualTo(0));
        Assert.That(PlayerState.Instance.SpriteSlots[0], Is.EqualTo(-1));
    }

    // J22: the sprite page's add-slot pop-up opens with its confirmation label, and its confirm buys
    // the slot for its red star rings.
    [Test]
    public void J22_TheAddSlotPopUpOpensAndItsConfirmBuysTheSlot()
    {
        Boot();
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();
        using (PlayerStateWriter writer = new PlayerStateWriter("red star rings"))
        {
            writer.PlayerState.AddFreeRedStarRings(10);
        }
        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Sprites", "Button" }));
        Engine.Step(30);
        ((SpriteSelectPage)MenuSystem.Instance.CurrentPage).OnAddSlotButton();
        Engine.Step(30);
        Assert.That(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.sprite_inventory_popups), Is.True);

        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Confirm", "Sprite", "Button" }));
        Engine.Step(30);
        Assert.That(DialogSystem.Instance.Empty, Is.True);
        Assert.That(PlayerState.Instance.RedStarRings, Is.EqualTo(5));
    }

    #endregion

    #region J27 prize boxes

    /// <summary>Counts OnIncreaseXPLevel as the game's listeners (achievements) receive it.</summary>
    private sealed class XPLevelListener
    {
        public int Count;
        public XPLevelListener() { HLEventDispatch.RegisterInterest("OnIncreaseXPLevel", this); }
        private void Event_OnIncreaseXPLevel() { ++Count; }
    }

    [Test]
    public void J27_PrizeBoxesFromTheInboxLandTheirSpriteAndTheirXP_WhichRaisesTheLevel()
    {
        Boot();
        XPLevelListener levels = new XPLevelListener();

        // Bronze boxes claimed from the inbox, each landing one of its prize sets at random, until
        // its sprite set and its XP set have both landed.
        for (int i = 0; i < 100 && (SpriteInventory.Instance.GetNumSprites() == 0 || PlayerState.Instance.XP == 0); ++i)
        {
            InboxManager.Instance.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, Vendor.Constants.BronzeBoxProductName, 1);
            InboxManager.Instance.ClaimPrize(PlayerState.Instance.LocalInboxItems[0]);
        }

        Assert.That(PlayerState.Instance.LocalInboxItems.Count, Is.EqualTo(0));
        Assert.That(SpriteInventory.Instance.GetSprite(0).Parent.Type, Is.EqualTo(SonicDash.Constants.SpriteDefines.SpriteType.Consumable));
        Assert.That(PlayerState.Instance.XP % 100, Is.EqualTo(0));
        Assert.That(PlayerState.Instance.XPLevel, Is.GreaterThanOrEqualTo(1));
        Assert.That(levels.Count, Is.EqualTo(PlayerState.Instance.XPLevel));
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

    #region J35 achievements and social sign-in

    // J35: unlocking a character completes the first-unlock achievement, which is saved to the
    // profile (by its object's name) outside a run.
    [Test]
    public void J35_UnlockingACharacterAwardsTheUnlockAchievement()
    {
        Boot();
        Assert.AreEqual(0, AchievementsManager.Instance.CalcNumAchievementsUnlocked());

        CharacterUnLocks.Instance.UnLock(CharacterDefines.Type.Tails);
        Engine.Step();

        Assert.AreEqual(100f, PlayerState.Instance.AchievementProgress["Achievement_UnlockCharacter"]);
        Assert.AreEqual(1, AchievementsManager.Instance.CalcNumAchievementsUnlocked());
    }

    // J35: the settings page's sign-in button ends not signed in: its log-in label stays shown.
    [Test]
    public void J35_TheSignInButtonEndsNotSignedIn()
    {
        Boot();
        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Settings", "Button" }));
        Engine.Step(30);

        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Sign", "In", "Button" }));
        Engine.Step();

        Assert.That(SLPluginSocial.IsSocialLoggedIn(), Is.False);
        Assert.That(GameObject.Find("Log In Text"), Is.Not.Null);
        Assert.That(GameObject.Find("Log Out Text"), Is.Null);
    }

    #endregion
}
