using UnityEngine;
using UnityEngine.UI;
using SonicDash.Player;

namespace SonicDash.UI
{
    /// <summary>
    /// The revive dialog (DialogPageIdentifier.revive) that MainTrackMovementController opens when
    /// the runner dies and can be revived: revive for the "Revive" product's price at this run's
    /// paid revive count (free while VIP revives last), revive by watching a video when one is
    /// ready, or decline, which ends the run.
    /// </summary>
    public class ReviveDialog : DialogPage
    {
        private const string ReviveProductID = "Revive";

        [SerializeField]
        private Text m_costText;

        [SerializeField]
        private GameObject m_videoButton;

        public override void Show()
        {
            base.Show();

            if (m_costText != null && Team.Instance.CanRevive(false))
            {
                int cost;
                VendorProduct.ProductCost.Type type;
                CalculateCost(out cost, out type);
                m_costText.text = Team.Instance.CanVipRevive() ? "0" : cost.ToString();
            }
            if (m_videoButton != null)
            {
                m_videoButton.SetActive(Team.Instance.CanRevive(true));
            }
        }

        public void ReviveWithRings()
        {
            if (!Team.Instance.CanRevive(false))
            {
                return;
            }
            if (Team.Instance.CanVipRevive())
            {
                Revive(false, null, 0);
                return;
            }

            int cost;
            VendorProduct.ProductCost.Type type;
            CalculateCost(out cost, out type);
            // Short of the price, this dialog makes way so that the vendor's shortfall offer shows
            // while the runner still waits on the revive; if no funds come, it asks again.
            bool shortOfFunds = (type == VendorProduct.ProductCost.Type.GoldRings ? PlayerState.Instance.Rings : PlayerState.Instance.RedStarRings) < cost;
            if (shortOfFunds)
            {
                Close();
            }
            Vendor.Instance.AttemptPurchase(ReviveProductID, PaidRevives, true, (bool success, PlayerStateWriter writer, Vendor.VendorContext context) =>
            {
                if (success && shortOfFunds)
                {
                    Team.Instance.Revive(false, type, cost);
                }
                else if (success)
                {
                    Revive(false, type, cost);
                }
                else if (shortOfFunds)
                {
                    DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.revive);
                }
                return true;
            });
        }

        public void ReviveWithVideo()
        {
            if (Team.Instance.CanRevive(true))
            {
                Lorsalio.Ads.ShowRewarded((bool complete, string provider) =>
                {
                    if (complete)
                    {
                        Revive(true, null, 0);
                    }
                });
            }
        }

        public void Decline()
        {
            Close();
            Team.Instance.CurrentCharacter.KillPlayer();
        }

        private int PaidRevives
        {
            get { return (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run); }
        }

        private void CalculateCost(out int cost, out VendorProduct.ProductCost.Type type)
        {
            Vendor.Instance.GetProduct(ReviveProductID).CalculateCost(PaidRevives, out cost, out type);
        }

        private void Revive(bool advert, VendorProduct.ProductCost.Type? type, int cost)
        {
            Close();
            Team.Instance.Revive(advert, type, cost);
        }
    }
}
