/*
 * Loads the sprite database prefab once asset bundles are ready and instantiates it under this
 * object. Its DurableSprite and ConsumableSprite components are then indexed by a SpriteDefinition
 * built from each component's type and object name. IsLoaded becomes true when LoadDatabase
 * finishes, and SpriteDropManager polls it before picking a reward. Lookups go through GetSprite,
 * which chooses the dictionary from the definition's type. The query methods filter those
 * dictionaries by validity, enabled state, FTUE flag or rank. Default sell prices come from a
 * SpriteSellPrices component on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using SonicDash.Constants;
using UnityEngine;

namespace SonicDash.Sprites
{
    public class SpriteDatabase : MonoSingleton<SpriteDatabase>
    {
        /// <summary>
        /// Set at the end of LoadDatabase, whether or not the prefab was loaded.
        /// </summary>
        public bool IsLoaded { get; private set; }

        private Dictionary<SpriteDefinition, DurableSprite> m_durableSprites;
        private Dictionary<SpriteDefinition, ConsumableSprite> m_consumableSprites;

        protected override void Awake()
        {
            base.Awake();
            StartCoroutine(LoadDatabase());
        }

        /// <summary>
        /// Waits first on AssetBundleManager and then on the asset handle. If a newer version of
        /// the asset is pending, it runs UpdateToLatest and waits one more frame before reading
        /// Asset.
        /// </summary>
        private IEnumerator LoadDatabase()
        {
            while (!AssetBundleManager.IsReady)
            {
                yield return null;
            }

            AssetHandle databaseHandle = AssetManager.LoadAsset("SpriteDatabase", "Assets/Dash Assets/Prefabs/Sprites/SpriteDatabase.prefab", typeof(GameObject));
            while (!databaseHandle.IsReady)
            {
                yield return null;
            }
            if (databaseHandle.IsLatestPending)
            {
                yield return StartCoroutine(databaseHandle.UpdateToLatest());
                yield return null;
            }

            GameObject prefab = databaseHandle.Asset as GameObject;
            if (prefab != null)
            {
               // Parenting the copy under this object means it is destroyed along with the
               // database singleton.
               GameObject instance = Instantiate(prefab) as GameObject;
                instance.transform.parent = transform;

                // Passing true to GetComponentsInChildren includes sprites on inactive children.
                // Each sprite receives its definition through Initialise before it is stored.
                DurableSprite[] durableSprites = instance.GetComponentsInChildren<DurableSprite>(true);
                m_durableSprites = new Dictionary<SpriteDefinition, DurableSprite>(durableSprites.Length);
                foreach (DurableSprite sprite in durableSprites)
                {
                    SpriteDefinition definition = SpriteDefinition.Create(SpriteDefines.SpriteType.Durable, sprite.name);
                    sprite.Initialise(definition);
                    m_durableSprites.Add(definition, sprite);
                }

                ConsumableSprite[] consumableSprites = instance.GetComponentsInChildren<ConsumableSprite>(true);
                m_consumableSprites = new Dictionary<SpriteDefinition, ConsumableSprite>(consumableSprites.Length);
                foreach (ConsumableSprite sprite in consumableSprites)
                {
                    SpriteDefinition definition = SpriteDefinition.Create(SpriteDefines.SpriteType.Consumable, sprite.name);
                    sprite.Initialise(definition);
                    m_consumableSprites.Add(definition, sprite);
                }
            }

            IsLoaded = true;
        }

        /// <summary>
        /// Returns null for a definition that is not durable, rather than casting it to the wrong
        /// type.
        /// </summary>
        public DurableSprite GetDurableSprite(SpriteDefinition spriteDefinition)
        {
            if (spriteDefinition.Type == SpriteDefines.SpriteType.Durable)
            {
                return (DurableSprite)GetSprite(spriteDefinition);
            }
            return null;
        }

        public ConsumableSprite GetConsumableSprite(SpriteDefinition spriteDefinition)
        {
            if (spriteDefinition.Type == SpriteDefines.SpriteType.Consumable)
            {
                return (ConsumableSprite)GetSprite(spriteDefinition);
            }
            return null;
        }

        /// <summary>
        /// Returns null for an invalid definition or an unknown type. A valid definition that is
        /// absent from the dictionary makes the indexer throw KeyNotFoundException.
        /// </summary>
        public Sprite GetSprite(SpriteDefinition spriteDefinition)
        {
            if (spriteDefinition.IsValid())
            {
                if (spriteDefinition.Type == SpriteDefines.SpriteType.Durable)
                {
                    return m_durableSprites[spriteDefinition];
                }

                if (spriteDefinition.Type == SpriteDefines.SpriteType.Consumable)
                {
                    return m_consumableSprites[spriteDefinition];
                }
            }

            return null;
        }

        /// <summary>
        /// The callers in this class pass only keys taken from the dictionaries, so GetSprite finds
        /// a sprite for them.
        /// </summary>
        public bool IsSpriteEnabledInGame(SpriteDefinition sprite)
        {
            return GetSprite(sprite).GetIsEnabledInGame();
        }

        public bool IsFTUESprite(SpriteDefinition sprite)
        {
            return GetSprite(sprite).GetIsFTUESprite();
        }

        /// <summary>
        /// Returns the first flagged sprite in the dictionary's enumeration order, or an empty
        /// definition when no consumable is flagged.
        /// </summary>
        public SpriteDefinition GetCosumeableFTUESprite()
        {
            foreach (SpriteDefinition spriteDef in m_consumableSprites.Keys)
            {
                if (spriteDef.IsValid() && IsFTUESprite(spriteDef))
                {
                    return spriteDef;
                }
            }
            return SpriteDefinition.CreateEmpty();
        }

        /// <summary>
        /// Works the same way over the durable sprites.
        /// </summary>
        public SpriteDefinition GetDurableFTUESprite()
        {
            foreach (SpriteDefinition spriteDef in m_durableSprites.Keys)
            {
                if (spriteDef.IsValid() && IsFTUESprite(spriteDef))
                {
                    return spriteDef;
                }
            }
            return SpriteDefinition.CreateEmpty();
        }

        /// <summary>
        /// Lists all enabled durable sprites first, followed by all enabled consumable sprites.
        /// </summary>
        public SpriteDefinition[] GetAllEnabledSprites()
        {
            List<SpriteDefinition> enabledSpritesSoFar = new List<SpriteDefinition>();
            foreach (SpriteDefinition spriteDef in m_durableSprites.Keys)
            {
                if (spriteDef.IsValid() && IsSpriteEnabledInGame(spriteDef))
                {
                    enabledSpritesSoFar.Add(spriteDef);
                }
            }
            foreach (SpriteDefinition spriteDef in m_consumableSprites.Keys)
            {
                if (spriteDef.IsValid() && IsSpriteEnabledInGame(spriteDef))
                {
                    enabledSpritesSoFar.Add(spriteDef);
                }
            }
            return enabledSpritesSoFar.ToArray();
        }

        public SpriteDefinition[] GetAllEnabledDurableSprites()
        {
            List<SpriteDefinition> enabledSpritesSoFar = new List<SpriteDefinition>();
            foreach (SpriteDefinition spriteDef in m_durableSprites.Keys)
            {
                if (spriteDef.IsValid() && IsSpriteEnabledInGame(spriteDef))
                {
                    enabledSpritesSoFar.Add(spriteDef);
                }
            }
            return enabledSpritesSoFar.ToArray();
        }

        /// <summary>
        /// Applies the same filter as GetAllEnabledDurableSprites.
        /// </summary>
        public SpriteDefinition[] GetEnabledDurableSpritesInDatabase()
        {
            List<SpriteDefinition> enabledSpritesSoFar = new List<SpriteDefinition>();
            foreach (SpriteDefinition spriteDef in m_durableSprites.Keys)
            {
                if (spriteDef.IsValid() && IsSpriteEnabledInGame(spriteDef))
                {
                    enabledSpritesSoFar.Add(spriteDef);
                }
            }
            return enabledSpritesSoFar.ToArray();
        }

        /// <summary>
        /// The default RankFilter of -1, or any negative value, keeps every rank, while 2 keeps
        /// only rank-2 consumables. Rank is read before the validity check.
        /// </summary>
        public SpriteDefinition[] GetEnabledConsumeableSpritesInDatabase(int RankFilter = -1)
        {
            List<SpriteDefinition> enabledSpritesSoFar = new List<SpriteDefinition>();
            foreach (SpriteDefinition spriteDef in m_consumableSprites.Keys)
            {
                int thisSpriteRank = m_consumableSprites[spriteDef].Rank;
                if (RankFilter < 0 || thisSpriteRank == RankFilter)
                {
                    if (spriteDef.IsValid() && IsSpriteEnabledInGame(spriteDef))
                    {
                        enabledSpritesSoFar.Add(spriteDef);
                    }
                }
            }
            return enabledSpritesSoFar.ToArray();
        }

        /// <summary>
        /// Looks up SpriteSellPrices on this object on every call. Without that component, the
        /// price is 0.
        /// </summary>
        public int GetDefaultConsumeableSpritePrice(int rank)
        {
            SpriteSellPrices pricesObject = this.gameObject.GetComponent<SpriteSellPrices>();
            if (pricesObject != null)
            {
                return pricesObject.GetConsumableSellPrice(rank);
            }

            return 0;
        }

        /// <summary>
        /// Works the same way as the consumable price, but by durable level.
        /// </summary>
        public int GetDefaultDurableSpritePrice(int level)
        {
            SpriteSellPrices pricesObject = this.gameObject.GetComponent<SpriteSellPrices>();
            if (pricesObject != null)
            {
                return pricesObject.GetDurableSellPrice(level);
            }

            return 0;
        }
    }
}
