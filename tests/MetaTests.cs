using System.Linq;
using NUnit.Framework;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Missions;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// The meta game, booted through the host's scenes and reached from its pages and events:
/// missions, characters, sprites, prize boxes, purchases, achievements.
/// </summary>
public class MetaTests : GameTest
{
    /// <summary>Presses the named live control, as the typed line "press NAME" does, once any dialog has shown.</summary>
    private static void Press(string name)
    {
        Assert.IsTrue(Engine.RunUntil(() => DialogSystem.Instance.Empty || DialogSystem.Instance.CurrentState == DialogSystem.State.Open, 300), "the dialog shown");
        Assert.IsNotNull(GameObject.Find(name), name);
        ScreenCommands.Feed(("press " + name).Split(' '));
        Engine.Step(30);
    }

    private static void GiveRings(int rings, int redStarRings)
    {
        using (PlayerStateWriter writer = new PlayerStateWriter("reward"))
        {
            writer.PlayerState.AddRings(rings);
            writer.PlayerState.AddFreeRedStarRings(redStarRings);
        }
    }

    #region Missions

    /// <summary>The runner dies; from the results, past the team XP page, to the mission page, until its boxes are done.</summary>
    private static void EndRunToTheMissionPage()
    {
        Team.Instance.CurrentCharacter.KillPlayer();
        foreach (string button in new[] { "Results Next Button", "Skip Button" })
        {
            Assert.IsTrue(Engine.RunUntil(() => MenuSystem.Instance.IsOpen && GameObject.Find(button) != null, 300), button);
            Press(button);
        }
        Assert.IsTrue(Engine.RunUntil(() => GameObject.Find("Missions Next Button") != null, 600), "the mission boxes done");
    }

    // The run's distance (as Scoring adds it) meets chain A's first mission; on the mission
    // page after the results its award puts its reward in the inbox and the chain moves on.
    [Test]
    public void AMissionMetInTheRunAwardsItsRewardToTheInbox_AndItsChainMovesOn()
    {
        StartRunPastTheTutorial();
        Mission first = MissionManager.Instance.GetCurrentMission(true);
        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, first.m_NumericalTarget);
        Engine.Step();
        Assert.IsTrue(first.IsComplete());

        EndRunToTheMissionPage();
        Assert.AreEqual(1, PlayerState.Instance.ChainAMission);
        Assert.AreNotSame(first, MissionManager.Instance.GetCurrentMission(true));
        Assert.AreEqual(1, PlayerState.Instance.LocalInboxItems.Count);
        Assert.AreEqual("RedStarRing", PlayerState.Instance.LocalInboxItems[0].ProductId);
        Assert.AreEqual(1, PlayerState.Instance.LocalInboxItems[0].RewardInteger);
    }

    // A run short of its missions' targets awards nothing; chain B's mission (rings over
    // runs) keeps the run's count, so the next run needs only the rest.
    [Test]
    public void ARunShortOfTheTargetsAwardsNothing_AndAMultiRunMissionKeepsItsCount()
    {
        StartRunPastTheTutorial();
        Mission rings = MissionManager.Instance.GetCurrentMission(false);
        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsCollected, rings.m_NumericalTarget - 10);
        Engine.Step();
        long collected = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run);

        EndRunToTheMissionPage();
        Assert.AreEqual(0, PlayerState.Instance.LocalInboxItems.Count);
        Assert.AreEqual(0, PlayerState.Instance.ChainAMission + PlayerState.Instance.ChainBMission);
        Assert.AreEqual(collected, PlayerState.Instance.ChainBMissionProgress);

        Press("Missions Next Button");
        StartRun();
        Assert.IsFalse(rings.IsComplete());
        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsCollected, rings.m_NumericalTarget - collected);
        Engine.Step();
        Assert.IsTrue(rings.IsComplete());
    }

    #endregion

    #region Characters and purchases

    /// <summary>
    /// Past the tutorial, with the red star rings given: the landing page's centre slot opens the
    /// team page, Tails (locked) is put in the slot, and its purchase dialog's buy button pressed.
    /// </summary>
    private static void BuyTails(int redStarRings)
    {
        Boot();
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();
        GiveRings(0, redStarRings);
        Press("Character Centre Button");
        CharacterSelectPage page = (CharacterSelectPage)MenuSystem.Instance.CurrentPage;
        page.AddToCurrentSlot(CharacterDefines.Type.Tails);
        page.UnpurchasedCharacter();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.character_unpurchased));
        Press("Buy Character Button");
    }

    // Tails bought from its purchase dialog for its 75 red star rings is unlocked.
    [Test]
    public void BuyingACharacterWithEnoughRedStarRingsUnlocksIt()
    {
        BuyTails(80);
        Assert.IsTrue(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));
        Assert.AreEqual(5, PlayerState.Instance.RedStarRings);
    }

    // Short of red star rings, the shortfall dialog offers the real-money pack; cancelled,
    // the purchase fails and spends nothing.
    [Test]
    public void BuyingACharacterShortOfRedStarRingsOffersAPack_CancelledItSpendsNothing()
    {
        BuyTails(20);
        Assert.IsInstanceOf<CurrencyShortfallDialog>(DialogSystem.Instance.CurrentPage);
        Assert.IsNotNull(GameObject.Find("Buy With Money Button"));

        Press("Cancel Shortfall Button");
        Assert.IsFalse(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));
        Assert.AreEqual(20, PlayerState.Instance.RedStarRings);
        Assert.IsTrue(Engine.RunUntil(() => DialogSystem.Instance.Empty, 300), "the dialog closed");
    }

    // The team page's ability upgrade takes the price its button lists and raises the first
    // character's level; the confirmation names the character's new bonus.
    [Test]
    public void AnAbilityUpgradeTakesTheListedPriceAndRaisesTheLevel()
    {
        Boot();
        GiveRings(1500, 0);
        Press("Character Centre Button");
        int price = int.Parse(GameObject.Find("Upgrade Button/Cost").GetComponent<UnityEngine.UI.Text>().text);

        ((CharacterSelectPage)MenuSystem.Instance.CurrentPage).UpgradeAbilityLevel();
        Engine.Step(2);
        Assert.AreEqual(1500 - price, PlayerState.Instance.Rings);
        Assert.AreEqual(1, CharacterAbilityLevels.Instance.GetUpgradableLevel(CharacterDefines.Type.Sonic));
        Assert.AreEqual("Sonic now scores +10% more", DialogSystem.Instance.CurrentPage.GetComponent<DialogConfirmedPurchase>().m_AbilityDescription1);
    }

    #endregion

    #region Sprites

    // A durable sprite won as a prize, picked on the sprites page, evolved there for its
    // level's upgrade price in rings, then sold from its pop-up for its level's ring value.
    [Test]
    public void ASpriteWonIsEvolvedAndSoldOnTheSpritesPage()
    {
        Boot();
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();
        GiveRings(1000, 0);
        using (PlayerStateWriter writer = new PlayerStateWriter("prize"))
        {
            PrizeManager.Instance.AwardPrize(Vendor.Constants.DurableSpriteProductName, (int)DurableSprite.Level.Level4, false, writer);
        }
        Press("Sprites Button");
        SpriteSelectPage page = (SpriteSelectPage)MenuSystem.Instance.CurrentPage;
        page.OnInteractionButton(0);

        page.OnConfirmPayForEvolveClicked();
        Engine.Step(2);
        DurableSpriteInstance sprite = SpriteInventory.Instance.GetSpriteAsDurable(0);
        Assert.AreEqual(DurableSprite.Level.Level5, sprite.GetLevel());
        Assert.IsTrue(sprite.HasEvolved());
        Assert.AreEqual(500, PlayerState.Instance.Rings);

        page.OnSellSpriteButton();
        Press("Confirm Sprite Button");
        Assert.AreEqual(500 + sprite.RingBreakdownValue, PlayerState.Instance.Rings);
        Assert.AreEqual(0, SpriteInventory.Instance.GetNumSprites());
    }

    // The sprites page's add-slot pop-up's confirm buys the slot for its red star rings.
    [Test]
    public void TheAddSlotPopUpsConfirmBuysTheSlot()
    {
        Boot();
        SonicDash.FTUE.FTUEManager.Instance.SkipFTUETutorials();
        GiveRings(0, 10);
        Press("Sprites Button");
        ((SpriteSelectPage)MenuSystem.Instance.CurrentPage).OnAddSlotButton();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.sprite_inventory_popups));

        Press("Confirm Sprite Button");
        Assert.IsTrue(DialogSystem.Instance.Empty);
        Assert.AreEqual(5, PlayerState.Instance.RedStarRings);
    }

    #endregion

    #region Prize boxes

    /// <summary>Counts OnIncreaseXPLevel as the game's listeners (achievements) receive it.</summary>
    private sealed class XPLevelListener
    {
        public int Count;
        public XPLevelListener() { HLEventDispatch.RegisterInterest("OnIncreaseXPLevel", this); }
        private void Event_OnIncreaseXPLevel() { ++Count; }
    }

    // Bronze boxes claimed from the inbox, each landing one of its prize sets at random,
    // until its sprite set and its XP set have both landed; the XP raises the level.
    [Test]
    public void PrizeBoxesFromTheInboxLandTheirSpriteAndTheirXP_WhichRaisesTheLevel()
    {
        Boot();
        XPLevelListener levels = new XPLevelListener();
        for (int i = 0; i < 100 && (SpriteInventory.Instance.GetNumSprites() == 0 || PlayerState.Instance.XP == 0); ++i)
        {
            InboxManager.Instance.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, Vendor.Constants.BronzeBoxProductName, 1);
            InboxManager.Instance.ClaimPrize(PlayerState.Instance.LocalInboxItems[0]);
        }

        Assert.AreEqual(0, PlayerState.Instance.LocalInboxItems.Count);
        Assert.AreEqual(SpriteDefines.SpriteType.Consumable, SpriteInventory.Instance.GetSprite(0).Parent.Type);
        Assert.AreEqual(0, PlayerState.Instance.XP % 100);
        Assert.GreaterOrEqual(PlayerState.Instance.XPLevel, 1);
        Assert.AreEqual(PlayerState.Instance.XPLevel, levels.Count);

        // Three boxes sent at once are three entries of one box each.
        InboxManager.Instance.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, Vendor.Constants.BronzeBoxProductName, 3);
        Assert.AreEqual(new[] { 1, 1, 1 }, PlayerState.Instance.LocalInboxItems.Select(item => item.RewardInteger).ToArray());
    }

    #endregion

    #region Achievements

    // Unlocking a character (as a purchase does) completes the first-unlock achievement,
    // saved to the profile by its object's name.
    [Test]
    public void UnlockingACharacterAwardsTheUnlockAchievement()
    {
        Boot();
        Assert.AreEqual(0, AchievementsManager.Instance.CalcNumAchievementsUnlocked());

        CharacterUnLocks.Instance.UnLock(CharacterDefines.Type.Tails);
        Engine.Step();

        Assert.AreEqual(100f, PlayerState.Instance.AchievementProgress["Achievement_UnlockCharacter"]);
        Assert.AreEqual(1, AchievementsManager.Instance.CalcNumAchievementsUnlocked());
    }

    #endregion
}
