/*
 * An overlay page that copies the scorer's current held ring count into m_ringsBanked after the
 * base Show runs, each time it is shown.
 */
using SonicDash.Gameplay;

namespace SonicDash.UI.Content
{
    public class RingsBanked : OverlayPage
    {
        [DefaultPropertyValue("1234")]
        public int m_ringsBanked;

        public override void Show()
        {
            base.Show();
            m_ringsBanked = Scoring.Instance.CurrentHeldRings;
        }
    }
}
