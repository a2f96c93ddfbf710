/*
 * Track pickup whose type is fixed when it is spawned. Spawn first resolves the two random types
 * through PowerUpManager, or asks the manager whether a fixed type may appear on this track. It
 * then takes an instance from a pooled prefab, records the resolved type, hides every model and
 * shows the one matching model. For Enerbeam, Magnet, Shield and ScoreDoubler it also switches on
 * the effect of an equipped sprite with a matching chance behaviour. Collect only deactivates the
 * object.
 */
using UnityEngine;

using SonicDash.Utils;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;

namespace SonicDash.Objects
{
    public class PowerUp : MonoBehaviour, Visitable
    {
        /// <summary>
        /// Every value is explicit except RandomRSRorRingBundles, which takes 7 as the member after
        /// RandomPowerUp = 6.
        /// </summary>
        public enum Type
        {
            Enerbeam = 0,
            Magnet = 1,
            SmashMode = 2,
            Shield = 3,
            RingsSmall = 4,
            RingsLarge = 5,

            RandomPowerUp = 6,
            RandomRSRorRingBundles,

            OrbMagnet = 8,
            ScoreDoubler = 9,

            RedStarRing = 10,
        }

        /// <summary>
        /// Pickups that other code names but no Type carries any more, so nothing matches them.
        /// </summary>
        public static class PowerUpNames
        {
            public const Type Bumper = (Type)(-1);
        }

        /// <summary>
        /// The prefab's configured type; Spawn overwrites it on each pooled instance with the
        /// resolved type.
        /// </summary>
        [SerializeField]
        private Type m_powerUpType;

        /// <summary>
        /// These include flags are exposed read-only below; PickRandomPowerUp receives the whole
        /// source component, so they are available to it.
        /// </summary>
        [SerializeField]
        private bool m_randomIncludesEnerbeam = true;

        [SerializeField]
        private bool m_randomIncludesMagnet = true;

        [SerializeField]
        private bool m_randomIncludesShield = true;

        [SerializeField]
        private bool m_randomIncludesScoreDoubler = true;

        /// <summary>
        /// Each model is optional; a null entry is skipped both when hiding models and when showing
        /// one.
        /// </summary>
        public GameObject m_magnetModel;
        public GameObject m_smashModeModel;
        public GameObject m_shieldModel;
        public GameObject m_ringsSmallModel;
        public GameObject m_ringsLargeModel;
        public GameObject m_rsrModel;
        public GameObject m_enerbeamModel;
        public GameObject m_orbMagnetModel;
        public GameObject m_scoreDoublerModel;

        private static nwPrefabPool.PoolIdentifier s_powerUpPool = null;

        public void Accept(Visitor vistior)
        {
            vistior.Visit<PowerUp>(this);
        }
        public Type PowerUpType
        {
            get { return m_powerUpType; }
        }
        public bool RandomIncludesEnerbeam
        {
            get { return m_randomIncludesEnerbeam; }
        }
        public bool RandomIncludesMagnet
        {
            get { return m_randomIncludesMagnet; }
        }
        public bool RandomIncludesShield
        {
            get { return m_randomIncludesShield; }
        }
        public bool RandomIncludesScoreDoubler
        {
            get { return m_randomIncludesScoreDoubler; }
        }
        /// <summary>
        /// A pooled instance may come back with a model from an earlier type still active, so Spawn
        /// hides every model before showing the right one.
        /// </summary>
        private void DisableAllModels()
        {
            if (m_magnetModel != null)
            {
                m_magnetModel.SetActive(false);
            }
            if (m_smashModeModel != null)
            {
                m_smashModeModel.SetActive(false);
            }
            if (m_shieldModel != null)
            {
                m_shieldModel.SetActive(false);
            }
            if (m_ringsSmallModel != null)
            {
                m_ringsSmallModel.SetActive(false);
            }
            if (m_ringsLargeModel != null)
            {
                m_ringsLargeModel.SetActive(false);
            }
            if (m_enerbeamModel != null)
            {
                m_enerbeamModel.SetActive(false);
            }
            if (m_rsrModel != null)
            {
                m_rsrModel.SetActive(false);
            }
            if (m_orbMagnetModel != null)
            {
                m_orbMagnetModel.SetActive(false);
            }
            if (m_scoreDoublerModel != null)
            {
                m_scoreDoublerModel.SetActive(false);
            }
        }

        public static PowerUp Spawn(PowerUp source, nwPrefabPool prefabPool, Transform parent, bool isMainTrack)
        {
            // Held as Type? so that a null result from the manager's pickers ends the spawn at the
            // null check below.
            Type? powerUpType = source.PowerUpType;

            if (powerUpType == Type.RandomPowerUp && powerUpType != null)
            {
                powerUpType = PowerUpManager.Instance.PickRandomPowerUp(isMainTrack, source);
            }
            else if (powerUpType == Type.RandomRSRorRingBundles)
            {
                powerUpType = PowerUpManager.Instance.PickRSROrBundles();
            }
            else if (!PowerUpManager.Instance.CanSpawnNoRandomPowerUp(powerUpType.Value, isMainTrack, source))
            {
                return null;
            }

            if (powerUpType == null)
            {
                return null;
            }

            if (s_powerUpPool == null)
            {
                // Cached in the same way as the Dashpad pool, looked up once by the name
                // "PowerUp".
                s_powerUpPool = prefabPool.GetPool("PowerUp");
            }

            PowerUp powerup = prefabPool.Spawn(s_powerUpPool).GetComponent<PowerUp>();

            // Overwrites whatever type the pooled instance had before, so random sources spawn as
            // the concrete type that was picked.
            powerup.m_powerUpType = powerUpType.Value;

            // RSRSpawned is reported for every Red Star Ring, whether it was placed directly or
            // picked through RandomRSRorRingBundles.
            if (powerup.m_powerUpType == Type.RedStarRing)
            {
                PowerUpManager.Instance.RSRSpawned();
            }

            powerup.transform.parent = parent.transform;
            powerup.transform.position = Vector3.zero;
            powerup.transform.rotation = Quaternion.identity;
            powerup.DisableAllModels();

            // Only the first matching branch runs. A type whose model field is null, or that has
            // no branch here, is left with every model hidden.
            if (powerup.PowerUpType == Type.RedStarRing && powerup.m_rsrModel != null)
            {
                powerup.m_rsrModel.SetActive(true);
            }
            else if (powerup.PowerUpType == Type.Enerbeam && powerup.m_enerbeamModel != null)
            {
                powerup.m_enerbeamModel.SetActive(true);

                SpriteInstance instance;
                // The equipped sprite's effect is switched on whenever the out instance comes back
                // non-null.
                EnerbeamChanceBehaviour behavior = SpriteInventory.Instance.GetEquippedBehaviour<EnerbeamChanceBehaviour>(out instance);
                if (instance != null)
                {
                    instance.SetEffectActive(true);
                }
            }
            else if (powerup.PowerUpType == Type.Magnet && powerup.m_magnetModel != null)
            {
                powerup.m_magnetModel.SetActive(true);

                SpriteInstance instance;
                RingMagnetChanceBehaviour behavior = SpriteInventory.Instance.GetEquippedBehaviour<RingMagnetChanceBehaviour>(out instance);
                // The effect shows only when a matching behaviour is equipped and its sprite
                // instance was returned; the Shield and ScoreDoubler branches below use the same
                // test.
                if (behavior != null && instance != null)
                {
                    instance.SetEffectActive(true);
                }
            }
            else if (powerup.PowerUpType == Type.Shield && powerup.m_shieldModel != null)
            {
                powerup.m_shieldModel.SetActive(true);

                SpriteInstance instance;
                ShieldChanceBehaviour behavior = SpriteInventory.Instance.GetEquippedBehaviour<ShieldChanceBehaviour>(out instance);
                if (behavior != null && instance != null)
                {
                    instance.SetEffectActive(true);
                }
            }
            else if (powerup.PowerUpType == Type.RingsSmall && powerup.m_ringsSmallModel != null)
            {
                powerup.m_ringsSmallModel.SetActive(true);
            }
            else if (powerup.PowerUpType == Type.RingsLarge && powerup.m_ringsLargeModel != null)
            {
                powerup.m_ringsLargeModel.SetActive(true);
            }
            else if (powerup.PowerUpType == Type.ScoreDoubler && powerup.m_scoreDoublerModel != null)
            {
                powerup.m_scoreDoublerModel.SetActive(true);

                SpriteInstance instance;
                TwoTimesMultiplierChanceBehaviour behavior = SpriteInventory.Instance.GetEquippedBehaviour<TwoTimesMultiplierChanceBehaviour>(out instance);
                if (behavior != null && instance != null)
                {
                    instance.SetEffectActive(true);
                }
            }

            return powerup;
        }

        public void Collect()
        {
            // Only deactivates the GameObject.
            gameObject.SetActive(false);
        }
    }
}
