using UnityEngine;

namespace SonicDash.Objects
{
    /// <summary>
    /// Decides which power-up a track pickup becomes, keeps count of the red star rings on the
    /// track and credits the ones collected.
    /// </summary>
    public class PowerUpManager : MonoSingleton<PowerUpManager>
    {
        [SerializeField]
        private int m_maxRedStarRingsOnTrack = 1;
        [SerializeField]
        private float m_redStarRingChance = 0.1f;

        private int m_redStarRingsOnTrack = 0;

        /// <summary>
        /// One of the power-ups the pickup allows, the enerbeam only on the main track; null when it
        /// allows none.
        /// </summary>
        public PowerUp.Type? PickRandomPowerUp(bool isMainTrack, PowerUp source)
        {
            System.Collections.Generic.List<PowerUp.Type> allowed = new System.Collections.Generic.List<PowerUp.Type>(4);
            if (source.RandomIncludesEnerbeam && isMainTrack)
            {
                allowed.Add(PowerUp.Type.Enerbeam);
            }
            if (source.RandomIncludesMagnet)
            {
                allowed.Add(PowerUp.Type.Magnet);
            }
            if (source.RandomIncludesShield)
            {
                allowed.Add(PowerUp.Type.Shield);
            }
            if (source.RandomIncludesScoreDoubler)
            {
                allowed.Add(PowerUp.Type.ScoreDoubler);
            }
            if (allowed.Count == 0)
            {
                return null;
            }
            return allowed[Random.Range(0, allowed.Count)];
        }

        /// <summary>
        /// Now and then a red star ring, while the track has room for one; otherwise a ring bundle.
        /// </summary>
        public PowerUp.Type? PickRSROrBundles()
        {
            if (m_redStarRingsOnTrack < m_maxRedStarRingsOnTrack && Random.value < m_redStarRingChance)
            {
                return PowerUp.Type.RedStarRing;
            }
            return (Random.value < 0.5f) ? PowerUp.Type.RingsSmall : PowerUp.Type.RingsLarge;
        }

        public bool CanSpawnNoRandomPowerUp(PowerUp.Type type, bool isMainTrack, PowerUp source)
        {
            if (type == PowerUp.Type.Enerbeam)
            {
                return isMainTrack;
            }
            if (type == PowerUp.Type.RedStarRing)
            {
                return m_redStarRingsOnTrack < m_maxRedStarRingsOnTrack;
            }
            return true;
        }

        public void RSRSpawned()
        {
            m_redStarRingsOnTrack++;
        }

        public void RSRDespawned()
        {
            m_redStarRingsOnTrack = Mathf.Max(0, m_redStarRingsOnTrack - 1);
        }

        /// <summary>
        /// The red star ring goes straight to the player's balance.
        /// </summary>
        public void RSRCollected()
        {
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RSRCollected, 1);
            using (PlayerStateWriter writer = new PlayerStateWriter("Red star ring collected"))
            {
                Vendor.Instance.RewardContent(new Vendor.RewardContext(Vendor.Constants.RedStarRingProductName), writer, null, "RunRedStarRing");
            }
        }
    }
}
