using SonicDash.Inventory;

namespace SonicDash.UI
{
    /// <summary>
    /// Opens the award overlay (AwardDialog) for a prize. Does nothing when no award overlay is
    /// registered.
    /// </summary>
    public static class AwardDialogHelper
    {
        public static void OpenPrizeAwardOverlay(PrizeManager.Type type, int prizeValue)
        {
            AwardDialog dialog = Open();
            if (dialog != null)
            {
                dialog.ShowPrizeTitle();
                dialog.SetPrize(type, prizeValue);
            }
        }

        public static void OpenDistanceOverlay(float currentDistance, float targetDistance, PrizeManager.Type type, int prizeValue)
        {
            AwardDialog dialog = Open();
            if (dialog != null)
            {
                dialog.SetDistance(targetDistance, currentDistance);
                dialog.SetPrize(type, prizeValue);
            }
        }

        /// <summary>
        /// Shows the overlay first, because showing it hides every element.
        /// </summary>
        private static AwardDialog Open()
        {
            AwardDialog dialog = GuiPageRegistry.Instance.GetGuiPage<AwardDialog>();
            if (dialog != null)
            {
                OverlaySystem.Instance.ShowPage(dialog);
            }
            return dialog;
        }
    }
}
