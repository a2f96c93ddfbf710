/*
 * Exposes FTUE actions as simple public methods that forward to FTUEManager, the sprite drop, the
 * inventory and the vendor. Player-state changes are grouped inside a PlayerStateWriter using
 * block. KnucklesTutorialActive is copied from the manager each time the object is enabled, so it
 * can be out of date until the next enable.
 */
using UnityEngine;
using SonicDash.UI;
using SonicDash.Inventory;

namespace SonicDash.FTUE
{
    public class FTUEHelper : MonoBehaviour
    {
        [SerializeField]
        private int m_RedStarRings = 25;

        [SerializeField]
        private int m_GoldRings = 1000;

        [HideInInspector]
        public bool KnucklesTutorialActive = false;

        #region UNITY_FUNCTIONS

        public void OnEnable()
        {
            KnucklesTutorialActive = FTUEManager.Instance.GetKnucklesTutorialActive();
        }

        #endregion

        #region FTUE EVENTS_TO_MOVE
        /// <summary>
        /// One writer covers both the phase change and the optional save, so both land within the
        /// same writer scope.
        /// </summary>
        public void GoToPhase(string phase, bool save)
        {
            using (PlayerStateWriter saveWriter = new PlayerStateWriter("FTUE_GoToPhase"))
            {
                FTUEManager.Instance.GotoPhase(phase, saveWriter);

                if (save)
                {
                    FTUEManager.Instance.SaveFTUEProgress(saveWriter);
                }
            }
        }

        public void SaveFTUEProgress()
        {
            using(PlayerStateWriter saveWriter = new PlayerStateWriter("SaveFTUEProgress"))
            {
                FTUEManager.Instance.SaveFTUEProgress(saveWriter);
            }
        }

        public void ResetFTUETutorials()
        {
            FTUEManager.Instance.ResetFTUETutorials();
        }

        public void ReApplyFTUE()
        {
            FTUEManager.Instance.ReApplyCurrentPhase();
        }

        /// <summary>
        /// Calls the same reset as ResetFTUETutorials; there is no separate start path.
        /// </summary>
        public void StartFTUE()
        {
            FTUEManager.Instance.ResetFTUETutorials();
        }

        public void SkipFTUE()
        {
            FTUEManager.Instance.SkipFTUETutorials();
        }

        /// <summary>
        /// The dialog and the inventory both read AwardedSprite before SetupNewSpriteDrop runs, so
        /// the sprite shown is the one that was added. The dialog page is shown only after the
        /// writer is disposed.
        /// </summary>
        public void DropFTUEConsumeableSprite()
        {
            SpriteDropManager.Instance.SetupFTUESpriteDrop(false);
            SpriteDropDialog spriteDialog = FindObjectOfType<SpriteDropDialog>();
            spriteDialog.SpriteWon = SpriteDropManager.Instance.AwardedSprite;

            using (PlayerStateWriter writer = new PlayerStateWriter("DropFTUEConsumeableSprite"))
            {
                SpriteInventory.Instance.Add(SpriteDropManager.Instance.AwardedSprite, writer);
                SpriteDropManager.Instance.SetupNewSpriteDrop(writer);
            }

            DialogSystem.Instance.ShowPage(DialogPageIdentifier.sprite_drop_dialog);
        }

        /// <summary>
        /// Grants both currencies through one writer with separate reward tags. Quantities come
        /// from the inspector: 25 red star rings and 1000 gold rings by default.
        /// </summary>
        public void GiveRedRings()
        {
            using (PlayerStateWriter saveWriter = new PlayerStateWriter("Giving RSR for FTUE"))
            {
                Vendor.RewardContext redRings = new Vendor.RewardContext("RedStarRing");
                redRings.Quantity = m_RedStarRings;
                Vendor.Instance.RewardContent(redRings, saveWriter, null, "FTUERedStarRings");
                Vendor.RewardContext goldRings = new Vendor.RewardContext("GoldRing");
                goldRings.Quantity = m_GoldRings;
                Vendor.Instance.RewardContent(goldRings, saveWriter, null, "FTUEGoldRings");
            }
        }

        /// <summary>
        /// The coroutine runs on this component, so Unity stops it if this object is deactivated or
        /// destroyed before it finishes.
        /// </summary>
        public void EndComboPause()
        {
            StartCoroutine(FTUEManager.Instance.EndComboSlowDown());
        }

        public void EndComboTutorial()
        {
            FTUEManager.Instance.CompleteComboTutorial();
        }

        #endregion
    }
}
