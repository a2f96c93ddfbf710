/*
 * Runs the sprite inventory page: a grid of sprite buttons, a three-entry team roster, and the
 * sell, upgrade, evolve and row-unlock flows. Grid positions map to SpriteInventory indices
 * through m_inventoryIndices, and each roster slot in m_spriteSlots holds a grid position, or -1
 * when empty. Show builds the grid, maps the saved team onto it and selects the active slot's
 * sprite. Hide saves the roster if it was edited, then destroys the grid. Rebuilds are deferred:
 * RebuildInventory clears the grid and LateUpdate rebuilds it, and each build flags Update to
 * place the add-row button. The grid helpers find items by child order, so grid position and
 * sibling index must stay in step.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Lorsalio.Localisation;
using SonicDash.Analytics;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.Constants;

namespace SonicDash.UI.Content
{

    /// <summary>
    /// Singleton menu page, reachable through Instance once Awake has run; most handlers are public
    /// entry points for UI buttons and vendor callbacks.
    /// </summary>
    public class SpriteSelectPage : MenuPage
    {
        /// <summary>
        /// Roster slot that equip actions and the slot images act on; Awake starts it at 1, and
        /// SlotChanged moves it.
        /// </summary>
        int m_selectedSlot;
        public int SelectedSlot
        {
            get { return m_selectedSlot; }
            private set { m_selectedSlot = value; }
        }

        /// <summary>
        /// Placeholder text until OnTeamChanged fills it with the localised name of the selected
        /// sprite; the sell and evolve dialogs reuse this cached value.
        /// </summary>
        string m_currentSpriteName = "Sprite Name";
        public string CurrentSpriteName
        {
            get { return m_currentSpriteName; }
            private set { m_currentSpriteName = value; }
        }

        /// <summary>
        /// Ability text for the selected sprite's current level, built in OnTeamChanged by
        /// formatting the localised ability template with the current effect string.
        /// </summary>
        string m_currentSpriteAbility = "Sprite Ability";
        public string CurrentSpriteAbility
        {
            get { return m_currentSpriteAbility; }
            private set { m_currentSpriteAbility = value; }
        }

        /// <summary>
        /// The same ability template formatted with the next level's effect; for consumables the
        /// effect is empty. The evolve results dialog shows this as the new ability.
        /// </summary>
        string m_nextSpriteAbility = "Sprite Ability";
        public string NextSpriteAbility
        {
            get { return m_nextSpriteAbility; }
            private set { m_nextSpriteAbility = value; }
        }

        /// <summary>
        /// Localised "next upgrade" line formatted with the next level's effect.
        /// </summary>
        string m_nextUgradeAbility = "Next Upgrade Ability";
        public string NextUpgradeAbility
        {
            get { return m_nextUgradeAbility; }
            private set { m_nextUgradeAbility = value; }
        }

        /// <summary>
        /// One-based level as text (zero-based level 0 shows "1"); empty when the selection is not
        /// a durable sprite.
        /// </summary>
        string m_currentSpriteLevel = "LVL";
        public string CurrentSpriteLevel
        {
            get { return m_currentSpriteLevel; }
            private set { m_currentSpriteLevel = value; }
        }

        /// <summary>
        /// Ring value of the selected sprite, copied from RingBreakdownValue in OnTeamChanged; the
        /// default applies only before any sprite is selected.
        /// </summary>
        int m_currentSpriteSalePrice = 1000;
        public int CurrentSpriteSalePrice
        {
            get { return m_currentSpriteSalePrice; }
            private set { m_currentSpriteSalePrice = value; }
        }

        /// <summary>
        /// Grid position of the selected sprite, or -1 for none; it is remapped across rebuilds and
        /// removals so it keeps pointing at the same sprite.
        /// </summary>
        int m_selectedGridIndex = -1;
        /// <summary>
        /// Recipe ingredient that the next grid click in evolve mode fills; a negative value passed
        /// to OnEvolveIngredientClicked leaves evolve mode.
        /// </summary>
        int m_evolveIngredient = -1;
        /// <summary>
        /// Recipe entry the grid is currently filtered by; non-null means FilterInventory hides
        /// items that cannot satisfy it.
        /// </summary>
        SpriteEvolveIngredient m_evolveFilter;
        /// <summary>
        /// One grid position per recipe ingredient, -1 while unfilled; its length equals the recipe
        /// count when RefreshEvolveRecipes resets it.
        /// </summary>
        int[] m_evolveIngredients;
        bool m_evolvePanelActive = false;
        /// <summary>
        /// Set when the roster is edited; Hide writes the team only while it is set, and SaveTeam
        /// and DialogGeneralInformationConfirm clear it.
        /// </summary>
        bool m_dirty = false;
        /// <summary>
        /// Sprite whose upgrade is in flight, kept so UpgradeConfirmed, which only receives vendor
        /// arguments, knows which sprite to complete.
        /// </summary>
        DurableSpriteInstance m_currentUpgradingSprite;
        public DurableSpriteInstance CurrentUpgradingSprite
        {
            get { return m_currentUpgradingSprite; }
        }

        /// <summary>
        /// Zero-based level of the selected durable sprite, 0 otherwise.
        /// </summary>
        int m_currentSpriteUpgradeIndex = 0;
        public int CurrentSpriteUpgradeIndex
        {
            get { return m_currentSpriteUpgradeIndex; }
            private set { m_currentSpriteUpgradeIndex = value; }
        }

        [SerializeField]
        UnityEvent m_onUpgradeConfirmed;

        [SerializeField]
        UnityEvent m_onSpriteEvolved;

        [SerializeField]
        UnityEvent m_onDurableSpriteSelected;

        [SerializeField]
        UnityEvent m_onConsumableSpriteSelected;

        [SerializeField]
        UnityEvent m_onNoSpriteSelected;

        [SerializeField]
        UnityEvent m_onSpriteSold;

        [SerializeField]
        UnityEvent m_onSpriteEquipped;

        [SerializeField]
        UnityEvent m_onSpriteUnequipped;

        [SerializeField]
        Button m_upgradeLevelButton;

        [SerializeField]
        Button m_evolveLevelButton;

        /// <summary>
        /// Level pip indicators and their backgrounds; UpdateSpriteLevel indexes both arrays with
        /// the same index, so m_spriteLevelPipsBack needs at least as many entries as
        /// m_spriteLevelPips.
        /// </summary>
        [SerializeField]
        PropertyReference[] m_spriteLevelPips;

        [SerializeField]
        PropertyReference[] m_spriteLevelPipsBack;

        [SerializeField]
        GameObject m_spriteButtonPrefab;

        [SerializeField]
        GridLayoutGroup m_spriteGrid;

        /// <summary>
        /// Items per grid row. Buying a row unlocks this many slots, and dividing the unlocked
        /// count by it gives the row number used for pricing.
        /// </summary>
        [SerializeField]
        private int m_gridRowSize = 4;
        public int m_numEmptySlots = 1;
        /// <summary>
        /// Image per roster slot, indexed by slot number, so it needs at least as many entries as
        /// m_spriteSlots.
        /// </summary>
        public SpriteSlotImageSelector[] m_spriteSlotImageSelectors = new SpriteSlotImageSelector[3];

        [SerializeField]
        SpriteImageSelector m_evolveCurrentImage;

        [SerializeField]
        SpriteImageSelector m_evolveEvolvedImage;

        [SerializeField]
        SpriteImageSelector m_infoPanelImage;

        [SerializeField]
        SpriteImageSelector m_buttonPanelImage;

        [SerializeField]
        SpriteEvolveRequirements m_infoEvolveRequirements;

        [SerializeField]
        SpriteEvolveRequirements m_evolveEvolveRequirements;

        [SerializeField]
        PropertyReference m_evolveHint;

        [SerializeField]
        PropertyReference m_evolveButtonInterable;

        [SerializeField]
        PropertyReference m_evolveRedRingCost;

        /// <summary>
        /// Template for the add-row button; Awake hides it and SetAddRowButton places active copies
        /// inside grid items.
        /// </summary>
        [SerializeField]
        private GameObject m_addRowButton;
        /// <summary>
        /// Roster as grid positions; m_spriteSlotsAtStart is the snapshot from the last save, which
        /// DialogGeneralInformationConfirm restores to discard edits.
        /// </summary>
        int[] m_spriteSlots = new int[3];
        int[] m_spriteSlotsAtStart = new int[3];

        [SerializeField]
        private LanguageStringIdentifier m_nextUpgradeString;

        /// <summary>
        /// Next-upgrade text object, hidden by OnTeamChanged once the level check fails.
        /// </summary>
        [SerializeField]
        private Text m_nextUpgradeObject;

        /// <summary>
        /// Pairs each sprite with its inventory index, so sorting the array keeps the
        /// grid-to-inventory mapping.
        /// </summary>
        struct InventorySpriteTemp
        {
            public int m_index;
            public SpriteInstance m_sprite;
        };

        /// <summary>
        /// Grid position to SpriteInventory index. BuildInventory rebuilds it after sorting, and
        /// OnSpriteRemoved shifts it and marks its last entry -1.
        /// </summary>
        int[] m_inventoryIndices;

        /// <summary>
        /// Deferred-work flags: m_setAddRow is handled in Update and m_buildInventory in
        /// LateUpdate.
        /// </summary>
        private bool m_setAddRow, m_buildInventory;

        /// <summary>
        /// Grid index of the sprite awaiting sale confirmation.
        /// </summary>
        int m_spriteToSellIndex = -1;

        /// <summary>
        /// Comparer class to order sprite items by sort weighting, then by level.
        /// </summary>
        private class SpriteItemComparer : IComparer<InventorySpriteTemp>
        {
            /// <summary>
            /// Comparer method used when sorting sprites.
            /// </summary>
            /// <param name="lhs">Left-hand-side sprite.</param>
            /// <param name="rhs">Right-hand-side sprite.</param>
            /// <returns>Sort weighting comparison, then Durable sprite levels
            /// if sorting weighting between the two sprites matches.</returns>
            public int Compare(InventorySpriteTemp lhs, InventorySpriteTemp rhs)
            {
                // Arguments are reversed so higher SortWeighting sorts first; weights 5 (lhs) and
                // 2 (rhs) give 2.CompareTo(5) = -1, putting lhs ahead.
                int compare = rhs.m_sprite.Parent.SortWeighting.CompareTo(lhs.m_sprite.Parent.SortWeighting);
                // Ties are broken by level only when both sprites are durable; other ties stay
                // equal, and Array.Sort does not keep their original order.
                if (compare == 0 &&
                    lhs.m_sprite.Parent.Type == Constants.SpriteDefines.SpriteType.Durable &&
                    rhs.m_sprite.Parent.Type == Constants.SpriteDefines.SpriteType.Durable)
                {
                    DurableSpriteInstance first = lhs.m_sprite as DurableSpriteInstance;
                    DurableSpriteInstance second = rhs.m_sprite as DurableSpriteInstance;
                    // Again reversed, so a higher level comes first among equally weighted
                    // durables.
                    compare = second.GetLevel().CompareTo(first.GetLevel());
                }
                return compare;
            }
        }

        /// <summary>
        /// Resolves ingredient slot to grid position, grid position to inventory index, and
        /// inventory index to sprite; returns null when the slot is unfilled (-1) or any step is
        /// out of range.
        /// </summary>
        public SpriteInstance GetEvolveIngredient(int index)
        {
            if (m_evolveIngredients != null && index >= 0 && index < m_evolveIngredients.Length && m_evolveIngredients[index] >= 0 && m_evolveIngredients[index] < m_inventoryIndices.Length)
            {
                int spriteIndex = m_inventoryIndices[m_evolveIngredients[index]];
                if (spriteIndex >= 0 && spriteIndex < SpriteInventory.Instance.GetNumSprites())
                {
                    return SpriteInventory.Instance.GetSprite(spriteIndex);
                }
            }

            return null;
        }

        /// <summary>
        /// Switching the roster slot selects the sprite in that slot; an empty slot (-1) fails
        /// SelectSprite's range check and clears the selection. Choosing the current slot does
        /// nothing.
        /// </summary>
        public void SlotChanged(int slot)
        {
            if (slot != m_selectedSlot)
            {
                m_selectedSlot = slot;
                SelectSprite(m_spriteSlots[slot]);
            }
        }

        /// <summary>
        /// Linear search of the roster for a grid position; slotIndex is written only on a match,
        /// so callers keep their default otherwise.
        /// </summary>
        bool IsEquipped(int inventoryIndex, ref int slotIndex)
        {
            for (int i = 0; i < m_spriteSlots.Length; ++i)
            {
                if (m_spriteSlots[i] == inventoryIndex)
                {
                    slotIndex = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Toggles the selected grid sprite in the active roster slot: an unequipped sprite
        /// replaces the slot's occupant, and an equipped sprite either moves into an empty active
        /// slot or the active slot is cleared.
        /// </summary>
        public void OnEquipButton()
        {
            if (m_selectedGridIndex != -1)
            {
                int equippedSlot = -1;

                // Grid positions at or beyond the player's sprite count hold no sprite (empty or
                // locked padding), so nothing is equipped.
                if (PlayerState.Instance.SpriteInventoryState.Count <= m_selectedGridIndex)
                {
                    return;
                }

                //Selected grid item is not currently equipped, make it equip to active slot (and make it unequip something if needed)
                if (!IsEquipped(m_selectedGridIndex, ref equippedSlot))
                {
                    // The displaced occupant loses its equipped marker before the slot is
                    // overwritten.
                    if (m_spriteSlots[m_selectedSlot] != -1)
                    {
                        GridItemSetEquip(m_spriteSlots[m_selectedSlot], false);
                    }

                    m_spriteSlots[m_selectedSlot] = m_selectedGridIndex;

                    GridItemSetEquip(m_selectedGridIndex, true);

                    // Refreshes images, texts and duplicate locks for the new roster, and marks
                    // the team for saving on Hide.
                    OnTeamChanged();
                    m_dirty = true;
                }
                else
                {
                    //Selected sprite is equipped, if for some reason the active slot is empty, swap the two slots and make do
                    if (m_spriteSlots[m_selectedSlot] == -1)
                    {
                        // The sprite sits in another slot while the active slot is empty, so it is
                        // taken out of the other slot first and ends up in only one slot.
                        GridItemSetEquip(m_spriteSlots[equippedSlot], false);
                        m_spriteSlots[equippedSlot] = -1;

                        m_spriteSlotImageSelectors[equippedSlot].Reset(true);

                        m_spriteSlots[m_selectedSlot] = m_selectedGridIndex;
                        GridItemTriggerEvent(m_selectedGridIndex, SpriteGridItemEvents.Event.OnSelect);
                        GridItemSetEquip(m_selectedGridIndex, true);
                    }
                    else
                    {
                        // Clears the active slot, whichever equipped sprite it holds.
                        UnEquipSpriteFromRoster(m_selectedSlot);
                    }

                    OnTeamChanged();
                    m_dirty = true;
                }
            }
        }

        /// <summary>
        /// Returns false for locked items and for types at or below Empty in the enum order;
        /// otherwise it either fills the active evolve ingredient or selects the clicked sprite.
        /// </summary>
        public bool OnInteractionButton(int gridIndex)
        {
            var type = SpriteGridItem.Type.None;
            GridItemGetType(gridIndex, ref type, true);
            if (GridItemLocked(gridIndex) || type <= SpriteGridItem.Type.Empty)
            {
                return false;
            }

            //Evolve mode: the clicked item fills the active ingredient
            if (m_evolvePanelActive)
            {
                if (m_evolveFilter != null)
                {
                    if (m_evolveIngredients != null)
                    {
                        if (m_evolveIngredient >= 0 && m_evolveIngredient < m_evolveIngredients.Length)
                        {
                            // Stores the grid position, refilters so the chosen item disappears
                            // from the grid, refreshes the requirement widgets without resetting
                            // ingredients (false), and re-evaluates whether every ingredient is
                            // filled.
                            m_evolveIngredients[m_evolveIngredient] = gridIndex;
                            FilterInventory();
                            RefreshEvolveRecipes(false);
                            RefreshEvolveButton();
                        }
                    }
                }
            }
            //Standard mode
            else if (gridIndex != m_selectedGridIndex)
            {
                // Positions past the sprite count are padding items with no inventory entry, so
                // they are not selected.
                if (gridIndex >= 0 && gridIndex < m_inventoryIndices.Length)
                {
                    SelectSprite(gridIndex);
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the sale confirmation for the selected sprite. The grid position is stored in
        /// m_spriteToSellIndex so the confirmation callback acts on the same sprite.
        /// </summary>
        public void OnSellSpriteButton()                
        {
            DialogSpriteInventory.DisplayProperties properties = new DialogSpriteInventory.DisplayProperties();
            properties.m_confirmationCallback = OnSellSpriteConfirmed;
            properties.m_displayMode = DialogSpriteInventory.Mode.SpriteConfirmation;

            m_spriteToSellIndex = m_selectedGridIndex; //assume the menu is set up so we'll have a sprite at this selected grid item

            SpriteInstance target = null;
            if (m_spriteToSellIndex >= 0 && m_spriteToSellIndex < m_inventoryIndices.Length)
            {
                target = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_spriteToSellIndex]);
            }

            if (target == null)
            {
                return; //shouldn't get here?
            }

            // Both m_price and m_salePrice come from RingBreakdownValue, because
            // CurrentSpriteSalePrice is copied from it in OnTeamChanged.
            properties.m_price = target.RingBreakdownValue;
            properties.m_image = target.DisplayImage;
            if (target.Parent.Type == Constants.SpriteDefines.SpriteType.Durable)
            {
                DurableSpriteInstance m_targetAsDurable = (DurableSpriteInstance)(target);
                // Converted to the one-based level shown to players.
                properties.m_level = (int)(m_targetAsDurable.GetLevel() + 1);
            }
            properties.m_name = CurrentSpriteName; //["Name of sprite"] consistent with what is being used for siblign sprite infromation display on this page
            properties.m_ability = CurrentSpriteAbility; //["Ability of sprite"] consistent with what is being used for siblign sprite infromation display on this page
            properties.m_salePrice = CurrentSpriteSalePrice;

            DialogSpriteInventoryHelper.OpenDialogSpriteInventory(properties);
        }

        /// <summary>
        /// Pays out the sprite's ring value as GoldRing, logs telemetry, and removes the sprite,
        /// all through one PlayerStateWriter. The dialog is then closed and the pending index
        /// reset.
        /// </summary>
        public void OnSellSpriteConfirmed()
        {
            SpriteInstance target = null;
            if (m_spriteToSellIndex >= 0 && m_spriteToSellIndex < m_inventoryIndices.Length)
            {
                target = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_spriteToSellIndex]);
            }

            if (target == null)
            {
                return; //shouldn't get here?
            }

            m_onSpriteSold.Invoke();

            using (PlayerStateWriter writer = new PlayerStateWriter("OnSellSpriteConfirmed"))
            {
                Vendor.RewardContext rewardContext = new Vendor.RewardContext("GoldRing");
                rewardContext.Quantity = target.RingBreakdownValue;

                Vendor.Instance.RewardContent(rewardContext, writer, null, "SellSprite");

                Telemetry.A10_SpriteUsed(target, Telemetry.A10_SpriteUsedType.Currency, rewardContext);

                // Removal uses the same writer, and RemoveSprite also saves the team, so the
                // reward, removal and roster change are written together when the using block
                // ends.
                RemoveSprite(m_spriteToSellIndex, writer);
            }

            DialogSystem.Instance.CloseCurrentPage();
            m_spriteToSellIndex = -1;
        }

        public void OnAddSlotButton()
        {
            DialogSpriteInventory.DisplayProperties properties = new DialogSpriteInventory.DisplayProperties();
            properties.m_confirmationCallback = OnAddSlotConfirmed;  // pass as the callback when the buy button is pressed
            properties.m_displayMode = DialogSpriteInventory.Mode.SlotConfirmation;        // pass as the display mode 

            DialogSpriteInventoryHelper.OpenDialogSpriteInventory(properties);
        }

        /// <summary>
        /// Requests one unit at purchase index 0. The confirmation dialog closes right away, while
        /// the vendor reports the result later through OnAddSlotPaymentConfirmed.
        /// </summary>
        public void OnAddSlotConfirmed()
        {
            Vendor.PurchaseContext purchaseContext = new Vendor.PurchaseContext("SpriteInventorySlot");
            purchaseContext.PromptWhenShortOfFunds = true;
            purchaseContext.PurchaseIndex = 0;
            purchaseContext.Quantity = 1;

            Vendor.Instance.AttemptPurchase(purchaseContext, OnAddSlotPaymentConfirmed);
            DialogSystem.Instance.CloseCurrentPage();
        }

        public bool OnAddSlotPaymentConfirmed(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            return true;
        }

        public void OnAddRowButton()
        {
            // The row shown is the next one to buy: with 8 unlocked slots and 4 per row, integer
            // division gives row 2.
            DialogSpriteInventoryHelper.OpenDialogSpriteInventory(new DialogSpriteInventory.DisplayProperties
            {
                m_confirmationCallback = OnAddRowConfirmed,
                m_displayMode = DialogSpriteInventory.Mode.RowConfirmation,
                m_row = SpriteInventory.Instance.NumUnlockedSlots / m_gridRowSize
            });
        }

        public void OnAddRowConfirmed()
        {
            Vendor.PurchaseContext purchaseContext = new Vendor.PurchaseContext("SpriteInventoryRow");
            purchaseContext.PromptWhenShortOfFunds = true;
            // Uses the same row number as the price tier, so the cost follows how many rows are
            // already unlocked.
            purchaseContext.PurchaseIndex = SpriteInventory.Instance.NumUnlockedSlots / m_gridRowSize;
            purchaseContext.Quantity = 1;
            Vendor.Instance.AttemptPurchase(purchaseContext, OnAddRowPaymentConfirmed);
            DialogSystem.Instance.CloseCurrentPage();
        }

        public bool OnAddRowPaymentConfirmed(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            // On success, one row's worth of slots is unlocked and a rebuild is queued for
            // LateUpdate; the callback returns true in every case.
            if (success)
            {
                SpriteInventory.Instance.UnlockSlots(m_gridRowSize, writer);
                RebuildInventory();
            }
            return true;
        }
        /// <summary>
        /// A non-negative index sets that recipe entry as the grid filter and removes
        /// duplicate-behaviour locks so any matching sprite can be picked. A negative index leaves
        /// evolve mode, drops the ingredients and restores the locks. The index must be below the
        /// recipe count.
        /// </summary>
        public void OnEvolveIngredientClicked(int ingredientIndex)
        {
            if (m_selectedGridIndex >= 0 && m_selectedGridIndex < SpriteInventory.Instance.GetNumSprites())
            {
                DurableSpriteInstance spriteInstance = SpriteInventory.Instance.GetSpriteAsDurable(m_inventoryIndices[m_selectedGridIndex]);
                if(spriteInstance != null)
                {
                    List<SpriteEvolveIngredient> evolveRecipe = spriteInstance.GetEvolveRecipe();
                    if(evolveRecipe != null)
                    {
                        m_evolveIngredient = ingredientIndex;

                        if(ingredientIndex >= 0)
                        {
                            m_evolveFilter = evolveRecipe[ingredientIndex];
                            ToggleDuplicateBehaviourSprites(false);
                        }
                        else
                        {
                            m_evolveFilter = null;
                            m_evolveIngredients = null;
                            m_evolvePanelActive = false;
                            ToggleDuplicateBehaviourSprites(true);
                        }

                        FilterInventory();
                    }
                }
            }
        }

        /// <summary>
        /// Reverse lookup from inventory index to grid position; Array.IndexOf returns -1 when the
        /// index is not in the grid.
        /// </summary>
        private int GetGridIndex(int spriteIndex)
        {
            return Array.IndexOf(m_inventoryIndices, spriteIndex);
        }

        public override void Show()
        {
            base.Show();

            // The build runs first because the roster mapping below reads the new
            // m_inventoryIndices.
            BuildInventory();

            for (int i = 0; i < m_spriteSlots.Length; ++i)
            {
                // The saved team stores inventory indices; each one is converted to its grid
                // position, or -1 when absent.
                m_spriteSlots[i] = GetGridIndex(PlayerState.Instance.GetSpriteInventoryIndexInSlot(i));
                if (m_spriteSlots[i] != -1)
                {
                    GridItemSetEquip(m_spriteSlots[i], true);
                }
            }

            // The selection follows the active roster slot, so an empty slot opens the page with
            // nothing selected.
            SelectSprite(m_spriteSlots[m_selectedSlot]);

            // Passing true resets the ingredient list for the selected sprite's recipe.
            RefreshEvolveRecipes(true);

            m_evolvePanelActive = false;
        }

        public override void Hide()
        {
            base.Hide();
            // Only edited rosters are written, and SaveTeam clears m_dirty again.
            if (m_dirty)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("SpriteSelectPage.Hide"))
                {
                    SaveTeam(writer);
                }
            }
            // Grid items are destroyed on every hide, and Show builds them again.
            ClearInventory();
        }

        /// <summary>
        /// Opens the evolve panel. Both preview images show the selected sprite, the ingredients
        /// are reset to the recipe length, the confirm button is updated, and the red ring cost
        /// text is set to 0.
        /// </summary>
        public void OnEvolveClicked()
        {
            DurableSpriteInstance spriteInstance = SpriteInventory.Instance.GetSpriteAsDurable(m_inventoryIndices[m_selectedGridIndex]);
            if(spriteInstance != null)
            {
                m_evolveCurrentImage.SetSprite(spriteInstance, true);
                m_evolveEvolvedImage.SetSprite(spriteInstance, true);
            }
            else
            {
                m_evolveCurrentImage.Reset(true);
                m_evolveEvolvedImage.Reset(true);
            }

            // Reopening the panel always starts with every ingredient unfilled (-1).
            RefreshEvolveRecipes(true);
            RefreshEvolveButton();

            if (m_evolveRedRingCost != null)
            {
                int redRingCost = 0;
                m_evolveRedRingCost.Set(redRingCost.ToString());
            }

            // From now on, grid clicks fill ingredients instead of changing the selection (see
            // OnInteractionButton).
            m_evolvePanelActive = true;
        }

        /// <summary>
        /// Evolves through the vendor's SpriteUpgrade reward; the same writer is handed to
        /// EvolvePaymentConfirmed, which finishes the upgrade and consumes the ingredients.
        /// </summary>
        public void OnConfirmEvolveClicked()
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("EvolveWithSpritesConfirmed"))
            {
                m_currentUpgradingSprite = SpriteInventory.Instance.GetSpriteAsDurable(m_inventoryIndices[m_selectedGridIndex]);
                Vendor.RewardContext context = new Vendor.RewardContext("SpriteUpgrade");
                Vendor.Instance.RewardContent(context, writer, EvolvePaymentConfirmed, "SpriteEvolved");
            }          
        }

        public void OnConfirmPayForEvolveClicked()
        {
            DurableSpriteInstance spriteInstance = SpriteInventory.Instance.GetSpriteAsDurable(m_inventoryIndices[m_selectedGridIndex]);
            if(spriteInstance != null)
            {
                // Alternative route that pays rings for the evolve, with the same completion
                // callback.
                spriteInstance.EvolvePayInRings(EvolvePaymentConfirmed);
            }          
        }

        /// <summary>
        /// Completes an evolve. Duplicate locks are restored even when the payment fails; on
        /// failure the evolve state is otherwise left as it is. On success the upgrade completes,
        /// each filled ingredient is consumed, the results dialog is queued, the team is saved, and
        /// a rebuild is requested.
        /// </summary>
        public bool EvolvePaymentConfirmed(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            ToggleDuplicateBehaviourSprites(true);

            if(!success)
            {
                return true;
            }

            DurableSpriteInstance spriteInstance = SpriteInventory.Instance.GetSpriteAsDurable(m_inventoryIndices[m_selectedGridIndex]);
            if(spriteInstance == null)
            {
                return true;
            }

            spriteInstance.CompleteUpgrade(success, writer, context);

            SpriteInstance[] ingredientInstances = null;
            if (m_evolveIngredients != null)
            {
                ingredientInstances = new SpriteInstance[m_evolveIngredients.Length];
                // Ingredients are removed one at a time, and each OnSpriteRemoved shifts the
                // remaining ingredient positions and the inventory mapping. For example,
                // ingredients at grid 3 and 5: after grid 3 goes, the second entry reads 4, whose
                // mapping now holds the former grid 5 sprite.
                for (int i = 0; i < m_evolveIngredients.Length; ++i)
                {
                    if (m_evolveIngredients[i] >= 0)
                    {
                        if (m_evolveIngredients[i] >= 0 && m_evolveIngredients[i] < m_inventoryIndices.Length)
                        {
                            int inventoryIndex = m_inventoryIndices[m_evolveIngredients[i]];
                            SpriteInstance sprite = SpriteInventory.Instance.GetSprite(inventoryIndex);

                            ingredientInstances[i] = sprite;

                            Telemetry.A10_SpriteUsed(sprite, Telemetry.A10_SpriteUsedType.Evolve, context);
                            SpriteInventory.Instance.Remove(inventoryIndex, writer);
                            OnSpriteRemoved(m_evolveIngredients[i]);
                        }
                    }
                }
            }

            Telemetry.A9_SpriteUpgrade(spriteInstance, context, ingredientInstances);

            m_onSpriteEvolved.Invoke();
            // The results dialog is filled only if one exists in the scene. The name and ability
            // come from the strings OnTeamChanged cached before this upgrade, with
            // NextSpriteAbility as the new ability.
            SpriteEvolveDialog evolveResults = UnityEngine.Object.FindObjectOfType<SpriteEvolveDialog>();
            if(evolveResults)
            {
                SpriteEvolveDialog.DialogProperties properties = new SpriteEvolveDialog.DialogProperties();
                // GetLevel is read after CompleteUpgrade, so this shows the new level in one-based
                // form.
                properties.m_level = (int)(spriteInstance.GetLevel()) + 1;
                properties.m_name = CurrentSpriteName;
                properties.m_ability = NextSpriteAbility;
                properties.m_image = spriteInstance.DisplayImage;
                properties.m_xpReward = spriteInstance.GetAwardedXPForCurrentLevel();

                DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.sprite_evolve_results);
                evolveResults.SetDialogProperties(properties);
            }

            // Clears the recipe filter before the rebuild; the new grid items are built without
            // filtering.
            m_evolveFilter = null;

            OnTeamChanged();
            // The team is saved through the evolve writer because OnSpriteRemoved may have emptied
            // or shifted roster slots.
            SaveTeam(writer);

            RebuildInventory();

            m_evolvePanelActive = false;

            return true;
        }

        /// <summary>
        /// Remembers the target before starting the upgrade, because the vendor callback receives
        /// no sprite.
        /// </summary>
        public void OnUpgradeClicked()
        {
            DurableSpriteInstance spriteInstance = SpriteInventory.Instance.GetSpriteAsDurable(m_inventoryIndices[m_selectedGridIndex]);
            if (spriteInstance != null)
            {
                m_currentUpgradingSprite = spriteInstance;
                m_currentUpgradingSprite.Upgrade(UpgradeConfirmed);
            }
        }

        /// <summary>
        /// On success, completes the upgrade, records telemetry, refreshes the page, and updates
        /// the grid item's level label to the new one-based level.
        /// </summary>
        public bool UpgradeConfirmed(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            if (!success)
            {
                return true;
            }

            m_currentUpgradingSprite.CompleteUpgrade(success, writer, context);

            Telemetry.A9_SpriteUpgrade(m_currentUpgradingSprite, context, null);

            OnTeamChanged();

            int upgradedLevel = (int)m_currentUpgradingSprite.GetLevel();
            // Zero-based level 3 after upgrading is shown as 4 on the grid item.
            GridItemSetLevel(m_selectedGridIndex, upgradedLevel + 1);

            m_onUpgradeConfirmed.Invoke();

            return true;
        }

        /// <summary>
        /// Restores the roster from the last saved snapshot and clears m_dirty, so Hide writes
        /// nothing, then returns to the previous menu page if one is found.
        /// </summary>
        public void DialogGeneralInformationConfirm()
        {
            m_spriteSlotsAtStart.CopyTo(m_spriteSlots, 0);
            OnTeamChanged();
            m_dirty = false;

            OpenPreviousMenuPage previousPage = FindObjectOfType<OpenPreviousMenuPage>();
            if (previousPage != null)
            {
                previousPage.OpenPage();
            }
        }

        /// <summary>
        /// Snapshots the roster as the new baseline, then writes it as inventory indices. Slots
        /// that are empty or out of range are written as -1.
        /// </summary>
        public void SaveTeam(PlayerStateWriter writer)
        {
            m_spriteSlots.CopyTo(m_spriteSlotsAtStart, 0);
            m_dirty = false;
            int[] teamIndices = new int[m_spriteSlots.Length];
            for (int i = 0; i < m_spriteSlots.Length; ++i)
            {
                if (m_spriteSlots[i] >= 0 && m_spriteSlots[i] < m_inventoryIndices.Length)
                {
                    teamIndices[i] = m_inventoryIndices[m_spriteSlots[i]];
                }
                else
                {
                    teamIndices[i] = -1;
                }
            }
            SpriteInventory.Instance.SetSpriteSlots(teamIndices, writer);
        }

        /// <summary>
        /// Clears any grid children, registers the singleton, makes slot 1 active, empties all
        /// roster slots, and takes the baseline snapshot. The add-row template is hidden so that
        /// only placed copies appear.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ClearInventory();

            Instance = this;
            m_selectedSlot = 1;
            for (int i = 0; i < m_spriteSlots.Length; ++i)
            {
                m_spriteSlots[i] = -1;
            }
            m_spriteSlots.CopyTo(m_spriteSlotsAtStart, 0);
            m_addRowButton.SetActive(false);
        }

        /// <summary>
        /// Set in Awake, so if several pages exist, the last one to wake wins.
        /// </summary>
        public static SpriteSelectPage Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Refreshes the page from the current roster and selection: the active slot's image, the
        /// localised name, ability and price texts, the level texts, the upgrade price, the level
        /// pips and buttons, the evolve widgets, all slot images, and the duplicate-behaviour
        /// locks.
        /// </summary>
        void OnTeamChanged()
        {
            if (m_spriteSlots[m_selectedSlot] != -1)
            {
                // Roster values are grid positions, so they pass through m_inventoryIndices to
                // reach the inventory.
                SpriteInstance spriteInstance = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_spriteSlots[m_selectedSlot]]);
                m_spriteSlotImageSelectors[m_selectedSlot].SetSprite(spriteInstance, true);
            }
            else
            {
                m_spriteSlotImageSelectors[m_selectedSlot].Reset(true);
            }

            SpriteInstance selectedSprite = null;
            if (m_selectedGridIndex >= 0 && m_selectedGridIndex < m_inventoryIndices.Length)
            {
                selectedSprite = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_selectedGridIndex]);
            }

            if(selectedSprite != null)
            {
                SpriteUIData selectedSpriteUIData = selectedSprite.Parent.GetComponent<SpriteUIData>();

                // Without SpriteUIData the effect strings stay empty, and the templates are
                // formatted with an empty argument.
                string curEffect = string.Empty;
                string nextEffect = string.Empty;

                if (selectedSpriteUIData)
                {
                    if (selectedSprite.Parent.Type == Constants.SpriteDefines.SpriteType.Durable)
                    {                        
                        DurableSpriteInstance m_targetAsDurable = (DurableSpriteInstance)(selectedSprite);
                        curEffect = selectedSpriteUIData.GetDurableEffectString(m_targetAsDurable.GetLevel());
                        nextEffect = selectedSpriteUIData.GetDurableEffectString(m_targetAsDurable.GetNextLevel());
                    }
                    else
                    {
                        curEffect = selectedSpriteUIData.GetConsumableEffectString();
                    }
                }

                // string.Format puts the effect into the template's placeholder; a template such
                // as "Boost {0}" with effect "10%" would read "Boost 10%".
                CurrentSpriteAbility = string.Format(HLLanguage.Strings.GetString(selectedSprite.Parent.AbilityStringIdentifier), curEffect);
                NextSpriteAbility = string.Format(HLLanguage.Strings.GetString(selectedSprite.Parent.AbilityStringIdentifier), nextEffect);
                NextUpgradeAbility = string.Format(HLLanguage.Strings.GetString(m_nextUpgradeString), nextEffect);
                CurrentSpriteName = HLLanguage.Strings.GetString(selectedSprite.Parent.NameStringIdentifier);
                CurrentSpriteSalePrice = selectedSprite.RingBreakdownValue;
            }
            


            if (selectedSprite != null && selectedSprite.Parent.Type == Constants.SpriteDefines.SpriteType.Durable)
            {
                DurableSpriteInstance m_targetAsDurable = (DurableSpriteInstance)(selectedSprite);
                // The display level is one-based, while the upgrade index stays zero-based.
                CurrentSpriteLevel = ((int)m_targetAsDurable.GetLevel() + 1).ToString();
                CurrentSpriteUpgradeIndex = (int)(m_targetAsDurable.GetLevel());

                m_nextUpgradeObject.gameObject.SetActive((int)m_targetAsDurable.GetLevel() < 14); //If the sprite has not reached its max level, display the ability text for the next upgrade level.
            }
            else
            {
                CurrentSpriteLevel = string.Empty;
                CurrentSpriteUpgradeIndex = 0;
            }

            // Refreshes the price shown on the upgrade button after the selection or level
            // changes.
            ProductPriceHelper helper = m_upgradeLevelButton.GetComponentInChildren<ProductPriceHelper>();
            if (helper)
            {
                helper.RefreshFields();
            }

            UpdateSpriteLevel();
            // Passing true resets the evolve ingredients each time the team or selection changes.
            RefreshEvolveRecipes(true);
            RefreshSpriteImages();
            // Locks sprites whose behaviour duplicates one in another roster slot.
            ToggleDuplicateBehaviourSprites(true);
        }

        /// <summary>
        /// With true, locks every grid item whose Behaviour type matches a sprite in a roster slot
        /// other than the active one; the active slot is skipped because it is the slot being
        /// replaced. With false, unlocks every item in range. If slot 0 holds a behaviour-A sprite
        /// and slot 1 is active, all behaviour-A items, including the slot 0 sprite, are locked.
        /// </summary>
        void ToggleDuplicateBehaviourSprites(bool disable)
        {
            // Only unlocked slots are touched, so the slots-full locks set in BuildInventory on
            // items beyond them remain.
            int max = Math.Min(m_inventoryIndices.Length, SpriteInventory.Instance.NumUnlockedSlots);

            for (int invIdx = 0; invIdx < max; ++invIdx)
            {
                int spriteInventoryIndex = m_inventoryIndices[invIdx];
                bool enable = true;

                // Entries of -1, left by OnSpriteRemoved, skip the check and are unlocked.
                if (disable && spriteInventoryIndex >= 0)
                {
                    SpriteInstance examinedInstance = SpriteInventory.Instance.GetSprite(spriteInventoryIndex);

                    for (int i = 0; i < m_spriteSlots.Length; ++i)
                    {
                        if (i != m_selectedSlot && m_spriteSlots[i] != -1)
                        {
                            SpriteInstance spriteInstance = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_spriteSlots[i]]);
                            Type t1 = examinedInstance.Behaviour.GetType();
                            Type t2 = spriteInstance.Behaviour.GetType();

                            if(t1 == t2)
                            {
                                enable = false;
                                break;
                            }
                        }
                    }
                }

                if (enable)
                {
                    GridItemSetLocked(invIdx, false);
                    GridItemTriggerEvent(invIdx, SpriteGridItemEvents.Event.OnEnabled);
                }
                else
                {
                    GridItemSetLocked(invIdx, true);
                    GridItemTriggerEvent(invIdx, SpriteGridItemEvents.Event.OnDisabledDuplicateBehaviour);
                }               
            }
        }

        /// <summary>
        /// Draws the level pips for the selected durable sprite and chooses between the upgrade and
        /// evolve buttons. Non-durable selections hide both buttons, and an out-of-range selection
        /// changes nothing.
        /// </summary>
        void UpdateSpriteLevel()
        {
            if (m_selectedGridIndex < 0 || m_selectedGridIndex >= SpriteInventory.Instance.GetNumSprites())
            {
                return;
            }

            DurableSpriteInstance spriteInstance = SpriteInventory.Instance.GetSpriteAsDurable(m_inventoryIndices[m_selectedGridIndex]);
            if (spriteInstance != null)
            {
                // Sprites that are not adults get one pip fewer.
                int numLvlIconsAvailable = spriteInstance.IsAdult() ? m_spriteLevelPips.Length : m_spriteLevelPips.Length - 1;

                int numLevelsThisPhase = spriteInstance.NumLevelsThisPhase();
                int positionInPhase = spriteInstance.PositionInPhase();

                // Pips are filled from the end of the array backwards. With 5 pips, a non-adult
                // sprite, 4 levels in the phase and position 1: i=2 and i=3 give colour indices 1
                // and 0, which are lit (array slots 2 and 1), and i=4 leaves slot 0 inactive.
                for (int i = 0; i < m_spriteLevelPips.Length; ++i)
                {
                    bool active = false;
                    bool lit = false;

                    int index = (m_spriteLevelPips.Length - 1) - i;

                    if(i < numLvlIconsAvailable)
                    {
                        active = true;

                        int colorIconIndex = numLevelsThisPhase - (i + 1);
                        lit = colorIconIndex <= positionInPhase;
                    }

                    m_spriteLevelPips[index].Set(lit);
                    m_spriteLevelPipsBack[index].Set(active);
                }

                //update next upgrade buttons
                bool evolving = spriteInstance.IsInEvolveLevel();
                // An evolve level shows the evolve button instead of the upgrade button, and max
                // level hides both.
                m_upgradeLevelButton.gameObject.SetActive(!evolving);
                m_evolveLevelButton.gameObject.SetActive(evolving);

                if (spriteInstance.IsAtMaxLevel())
                {
                    //disable max leveled sprites from upgrading
                    m_upgradeLevelButton.gameObject.SetActive(false);
                    m_evolveLevelButton.gameObject.SetActive(false);
                }
            }
            else
            {
                m_upgradeLevelButton.gameObject.SetActive(false);
                m_evolveLevelButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Grid-item helpers index the grid's child components by position. This one and
        /// GridItemSetInRoster include inactive children, while GridItemTriggerEvent,
        /// GridItemLocked, GridItemSetLocked and GridItemSetLevel count only active ones, which
        /// matters while FilterInventory hides items.
        /// </summary>
        bool IsGridItemInRoster(int buttonIndex)
        {
            if (m_spriteGrid)
            {
                SpriteGridItem[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItem>(true);
                if (buttonIndex < items.Length)
                {
                    return items[buttonIndex].IsInRoster;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the position is past the last item, leaving every item unchanged.
        /// </summary>
        bool GridItemSetInRoster(int buttonIndex, bool inRoster)
        {
            if (m_spriteGrid)
            {
                SpriteGridItem[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItem>(true);
                if (buttonIndex < items.Length)
                {
                    items[buttonIndex].IsInRoster = inRoster;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the item's visual state and roster flag and fires the page-level equip or
        /// unequip event. OnSpriteRemoved also uses it to move markers, and each move fires both
        /// events.
        /// </summary>
        void GridItemSetEquip(int buttonIndex, bool equip)
        {
            GridItemTriggerEvent(buttonIndex, equip ? SpriteGridItemEvents.Event.OnEquipped : SpriteGridItemEvents.Event.OnUnequipped);
            GridItemSetInRoster(buttonIndex, equip);

            if (equip)
            {
                m_onSpriteEquipped.Invoke();
            }
            else
            {
                m_onSpriteUnequipped.Invoke();
            }
        }

        void GridItemTriggerEvent(int itemIndex, SpriteGridItemEvents.Event triggerEvent)
        {
            if (m_spriteGrid)
            {
                SpriteGridItemEvents[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItemEvents>();
                if (itemIndex < items.Length)
                {
                    items[itemIndex].TriggerEvent(triggerEvent);
                }
            }
        }

        /// <summary>
        /// On success, writes the item's type into type; when the position is past the end it
        /// returns false and leaves type unchanged.
        /// </summary>
        bool GridItemGetType(int buttonIndex, ref SpriteGridItem.Type type, bool includeInactive = false)
        {
            if (m_spriteGrid)
            {
                SpriteGridItem[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItem>(includeInactive);
                if (buttonIndex < items.Length)
                {
                    type = items[buttonIndex].ItemType;
                    return true;
                }
            }

            return false;
        }

        bool GridItemLocked(int buttonIndex)
        {
            if (m_spriteGrid)
            {
                SpriteGridItem[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItem>();
                if (buttonIndex < items.Length)
                {
                    return items[buttonIndex].Locked;
                }
            }

            return false;
        }

        void GridItemSetLocked(int buttonIndex, bool locked)
        {
            if (m_spriteGrid)
            {
                SpriteGridItem[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItem>();
                if (buttonIndex < items.Length)
                {
                    items[buttonIndex].Locked = locked;
                }
            }
        }

        void GridItemSetLevel(int buttonIndex, int level)
        {
            if (m_spriteGrid)
            {
                SpriteGridItem[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItem>();
                if (buttonIndex < items.Length)
                {
                    items[buttonIndex].ItemLevel = level;
                }
            }
        }

        /// <summary>
        /// Removes any placed add-row copies, then puts a new one on the last item of the first
        /// locked row, half a cell down. With 8 unlocked slots and 4 per row, that is item 11,
        /// which exists only when BuildInventory added the padding row.
        /// </summary>
        private void SetAddRowButton()
        {
            if (m_addRowButton)
            {
                SpriteGridItem[] items = m_spriteGrid.GetComponentsInChildren<SpriteGridItem>();

                for (int i = 0; i < items.Length; ++i)
                {
                    if (items[i].AddRowButtonChild)
                    {
                        Destroy(items[i].AddRowButtonChild);
                        items[i].AddRowButtonChild = null;
                    }
                }

                // Unlocked count plus one row minus one gives the last position of the first row
                // after the unlocked slots.
                int addRowOffset = SpriteInventory.Instance.NumUnlockedSlots + (m_gridRowSize - 1);
                if (addRowOffset < items.Length)
                { 
                    SpriteGridItem gridItem = items[addRowOffset];
                    GameObject AddRowButtonChild = (GameObject)GameObject.Instantiate(m_addRowButton);
                    AddRowButtonChild.transform.SetParent(gridItem.transform, true);
                    Vector3 newPosition = AddRowButtonChild.transform.localPosition;
                    GridLayoutGroup grid = m_spriteGrid.GetComponent<GridLayoutGroup>();
                    if (grid)
                    {
                        newPosition.y = -grid.cellSize.y / 2;
                        AddRowButtonChild.transform.localPosition = newPosition;
                        AddRowButtonChild.transform.localScale = Vector3.one;
                    }
                    AddRowButtonChild.SetActive(true);
                    gridItem.AddRowButtonChild = AddRowButtonChild;
                }
            }
        }

        /// <summary>
        /// Converts the selection and roster from grid positions to inventory indices, which
        /// survive a re-sort; entries that are out of range become -1.
        /// </summary>
        void StoreGridIndices(out int selectedSpriteIndex, out int[] slotSpriteIndices)
        {
            if (m_selectedGridIndex >= 0 && m_selectedGridIndex < m_inventoryIndices.Length)
            {
                selectedSpriteIndex = m_inventoryIndices[m_selectedGridIndex];
            }
            else
            {
                selectedSpriteIndex = -1;
            }

            slotSpriteIndices = new int[m_spriteSlots.Length];
            for (int i = 0; i < m_spriteSlots.Length; ++i)
            {
                if (m_spriteSlots[i] >= 0 && m_spriteSlots[i] < m_inventoryIndices.Length)
                {
                    slotSpriteIndices[i] = m_inventoryIndices[m_spriteSlots[i]];
                }
                else
                {
                    slotSpriteIndices[i] = -1;
                }
            }
        }

        /// <summary>
        /// Maps the stored inventory indices back to grid positions in the rebuilt grid, giving -1
        /// for sprites no longer present.
        /// </summary>
        void RestoreGridIndices(int selectedSpriteIndex, int[] slotSpriteIndices)
        {
            if (selectedSpriteIndex >= 0)
            {
                m_selectedGridIndex = GetGridIndex(selectedSpriteIndex);
            }
            else
            {
                m_selectedGridIndex = -1;
            }

            for(int i = 0; i < m_spriteSlots.Length; ++i)
            {
                if(slotSpriteIndices[i] >= 0)
                {
                    m_spriteSlots[i] = GetGridIndex(slotSpriteIndices[i]);
                }
                else
                {
                    m_spriteSlots[i] = -1;
                }
            }
        }

        /// <summary>
        /// Builds the grid: sorts the sprites that fit in unlocked slots, creates one item per
        /// sprite and locks the ones past the unlocked count, restores the selection and roster,
        /// pads with empty unlocked slots, and adds a locked padding row while more rows can be
        /// bought.
        /// </summary>
        void BuildInventory()
        {
            int slotsBuilt = 0;

            InventorySpriteTemp[] spriteItems = new InventorySpriteTemp[SpriteInventory.Instance.GetNumSprites()];
            for (int i = 0; i < SpriteInventory.Instance.GetNumSprites(); i++)
            {
                spriteItems[i].m_index = i;
                spriteItems[i].m_sprite = SpriteInventory.Instance.GetSprite(i);
            }

            int selectedSpriteIndex;
            int[] slotSpriteIndices;
            // This must run before m_inventoryIndices is replaced, because it reads the old
            // mapping.
            StoreGridIndices(out selectedSpriteIndex, out slotSpriteIndices);

            int max = Math.Min(spriteItems.Length, SpriteInventory.Instance.NumUnlockedSlots);
            // Only the first NumUnlockedSlots entries are sorted; sprites beyond that keep
            // inventory order at the end and are locked below.
            Array.Sort(spriteItems, 0, max, new SpriteItemComparer());

            m_inventoryIndices = new int[spriteItems.Length];
            
            for (int i = 0; i < spriteItems.Length; i++)
            {
                m_inventoryIndices[i] = spriteItems[i].m_index;

                var spriteInstance = spriteItems[i].m_sprite;

                int gridLevel = 0;
                var gridItemType = SpriteGridItem.Type.Consumable;
                if (spriteInstance.Parent.Type == Constants.SpriteDefines.SpriteType.Durable)
                {
                    gridItemType = SpriteGridItem.Type.Durable;
                    gridLevel = (int)((DurableSpriteInstance)(spriteInstance)).GetLevel() + 1;
                }
                GameObject buttonObject = null;
                if (CreateGridItem(gridItemType, out buttonObject, gridLevel))
                {
                    var selector = buttonObject.GetComponent<SpriteImageSelector>();
                    if (selector)
                    {
                        selector.SetSprite(spriteInstance, true);
                    }
                }

                bool locked = i >= SpriteInventory.Instance.NumUnlockedSlots;
                if (locked)
                {
                    // Position i matches the item just created, because ClearInventory detached
                    // the old children and new ones are appended in order.
                    GridItemSetLocked(i, true);
                    GridItemTriggerEvent(i, SpriteGridItemEvents.Event.OnDisabledSlotsFull);
                }

                ++slotsBuilt;
            }

            RestoreGridIndices(selectedSpriteIndex, slotSpriteIndices);

            // Fills the rest of the unlocked slots with empty items; 5 sprites and 8 unlocked
            // slots give 3.
            for (; slotsBuilt < SpriteInventory.Instance.NumUnlockedSlots; ++slotsBuilt)
            {
                CreateNewEmptySlot();
            }


            // The purchasable maximum is the row product's number of price tiers times the row
            // size; without that product it equals the unlocked count, so no padding row is added.
            int maxSlots = SpriteInventory.Instance.NumUnlockedSlots;
            var product = Vendor.Instance.GetProduct("SpriteInventoryRow");
            if (product)
            {
                maxSlots = product.GetCostIndexCount() * m_gridRowSize;
            }

            if (SpriteInventory.Instance.NumUnlockedSlots < maxSlots)
            {
                //Make sure we have a full row to display add row button
                int emptyRowItems = m_gridRowSize - (slotsBuilt % m_gridRowSize);
                for (int j = emptyRowItems; j > 0; j--)
                {
                    CreateNewEmptySlot();
                    GridItemSetLocked(slotsBuilt, true);
                    GridItemTriggerEvent(slotsBuilt, SpriteGridItemEvents.Event.OnDisabledSlotsFull);
                    ++slotsBuilt;
                }
            }

            m_setAddRow = true;
        }

        /// <summary>
        /// Destroy takes effect only at the end of the frame, so DetachChildren removes the items
        /// from the grid at once; childCount and new sibling indices then start from zero.
        /// </summary>
        void ClearInventory()
        {
            for (int i = 0; i < m_spriteGrid.transform.childCount; ++i)
            {
                Transform child = m_spriteGrid.transform.GetChild(i);
                Destroy(child.gameObject);
            }
            m_spriteGrid.transform.DetachChildren();
        }

        /// <summary>
        /// The rebuild runs in LateUpdate; until then the grid is empty while the index mappings
        /// remain.
        /// </summary>
        void RebuildInventory()
        {
            ClearInventory();
            m_buildInventory = true;
        }

        /// <summary>
        /// When triggerEvent is true, the new item's sibling index is used as its grid position to
        /// fire the newly-created event.
        /// </summary>
        GameObject CreateNewEmptySlot(bool triggerEvent = false)
        {
            GameObject emptySlot;
            CreateGridItem(SpriteGridItem.Type.Empty, out emptySlot);

            if (triggerEvent)
            {
                GridItemTriggerEvent(emptySlot.transform.GetSiblingIndex(), SpriteGridItemEvents.Event.OnNewlyCreatedSlot);
            }
            return emptySlot;
        }

        /// <summary>
        /// Shows or hides grid items for the evolve recipe filter. Each selector's position i is
        /// treated as its grid position, so every grid item needs exactly one SpriteImageSelector.
        /// Without a filter, everything is shown; with one, items with no sprite or the wrong type
        /// are hidden.
        /// </summary>
        void FilterInventory()
        {
            var spriteSelectors = m_spriteGrid.gameObject.GetComponentsInChildren<SpriteImageSelector>(true);
            for (int i = 0; i < spriteSelectors.Length; ++i)
            {
                SpriteInstance spriteInstance = spriteSelectors[i].GetSprite();

                bool visible = (m_evolveFilter == null);
                if (m_evolveFilter != null && spriteInstance != null)
                {
                    if (m_evolveFilter.RequiredType == Constants.SpriteDefines.SpriteType.None ||
                        m_evolveFilter.RequiredType == spriteInstance.Parent.Type)
                    {
                        //We don't expect to show the currently selected sprite on the grid in this dialog, and we don't need to
                        visible = (i < SpriteInventory.Instance.NumUnlockedSlots) && (i != m_selectedGridIndex);

                        //We don't want to show any currently set ingredients either
                        if (m_evolveIngredients != null)
                        {
                            // The equipped check is inside this loop, so it runs only when the
                            // ingredient array has at least one entry.
                            for (int j = 0; j < m_evolveIngredients.Length; ++j)
                            {
                                if (m_evolveIngredients[j] == i)
                                {
                                    visible = false;
                                }

                                //If it's currently equipped, it can't be used as an evolve ingredient
                                int equippedSlot = 0;
                                if (IsEquipped(i, ref equippedSlot))
                                {
                                    visible = false;
                                }
                            }
                        }

                        //Check type is ok
                        if (m_evolveFilter.RequiredType == SpriteDefines.SpriteType.Durable)
                        {
                            // The cast is safe here because the type match above ensures the
                            // sprite is durable; the required level is compared against its
                            // zero-based level.
                            DurableSpriteInstance targetInstance = (DurableSpriteInstance)spriteInstance;
                            if ((int)targetInstance.GetLevel() < m_evolveFilter.RequiredLevel)
                            {
                                visible = false;
                            }
                        }
                        else if (m_evolveFilter.RequiredType == SpriteDefines.SpriteType.Consumable)
                        {
                            // Consumables are compared by their parent's Rank instead of a level.
                            ConsumableSpriteInstance targetInstance = (ConsumableSpriteInstance)spriteInstance;
                            if (targetInstance.Parent.Rank < m_evolveFilter.RequiredLevel)
                            {
                                visible = false;
                            }
                        }

                    }
                }

                SpriteGridItemEvents itemEvents = spriteSelectors[i].GetComponent<SpriteGridItemEvents>();
                if (itemEvents != null)
                {
                    if (m_evolveFilter != null)
                    {
                        itemEvents.TriggerEvent(SpriteGridItemEvents.Event.OnRecipeFilterOn);
                    }
                    else
                    {
                        itemEvents.TriggerEvent(SpriteGridItemEvents.Event.OnRecipeFilterOff);
                    }
                }

                spriteSelectors[i].gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Instantiates the prefab under the grid and configures it. SetParent keeps world
        /// transforms by default, so the scale is reset to one after reparenting.
        /// </summary>
        bool CreateGridItem(SpriteGridItem.Type gridItemType, out GameObject button, int level = 0)
        {
            button = (GameObject)Instantiate(m_spriteButtonPrefab);
            if (button)
            {
                button.transform.SetParent(m_spriteGrid.transform);
                button.transform.localScale = Vector3.one;
                SetupGridItem(button, gridItemType, level);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the item's type and level, then fires the event for that type; None matches no case
        /// and fires nothing.
        /// </summary>
        void SetupGridItem(GameObject button, SpriteGridItem.Type itemType, int level = 0)
        {
            SpriteGridItem item = button.GetComponent<SpriteGridItem>();
            SpriteGridItemEvents itemEvents = button.GetComponent<SpriteGridItemEvents>();

            item.ItemType = itemType;
            item.ItemLevel = level;
            switch (item.ItemType)
            {
                case SpriteGridItem.Type.Empty:
                    itemEvents.TriggerEvent(SpriteGridItemEvents.Event.OnEmpty);
                    break;
                case SpriteGridItem.Type.AddSlot:
                    itemEvents.TriggerEvent(SpriteGridItemEvents.Event.OnAddSlot);
                    break;
                case SpriteGridItem.Type.Durable:
                    itemEvents.TriggerEvent(SpriteGridItemEvents.Event.OnIsDurable);
                    break;
                case SpriteGridItem.Type.Consumable:
                    itemEvents.TriggerEvent(SpriteGridItemEvents.Event.OnIsConsumable);
                    break;
            }
        }

        /// <summary>
        /// Selects the sprite at a grid position: moves the highlight, sets the panel images, fires
        /// the durable or consumable event, stores the selection and refreshes the page. A position
        /// with no sprite clears the selection, fires the no-selection event and restores duplicate
        /// locks.
        /// </summary>
        void SelectSprite(int gridIndex)
        {
            bool invalidSelection = true;
            if (gridIndex >= 0 && gridIndex < m_inventoryIndices.Length)
            {
                int spriteIndex = m_inventoryIndices[gridIndex];

                if (spriteIndex >= 0 && spriteIndex < SpriteInventory.Instance.GetNumSprites())
                {
                    invalidSelection = false;
                    SpriteGridItem.Type type = SpriteGridItem.Type.None;
                    bool success = GridItemGetType(gridIndex, ref type);
                    // Empty and AddSlot items do not get the highlight, but a valid sprite index
                    // still becomes the selection.
                    if (success && type != SpriteGridItem.Type.Empty && type != SpriteGridItem.Type.AddSlot)
                    {
                        if (m_selectedGridIndex != -1)
                        {
                            GridItemTriggerEvent(m_selectedGridIndex, SpriteGridItemEvents.Event.OnDeselect);
                        }
                        GridItemTriggerEvent(gridIndex, SpriteGridItemEvents.Event.OnSelect);
                    }

                    SpriteInstance spriteInstance = SpriteInventory.Instance.GetSprite(spriteIndex);
                    if(m_infoPanelImage != null)
                    {
                        m_infoPanelImage.SetSprite(spriteInstance, true);
                    }
                    if (m_buttonPanelImage != null)
                    {
                        m_buttonPanelImage.SetSprite(spriteInstance, true);
                    }


                    if (spriteInstance.Parent.Type == Constants.SpriteDefines.SpriteType.Durable)
                    {
                        m_onDurableSpriteSelected.Invoke();
                    }
                    else if(spriteInstance.Parent.Type == Constants.SpriteDefines.SpriteType.Consumable)
                    {
                        m_onConsumableSpriteSelected.Invoke();
                    }

                    // The previous value was needed above for the deselect event, so the selection
                    // is stored only now, before OnTeamChanged reads it.
                    m_selectedGridIndex = gridIndex;
                    OnTeamChanged();
                }
            }

            if (invalidSelection)
            {
                if (m_selectedGridIndex != -1)
                {
                    GridItemTriggerEvent(m_selectedGridIndex, SpriteGridItemEvents.Event.OnDeselect);
                    m_selectedGridIndex = -1;

                }

                m_onNoSpriteSelected.Invoke();
                ToggleDuplicateBehaviourSprites(true);
            }

        }

        /// <summary>
        /// Updates the evolve requirement widgets and hint for the selected sprite. With
        /// refreshIngredients, a durable sprite's ingredient array is reset to one -1 per recipe
        /// entry, or null when it has no recipe; non-durables leave the array unchanged.
        /// </summary>
        void RefreshEvolveRecipes(bool refreshIngredients)
        {
            if (m_selectedGridIndex >= 0 && m_selectedGridIndex < m_inventoryIndices.Length)
            {
                SpriteInstance spriteInstance = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_selectedGridIndex]);
                if(spriteInstance == null)
                {
                    return;
                }

                bool isDurable = spriteInstance.Parent.Type == Constants.SpriteDefines.SpriteType.Durable;

                if (isDurable && refreshIngredients)
                {
                    DurableSpriteInstance durableInstance = spriteInstance as DurableSpriteInstance;
                    List<SpriteEvolveIngredient> evolveRecipe = durableInstance.GetEvolveRecipe();
                    if (evolveRecipe != null)
                    {
                        m_evolveIngredients = new int[evolveRecipe.Count];
                        for (int i = 0; i < evolveRecipe.Count; ++i)
                        {
                            m_evolveIngredients[i] = -1;
                        }
                    }
                    else
                    {
                        m_evolveIngredients = null;
                    }
                }

                if (m_infoEvolveRequirements != null)
                {
                    m_infoEvolveRequirements.Refresh(spriteInstance);
                }

                if (m_evolveEvolveRequirements != null)
                {
                    m_evolveEvolveRequirements.Refresh(spriteInstance);
                }

                if (m_evolveHint != null)
                {
                    m_evolveHint.Set(isDurable);
                }
            }
        }

        /// <summary>
        /// The evolve button becomes interactable only when an ingredient array exists and every
        /// entry is filled; a zero-length recipe counts as filled.
        /// </summary>
        void RefreshEvolveButton()
        {
            if (m_evolveButtonInterable != null)
            {
                bool filled = false;
                if (m_evolveIngredients != null)
                {
                    filled = true;
                    for (int i = 0; i < m_evolveIngredients.Length; ++i)
                    {
                        if (m_evolveIngredients[i] < 0)
                        {
                            filled = false;
                        }
                    }
                }
                
                m_evolveButtonInterable.Set(filled);
            }
        }

        /// <summary>
        /// Redraws every roster slot image and both selection panel images; out-of-range entries
        /// reset the image.
        /// </summary>
        void RefreshSpriteImages()
        {
            for (int i = 0; i < m_spriteSlotImageSelectors.Length; ++i)
            {
                if (m_spriteSlots[i] >= 0 && m_spriteSlots[i] < m_inventoryIndices.Length)
                {
                    SpriteInstance spriteInstance = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_spriteSlots[i]]);
                    m_spriteSlotImageSelectors[i].SetSprite(spriteInstance, true);
                }
                else
                {
                    m_spriteSlotImageSelectors[i].Reset(true);
                }
            }

            if (m_selectedGridIndex >= 0 && m_selectedGridIndex < m_inventoryIndices.Length)
            {
                SpriteInstance spriteInstance = SpriteInventory.Instance.GetSprite(m_inventoryIndices[m_selectedGridIndex]);
                if (m_infoPanelImage != null)
                {
                    m_infoPanelImage.SetSprite(spriteInstance, true);
                }
                if (m_buttonPanelImage != null)
                {
                    m_buttonPanelImage.SetSprite(spriteInstance, true);
                }
            }
            else
            {
                if (m_infoPanelImage != null)
                {
                    m_infoPanelImage.Reset(true);
                }
                if (m_buttonPanelImage != null)
                {
                    m_buttonPanelImage.Reset(true);
                }
            }
        }

        bool IsSlotEmpty(int slot)
        {
            if(m_spriteSlots[slot] == -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates all grid-position state after one grid item's sprite leaves the inventory.
        /// Mapping example: [2,0,3,1] with grid 1 (inventory 0) removed becomes [1,2,0,-1]: later
        /// entries shift left, indices above the removed one drop by one, and the last entry
        /// becomes -1.
        /// </summary>
        void OnSpriteRemoved(int gridIndex)
        {
            //Remove sprite from inventory indices and move everything else down by one.
            int removedIndex = m_inventoryIndices[gridIndex];
            for (int i = 0; i < m_inventoryIndices.Length - 1; ++i)
            {
                if (i >= gridIndex)
                {
                    m_inventoryIndices[i] = m_inventoryIndices[i + 1];
                }
                if (m_inventoryIndices[i] >= removedIndex)
                {
                    --m_inventoryIndices[i];
                }
            }
            m_inventoryIndices[m_inventoryIndices.Length - 1] = -1;

            // Ingredients pointing at the removed position are unfilled, and those after it shift
            // down by one.
            if (m_evolveIngredients != null)
            {
                for (int i = 0; i < m_evolveIngredients.Length; ++i)
                {
                    if (gridIndex == m_evolveIngredients[i])
                    {
                        m_evolveIngredients[i] = -1;
                    }
                    else if (gridIndex < m_evolveIngredients[i])
                    {
                        --m_evolveIngredients[i];
                    }
                }
            }

            // Removing the selected sprite clears the selection, and a selection after the removed
            // position moves down by one.
            if (m_selectedGridIndex == gridIndex)
            {
                GridItemSetEquip(m_selectedGridIndex, false);
                m_selectedGridIndex = -1;
            }
            else if (gridIndex < m_selectedGridIndex && m_selectedGridIndex > 0)
            {
                --m_selectedGridIndex;
            }

            // Roster slots after the removed position move down by one, and their equip markers
            // are moved to the item now at that position.
            for (int i = 0; i < m_spriteSlots.Length; ++i)
            {
                if (m_spriteSlots[i] == gridIndex)
                {
                    GridItemSetEquip(m_spriteSlots[i], false);
                    m_spriteSlots[i] = -1;
                }
                else if (m_spriteSlots[i] > gridIndex)
                {
                    GridItemSetEquip(m_spriteSlots[i], false);
                    --m_spriteSlots[i];
                    GridItemSetEquip(m_spriteSlots[i], true);
                }
            }
        }

        /// <summary>
        /// Removes the sprite from the inventory, fixes the index mappings, refreshes the page,
        /// saves the team through the caller's writer, and queues a rebuild.
        /// </summary>
        void RemoveSprite(int gridIndex, PlayerStateWriter writer)
        {
            if(gridIndex >= 0 && gridIndex < m_inventoryIndices.Length)
            {
                SpriteInventory.Instance.Remove(m_inventoryIndices[gridIndex], writer);
            }

            OnSpriteRemoved(gridIndex);
            OnTeamChanged();
            SaveTeam(writer);
            RebuildInventory();
        }

        /// <summary>
        /// Marks the slot's grid item as unequipped and empties the slot; an empty slot index of -1
        /// is passed to the grid helper unchanged.
        /// </summary>
        void UnEquipSpriteFromRoster(int rosterSlotIndex)
        {

            GridItemSetEquip(m_spriteSlots[rosterSlotIndex], false);
            m_spriteSlots[rosterSlotIndex] = -1;
        }

        /// <summary>
        /// Places the add-row button on the first Update after a build has set the flag.
        /// </summary>
        void Update()
        {
            if (m_setAddRow)
            {
                m_setAddRow = false;
                SetAddRowButton();
            }
        }

        void LateUpdate()
        {
            if (m_buildInventory)
            {
                // Cleared children were detached from the grid, so the new grid
                // items get sibling indices that match m_inventoryIndices.
                BuildInventory();
                // The new items have no highlight, so reselecting the remapped selection restores
                // the highlight and refreshes the panels.
                SelectSprite(m_selectedGridIndex);
                m_buildInventory = false;
            }
        }
    }
}
