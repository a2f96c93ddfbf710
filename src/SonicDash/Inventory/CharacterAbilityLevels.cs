/*
 * Tracks each character's upgrade level and the score multipliers and bonus abilities tied to it,
 * as a scene singleton. On the player-state load-complete event it gathers ScoreMultiplier and
 * BonusAbilityObject components from its own GameObject and groups them into one
 * CharacterAbilityLevelData per character ID, kept in a list indexed by that ID. An upgrade starts
 * in UpgradeAbility, which asks the Vendor to buy the shared upgrade product and passes
 * CompleteLevelUpgrade as the result callback. On success that callback raises the level in player
 * state, fires OnCharacterAbilityLevelsChange, grants evolve XP at milestone levels and may open a
 * confirmation dialog. Levels live in PlayerState, so the data objects read them fresh on each
 * query, and most public getters fall back to a neutral value when the character ID is negative.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Lorsalio.Localisation;
using SonicDash.Inventory;
using SonicDash.Constants;
using SonicDash.Gameplay;
using static SonicDash.Gameplay.Scoring;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.XP;

namespace SonicDash.Inventory
{
    /// <summary>
    /// Derives from MonoSingleton, so other code reaches it through
    /// MonoSingleton&lt;CharacterAbilityLevels&gt;.Instance, the same way this class reaches
    /// Vendor, XPManager and PlayerStats.
    /// </summary>
    public class CharacterAbilityLevels : MonoSingleton<CharacterAbilityLevels>
    {
        /// <summary>
        /// Signature of the caller-supplied callback that UpgradeAbility stores and
        /// CompleteLevelUpgrade runs after a successful purchase.
        /// </summary>
        public delegate void ConfirmOperation();

        // fired when a character ability is upgraded
        public event Action<CharacterDefines.Type, CharacterAbilityLevelData> OnCharacterAbilityLevelsChange = (CharacterDefines.Type A_0, CharacterAbilityLevels.CharacterAbilityLevelData A_1) => { };

        /// <summary>
        /// Both thresholds are compared with the value GetUpgradableLevel returns:
        /// IsNextLevelLocked flags the step that lands on either one, and CompleteLevelUpgrade
        /// treats reaching either as an evolve milestone.
        /// </summary>
        [SerializeField]
        public int firstAbilityLockedLevel = 4;		// On reaching this level, is the first ability fully unlocked?
        [SerializeField]
        public int secondAbilityLockedLevel = 9;	// On reaching this level, is the second ability fully unlocked?

        /// <summary>
        /// Single Vendor product ID shared by every character's upgrade; the purchase index, not
        /// the ID, selects which level is being bought.
        /// </summary>
        [SerializeField]
        string m_characterUpgradeProductIDs = string.Empty;

        /// <summary>
        /// Set by each UpgradeAbility call that starts a purchase and invoked by
        /// CompleteLevelUpgrade on success; a second UpgradeAbility call before the first purchase
        /// completes replaces it.
        /// </summary>
        ConfirmOperation m_upgradeConfirmedCallback = null;

        /// <summary>
        /// Indexed by character ID. It stays null until Initialise runs on the load-complete event,
        /// so any lookup through the wrappers below before then throws.
        /// </summary>
        public List<CharacterAbilityLevelData> m_CharacterAbilityLevelsAmounts { get; private set; }

        /// <summary>
        /// Keeps the order GetComponents returned, which matters because CharacterAbilityLevelData
        /// treats element 0 as the upgradable multiplier for its character.
        /// </summary>
        List<ScoreMultiplier> GetCharacterScoreMultipliers(int characterID, ScoreMultiplier[] scoreMultipliers)
        {
            List<ScoreMultiplier> result = new List<ScoreMultiplier>();

            for (int i = 0; i < scoreMultipliers.Length; ++i)
            {
                int multiType = CharacterDefines.GetCharacterID(scoreMultipliers[i].AffectsCharacterType);
                if (multiType == characterID)
                {
                    result.Add(scoreMultipliers[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Same filter as GetCharacterScoreMultipliers, applied to bonus abilities such as combo
        /// multipliers and protections.
        /// </summary>
        List<BonusAbilityObject> GetCharacterBonusAbilities(int characterID, BonusAbilityObject[] comboMultipliers)
        {
            List<BonusAbilityObject> result = new List<BonusAbilityObject>();

            for (int i = 0; i < comboMultipliers.Length; ++i)
            {
                int multiType = CharacterDefines.GetCharacterID(comboMultipliers[i].AffectsCharacterType);
                if (multiType == characterID)
                {
                    result.Add(comboMultipliers[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Reports the primary ability as available for every character type.
        /// </summary>
        public bool IsPrimaryAbilityAvailable(CharacterDefines.Type character)
        {
            return true;
        }

        /// <summary>
        /// Looks one step ahead: with the default thresholds, a character at level 3 gets 3 + 1 =
        /// 4, which equals firstAbilityLockedLevel, so the method returns true.
        /// </summary>
        public bool IsNextLevelLocked(CharacterDefines.Type character)
        {
            int currentLevel = GetUpgradableLevel(character) + 1;

            if (currentLevel == firstAbilityLockedLevel || currentLevel == secondAbilityLockedLevel)
                return true;

            return false;
        }

        /// <summary>
        /// With ten multiplier levels, level 8 gives 9 &lt; 10 and can upgrade, while level 9 gives
        /// 10 and cannot, so the highest reachable level is the count minus one.
        /// </summary>
        public bool CanUpgrade(CharacterDefines.Type character)
        {
            if (character == CharacterDefines.Type.None)
                return false;

            int currentLevel = GetUpgradableLevel(character) + 1;
            int maxLevel = GetNumUpgradeLevels(character);

            if (currentLevel < maxLevel)
                return true;

            return false;
        }

        /// <summary>
        /// Vendor result callback for the purchase started in UpgradeAbility. A failed purchase
        /// returns false at once without touching state or running the stored callback.
        /// </summary>
        public bool CompleteLevelUpgrade(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            if (success == false)
                return false;

            // Upgrading the character
            CharacterSlotSpecificContent content = (CharacterSlotSpecificContent)context.Metadata;

            if (content.GetCharacter() != CharacterDefines.Type.None)
            {
                // Raises the stored level first, so every level read below sees the new value.
                DoUpgradeLevel(writer, content.GetCharacter());
                Analytics.Telemetry.A9_CharacterUpgrade(context);

                // If this step reached the last level, the fully-upgraded character count goes up
                // by one.
                if (CanUpgrade(content.GetCharacter()) == false)
                {
                    MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.CharactersFullyUpgraded, 1);
                }

                HLEventDispatch.GenerateEvent("OnUpgradeCharacter");
            }

            DialogConfirmedPurchase.DisplayProperties props = new DialogConfirmedPurchase.DisplayProperties();

            if (content != null)
            {
                props.m_character = content.GetCharacter();
                props.m_characterSpriteLabelID = CharacterDefines.GetLocalisedName(content.GetCharacter());

                // upgradeLevel is the level just reached. With the defaults, going from 3 to 4
                // sets firstAbilityUnlocked; with ten multiplier levels, reaching 9 sets both
                // secondAbilityUnlocked and reachedMaxUpgradeLevel.
                int upgradeLevel = GetUpgradableLevel(content.GetCharacter());

                bool firstAbilityUnlocked = (upgradeLevel == firstAbilityLockedLevel);                          // Evaluate to true if the first ability is now fully unlocked.
                bool secondAbilityUnlocked = (upgradeLevel == secondAbilityLockedLevel);                        // Evaluate to true if the second ability is now fully unlocked.
                bool reachedMaxUpgradeLevel = (upgradeLevel == GetNumUpgradeLevels(content.GetCharacter()) - 1);    // Evaluate to true if the user has reached the maximum upgrade level.

                if (firstAbilityUnlocked || secondAbilityUnlocked || reachedMaxUpgradeLevel)
                {
                    props.m_subTitleID = LanguageStringIdentifier.LABEL_EVOLVE_INFO;

                    // Reward the player with some extra XP for reaching a character's evolve level.
                    Vendor.RewardContext evolveRewardContext = new Vendor.RewardContext("XP");
                    // Second-milestone XP takes priority, then final XP, otherwise first-milestone
                    // XP; in the ten-level example, reaching 9 pays CharacterSecondEvolveXP rather
                    // than the final amount.
                    int evolveXP = MonoSingleton<XPManager>.Instance.CharacterFirstEvolveXP;
                    if (secondAbilityUnlocked)
                        evolveXP = MonoSingleton<XPManager>.Instance.CharacterSecondEvolveXP;
                    else if (reachedMaxUpgradeLevel)
                        evolveXP = MonoSingleton<XPManager>.Instance.CharacterFinalEvolveXP;
                    evolveRewardContext.Quantity = evolveXP;
                    // The XP is granted through the Vendor reward path using the same writer as
                    // the level change.
                    MonoSingleton<Vendor>.Instance.RewardContent(evolveRewardContext, writer, null, "CharacterEvolvedReward");
                }

                GetCharacterUpgradeAbilityString(content.GetCharacter(), ref props);

                // Starts at -1, so the dialog shows -1 when no multiplier value is found for this
                // character.
                float multiplier = -1f;
                GetUpgradableMultiplierValue(content.GetCharacter(), ref multiplier);
                props.m_upgradeNumber = multiplier;

                //can we show this? (menu might have changed scenes in the time it took to pay)
                if (upgradeLevel == 1 || firstAbilityUnlocked || secondAbilityUnlocked || reachedMaxUpgradeLevel)
                {
                    // Opens only on the first upgrade, at level 1, or at a milestone; other steps
                    // finish without a dialog.
                    DialogConfirmedPurchaseHelper.OpenDialogConfirmedPurchase(props);
                }
            }

            // Runs after every successful purchase, whether or not a dialog opened.
            if (m_upgradeConfirmedCallback != null)
                m_upgradeConfirmedCallback();

            return true;
        }

        /// <summary>
        /// Fills the ability name and description string IDs for the five listed characters; any
        /// other type gets None for both.
        /// </summary>
        void GetCharacterUpgradeAbilityString(CharacterDefines.Type character, ref DialogConfirmedPurchase.DisplayProperties props)
        {
            switch (character)
            {
                case CharacterDefines.Type.Sonic:
                    props.m_Ability1DescID = LanguageStringIdentifier.LABEL_SONIC_UPGRADE_DESC;
                    props.m_Ability1NameID = LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC;
                    break;

                case CharacterDefines.Type.Tails:
                    props.m_Ability1DescID = LanguageStringIdentifier.LABEL_TAILS_UPGRADE_DESC;
                    props.m_Ability1NameID = LanguageStringIdentifier.SCORE_MULTIPLIER_TAILS;
                    break;

                case CharacterDefines.Type.Knuckles:
                    props.m_Ability1DescID = LanguageStringIdentifier.LABEL_KNUCKLES_UPGRADE_DESC;
                    props.m_Ability1NameID = LanguageStringIdentifier.SCORE_MULTIPLIER_KNUCKLES;
                    break;

                case CharacterDefines.Type.Amy:
                    props.m_Ability1DescID = LanguageStringIdentifier.LABEL_AMY_UPGRADE_DESC;
                    props.m_Ability1NameID = LanguageStringIdentifier.SCORE_MULTIPLIER_AMY;
                    break;

                case CharacterDefines.Type.Sticks:
                    props.m_Ability1DescID = LanguageStringIdentifier.LABEL_STICKS_UPGRADE_DESC;
                    props.m_Ability1NameID = LanguageStringIdentifier.SCORE_MULTIPLIER_STICKS;
                    break;

                default:
                    props.m_Ability1DescID = LanguageStringIdentifier.None;
                    props.m_Ability1NameID = LanguageStringIdentifier.None;
                    break;
            }
        }

        /// <summary>
        /// Starts a purchase of the next level. Nothing is bought when CanUpgrade fails, and in
        /// that case confirmCallback is neither stored nor run.
        /// </summary>
        public void UpgradeAbility(CharacterDefines.Type character, CharacterSlotSpecificContent characterContent, ConfirmOperation confirmCallback)
        {
            string productId;
            int index;
            // The index is the current level, and it becomes the purchase index that selects the
            // cost tier, matching what CalcNextAbilityLevelCost reports.
            CalcNextAbilityProductID(character, out productId, out index);

            if (CanUpgrade(character))
            {
                Vendor.PurchaseContext context = new Vendor.PurchaseContext(productId);
                context.Quantity = 1;
                // Lets the Vendor prompt the player when they cannot afford the upgrade.
                context.PromptWhenShortOfFunds = true;
                context.Metadata = characterContent;
                context.PurchaseIndex = index;
                m_upgradeConfirmedCallback = confirmCallback;

                MonoSingleton<Vendor>.Instance.AttemptPurchase(context, CompleteLevelUpgrade);
            }
        }

        /// <summary>
        /// Raises the level in player state and then notifies listeners with the character's data
        /// entry, whose getters already see the new level.
        /// </summary>
        public void DoUpgradeLevel(PlayerStateWriter writer, CharacterDefines.Type character)
        {
            int charID = CharacterDefines.GetCharacterID(character);
            UpgradableLevel_Increase(writer, character);

            OnCharacterAbilityLevelsChange(character, m_CharacterAbilityLevelsAmounts[charID]);
        }

        /// <summary>
        /// Initialisation waits for the PlayerStateLoadComplete event, whose handler is
        /// Event_PlayerStateLoadComplete, rather than running here, so the data list exists only
        /// after player state has loaded.
        /// </summary>
        protected virtual void Start()
        {
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
        }

        /// <summary>
        /// Rebuilds the per-character list from scratch, replacing any earlier list.
        /// </summary>
        void Initialise()
        {
            // One fewer than the enum's member count. The loop then fills IDs 0 to count minus one
            // in order, so list index i holds ID i, which every charID lookup relies on.
            int characterCount = SonicDash.Utils.EnumUtilities.GetCount<CharacterDefines.Type>() - 1;
            m_CharacterAbilityLevelsAmounts = new List<CharacterAbilityLevelData>(characterCount);

            // Reads components from this GameObject only; each one is assigned to a character by
            // its AffectsCharacterType.
            ScoreMultiplier[] abilities = GetComponents<ScoreMultiplier>();
            BonusAbilityObject[] comboAbilities = GetComponents<BonusAbilityObject>();

            for (int i = 0; i < characterCount; ++i)
            {
                List<ScoreMultiplier> characterMultipliers = GetCharacterScoreMultipliers(i, abilities);
                List<BonusAbilityObject> characterComboMultipliers = GetCharacterBonusAbilities(i, comboAbilities);

                CharacterAbilityLevelData characterMultiplierLevelData = new CharacterAbilityLevelData(CharacterDefines.GetCharacteTypeFromID(i), characterMultipliers, characterComboMultipliers);
                m_CharacterAbilityLevelsAmounts.Add(characterMultiplierLevelData);
            }
        }

        /// <summary>
        /// Builds the data list first, then lets each character entry evaluate its bonus lock
        /// status.
        /// </summary>
        private void Event_PlayerStateLoadComplete(PlayerState state)
        {
            Initialise();

            for (int i = 0; i < m_CharacterAbilityLevelsAmounts.Count; i++)
            {
                m_CharacterAbilityLevelsAmounts[i].EvaluateBonusLockStatus();
            }
        }

        /// <summary>
        /// Per-character bundle of score multipliers and bonus abilities. The level is not stored
        /// here; it is read from PlayerState.Instance each time.
        /// </summary>
        public class CharacterAbilityLevelData
        {
            public List<ScoreMultiplier> m_scoreMultipliers;
            List<BonusAbilityObject> m_bonusAbilityObjects;
            CharacterDefines.Type m_characterType;

            /// <summary>
            /// Keeps references to the given lists rather than copies.
            /// </summary>
            public CharacterAbilityLevelData(CharacterDefines.Type characterType, List<ScoreMultiplier> scoreMultipliers, List<BonusAbilityObject> bonusAbilityObjects)
            {
                m_scoreMultipliers = scoreMultipliers;
                m_bonusAbilityObjects = bonusAbilityObjects;
                m_characterType = characterType;
            }

            /// <summary>
            /// The level count comes from the first multiplier, so the list needs at least one
            /// element or this throws.
            /// </summary>
            public int GetNumScoreMultipliers()
            {
                return m_scoreMultipliers[0].GetNumMultipliers();
            }

            /// <summary>
            /// Returns an empty string when the character has no score multipliers, as the
            /// short-name, value and prefix getters below also do.
            /// </summary>
            public string GetUpgradableName()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return HLLanguage.Strings.GetString(m_scoreMultipliers[0].AbilityNameStringID);
                }

                return string.Empty;
            }

            public string GetUpgradableNameShort()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return HLLanguage.Strings.GetString(m_scoreMultipliers[0].AbilityNameShortStringID);
                }

                return string.Empty;
            }

            public LanguageStringIdentifier GetUpgradableNameShortStringId()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    // Parses the short-name string into the enum; Enum.Parse throws if the string
                    // names no member.
                    LanguageStringIdentifier id = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_scoreMultipliers[0].AbilityNameShortStringID);
                    return id;
                }

                return LanguageStringIdentifier.None;
            }

            /// <summary>
            /// Turns the multiplier into a rounded percentage: 1.25 gives 25, and 1.155 gives 15.5
            /// + 0.5 = 16 after the int cast. The result is then inserted into the localised format
            /// string.
            /// </summary>
            public string GetScoreMulitplierPercentage()
            {
                string description = HLLanguage.Strings.GetString(m_scoreMultipliers[0].AbilityMultiplierStringID);
                float percentage = 100 * (m_scoreMultipliers[0].GetMultiplier() - 1f);
                string formatted = string.Format(description, (int)(percentage + 0.5f));
                return formatted;
            }

            public string GetUpgradableValue()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].GetMultiplier().ToString();
                }

                return string.Empty;
            }

            /// <summary>
            /// -1 signals that the character has no multiplier.
            /// </summary>
            public float GetUpgradableValueRaw()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].GetMultiplier();
                }

                return -1;
            }

            /// <summary>
            /// Same as GetUpgradableValue, but reports the first multiplier's next-level value.
            /// </summary>
            public string GetNextUpgradableValue()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].GetNextMultiplier().ToString();
                }

                return string.Empty;
            }

            public float GetNextUpgradableValueRaw()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].GetNextMultiplier();
                }

                return -1;
            }

            public string GetUpgradableValuePrefix()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].AbilityValuePrefix;
                }

                return string.Empty;
            }

            /// <summary>
            /// Reads the current state from PlayerState.Instance, raises its level and stores it
            /// back through the writer's PlayerState. The lock status is then re-evaluated for the
            /// new level.
            /// </summary>
            public void UpgradableLevelIncrease(PlayerStateWriter writer)
            {
                CharacterState state = PlayerState.Instance.GetCharacterState(m_characterType);
                state.IncreaseUpgradeLevel();
                writer.PlayerState.SetCharacterState(m_characterType, state);

                EvaluateBonusLockStatus();
            }

            public void UpgradableLevelDecrease(PlayerStateWriter writer)
            {
                CharacterState state = PlayerState.Instance.GetCharacterState(m_characterType);
                state.DecreaseUpgradeLevel();
                writer.PlayerState.SetCharacterState(m_characterType, state);

                EvaluateBonusLockStatus();
            }

            /// <summary>
            /// Read live on every call, so it reflects the last SetCharacterState.
            /// </summary>
            public int GetUpgradableLevel()
            {
                return PlayerState.Instance.GetCharacterState(m_characterType).UpgradableLevel;
            }

            /// <summary>
            /// Adds the values of all multipliers matching the criteria rather than multiplying
            /// them: 1.2 and 1.5 give 2.7. Dash-only multipliers count only while Dashing reports
            /// IsDashing.
            /// </summary>
            public float GetScoreMultiplier(ScoreCriteria criteria)
            {
                float result = 0f;

                for (int i = 0; i < m_scoreMultipliers.Count; ++i)
                {
                    if (m_scoreMultipliers[i].AffectsScoreModifier == criteria)
                    {
                        if (m_scoreMultipliers[i].OnlyActiveDuringDash)
                        {
                            if (MonoSingleton<Dashing>.Instance.IsDashing)
                            {
                                result += m_scoreMultipliers[i].GetMultiplier();
                            }
                        }
                        else
                        {
                            result += m_scoreMultipliers[i].GetMultiplier();
                        }
                    }
                }

                // A sum of zero, meaning no match, becomes the neutral 1.
                return result == 0f ? 1f : result;
            }

            /// <summary>
            /// Indexes the first multiplier directly, so an empty list throws.
            /// </summary>
            public float GetScoreMultiplierAtLevel(int level)
            {
                return m_scoreMultipliers[0].GetMultiplierAtLevel(level);
            }

            /// <summary>
            /// Adds the Multiplier of each enabled, unlocked combo multiplier for the criteria, so
            /// values of 2 and 3 give 5. No match returns the neutral 1.
            /// </summary>
            public int GetComboCountMultiplier(ScoreCriteria criteria)
            {
                int result = 0;

                for (int i = 0; i < m_bonusAbilityObjects.Count; ++i)
                {
                    // Compares exact runtime types, so a subclass of ComboCountMultiplier is not
                    // counted.
                    if (m_bonusAbilityObjects[i].enabled && m_bonusAbilityObjects[i].Unlocked && (m_bonusAbilityObjects[i].GetType() == typeof(ComboCountMultiplier)))
                    {
                        ComboCountMultiplier properMultiplier = (ComboCountMultiplier)m_bonusAbilityObjects[i];
                        if (properMultiplier.AffectsScoreModifier == criteria)
                        {
                            result += properMultiplier.Multiplier;
                        }
                    }
                }

                return result == 0 ? 1 : result;

            }

            /// <summary>
            /// True as soon as one enabled, unlocked ProtectionAbility of that exact type covers
            /// the threat; false otherwise.
            /// </summary>
            public bool GetProtectedAgainst(ProtectionAbility.ThreatType protectedAgainst)
            {

                for (int i = 0; i < m_bonusAbilityObjects.Count; ++i)
                {
                    if (m_bonusAbilityObjects[i].enabled && m_bonusAbilityObjects[i].Unlocked && (m_bonusAbilityObjects[i].GetType() == typeof(ProtectionAbility)))
                    {
                        ProtectionAbility protectionAbility = (ProtectionAbility)m_bonusAbilityObjects[i];
                        if (protectionAbility.ProtectsAgainst == protectedAgainst)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            public void EvaluateBonusLockStatus()
            {
            }
        }

        /// <summary>
        /// Returns true and sets intProperty when the charName-prefixed key is valid. Otherwise it
        /// returns false and leaves intProperty untouched.
        /// </summary>
        bool GetProperty(HLPropertyList propertyList, ref int intProperty, string charName, string propertyNameTag)
        {
            if (propertyList.PropertyValid(charName + propertyNameTag))
            {
                intProperty = propertyList.AsInt(propertyNameTag);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Every character shares the one product ID; the index is the current level, so cost index
        /// 0 prices the step from level 0 to level 1.
        /// </summary>
        void CalcNextAbilityProductID(CharacterDefines.Type character, out string productID, out int index)
        {
            index = GetUpgradableLevel(character);
            productID = m_characterUpgradeProductIDs;
        }

        /// <summary>
        /// Returns -1 when the product is missing or has no cost at this index; the cost type is
        /// discarded.
        /// </summary>
        public int CalcNextAbilityLevelCost(CharacterDefines.Type character)
        {
            // Get upgrade product cost
            string productId;
            int index;
            CalcNextAbilityProductID(character, out productId, out index);

            VendorProduct vendorProduct = MonoSingleton<Vendor>.Instance.GetProduct(productId);

            if (vendorProduct != null && vendorProduct.GetSupportsProductCostIndex(index))
            {
                int cost;
                VendorProduct.ProductCost.Type costType;
                vendorProduct.CalculateCost(index, out cost, out costType);

                return cost;
            }

            return -1;
        }

        /// <summary>
        /// Asks four controllers in a fixed order, and the first one that fills name wins; Knuckles
        /// then falls back to a fixed localised string. On false, name is left as passed in.
        /// </summary>
        public bool GetSignatureAbilityName(CharacterDefines.Type charType, ref string name)
        {
            if (MonoSingleton<BonusReviveController>.Instance.GetName(charType, ref name))
                return true;

            if (MonoSingleton<DashAttackController>.Instance.GetName(charType, ref name))
                return true;

            if (MonoSingleton<Magnetizer>.Instance.GetName(charType, ref name))
                return true;

            if (MonoSingleton<UnbreakableComboController>.Instance.GetName(charType, ref name))
                return true;

            if (charType == CharacterDefines.Type.Knuckles)
            {
                name = HLLanguage.Strings.GetString(LanguageStringIdentifier.SIGNATURE_ABILITY_KNUCKLES);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each wrapper from here on maps the type to an ID and indexes the list only for a
        /// non-negative ID; otherwise it returns a neutral default or leaves the ref argument as
        /// passed in.
        /// </summary>
        public int GetNumUpgradeLevels(CharacterDefines.Type charType)
        {
            int charID = CharacterDefines.GetCharacterID(charType);

            if (charID >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charID].GetNumScoreMultipliers();
            }

            return 0;
        }

        /// <summary>
        /// Does nothing for a negative ID.
        /// </summary>
        public void UpgradableLevel_Increase(PlayerStateWriter writer, CharacterDefines.Type charType)
        {
            int charID = CharacterDefines.GetCharacterID(charType);

            if (charID >= 0)
            {
                m_CharacterAbilityLevelsAmounts[charID].UpgradableLevelIncrease(writer);
            }
        }

        public void UpgradableLevel_Decrease(PlayerStateWriter writer, CharacterDefines.Type charType)
        {
            int charID = CharacterDefines.GetCharacterID(charType);

            if (charID >= 0)
            {
                m_CharacterAbilityLevelsAmounts[charID].UpgradableLevelDecrease(writer);
            }
        }

        /// <summary>
        /// Returns 0 for a negative ID.
        /// </summary>
        public int GetUpgradableLevel(CharacterDefines.Type charType)
        {
            int charID = CharacterDefines.GetCharacterID(charType);

            if (charID >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charID].GetUpgradableLevel();
            }

            return 0;
        }

        /// <summary>
        /// Returns 1, which leaves scores unchanged, when the ID is negative.
        /// </summary>
        public float GetUpgradableMultiplier(CharacterDefines.Type character, ScoreCriteria criteria)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charID].GetScoreMultiplier(criteria);
            }

            return 1f;
        }

        /// <summary>
        /// Unlike the other ref getters, this one sets an empty string on a negative ID instead of
        /// leaving the argument as passed in.
        /// </summary>
        public void GetScoreMultiplierPercentage(CharacterDefines.Type character, ref string percentage)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                percentage = m_CharacterAbilityLevelsAmounts[charID].GetScoreMulitplierPercentage();
            }
            else
            {
                percentage = string.Empty;
            }
        }

        /// <summary>
        /// name is left unchanged for a negative ID.
        /// </summary>
        public void GetUpgradableMultiplierName(CharacterDefines.Type character, ref string name)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charID].GetUpgradableName();
            }
        }

        public void GetUpgradableMultiplierNameShort(CharacterDefines.Type character, ref string name)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charID].GetUpgradableNameShort();
            }
        }

        public LanguageStringIdentifier GetUpgradableMultiplierNameShortStringId(CharacterDefines.Type character)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charID].GetUpgradableNameShortStringId();
            }

            return LanguageStringIdentifier.None;
        }

        /// <summary>
        /// String overload; the float overload below returns the raw multiplier, or -1 when the
        /// character has none.
        /// </summary>
        public void GetUpgradableMultiplierValue(CharacterDefines.Type character, ref string name)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charID].GetUpgradableValue();
            }
        }

        public void GetUpgradableMultiplierValue(CharacterDefines.Type character, ref float number)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                number = m_CharacterAbilityLevelsAmounts[charID].GetUpgradableValueRaw();
            }
        }

        public void GetNextUpgradableMultiplierValue(CharacterDefines.Type character, ref string name)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charID].GetNextUpgradableValue();
            }
        }

        public void GetNextUpgradableMultiplierValue(CharacterDefines.Type character, ref float number)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                number = m_CharacterAbilityLevelsAmounts[charID].GetNextUpgradableValueRaw();
            }
        }

        public void GetUpgradableMultiplierValuePrefix(CharacterDefines.Type character, ref string name)
        {
            int charID = CharacterDefines.GetCharacterID(character);

            if (charID >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charID].GetUpgradableValuePrefix();
            }
        }

        /// <summary>
        /// Returns 1 for a negative ID, matching the data object's neutral result.
        /// </summary>
        public int GetBonusAbilityMultiplier(ScoreCriteria criteria, CharacterDefines.Type charType)
        {
            int charID = CharacterDefines.GetCharacterID(charType);

            if (charID >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charID].GetComboCountMultiplier(criteria);
            }

            return 1;
        }

        /// <summary>
        /// No protection for a negative ID.
        /// </summary>
        public bool GetBonusAbilityProtectedAgainst(ProtectionAbility.ThreatType protectedAgainst, CharacterDefines.Type charType)
        {
            int charID = CharacterDefines.GetCharacterID(charType);

            if (charID >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charID].GetProtectedAgainst(protectedAgainst);
            }

            return false;
        }

        /// <summary>
        /// Hands the character's current upgrade level to the animation controller; a negative ID
        /// leaves it unchanged.
        /// </summary>
        public void CheckAbilityStatus(SonicDash.Player.Components.AnimationController animController, CharacterDefines.Type charType)
        {
            int charID = CharacterDefines.GetCharacterID(charType);

            if (charID >= 0)
            {
                animController.UpgradableAbilityLevel(m_CharacterAbilityLevelsAmounts[charID].GetUpgradableLevel());
            }
        }
    }
}
