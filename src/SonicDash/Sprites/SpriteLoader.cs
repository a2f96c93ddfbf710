/*
 * Spawns the effect objects for the sprites equipped in the player's slots, keeps one record per
 * slot, tears those objects down again, and reacts to run events by switching sprite effects and
 * counting sprite use. PerformSpriteLoading asks PlayerState and SpriteInventory which sprite sits
 * in each slot and runs LoadSprite for each one in turn, then applies each sprite's parent
 * colours. PerformSpriteUnloading empties every slot through UnloadSprite. The m_currentSprites
 * array is the shared state: LoadSprite fills a slot, UnloadSprite clears it, and the event
 * handlers read it.
 */
using System.Collections;
using UnityEngine;
using SonicDash.Inventory;
using SonicDash.SpriteBehaviour;
using SonicDash.Gameplay;
using SonicDash.Analytics;
using SonicDash.Constants;

namespace SonicDash.Sprites
{
    public class SpriteLoader : MonoSingleton<SpriteLoader>
    {
        /// <summary>
        /// Pairs a loaded sprite with the effect object spawned for it. LoadSprite sets both fields
        /// of a slot together and UnloadSprite clears both, so a slot that holds an instance also
        /// holds its object.
        /// </summary>
        private struct LoadedSpriteData
        {
            public SpriteInstance       m_spriteInstance;
            public GameObject           m_gameObject;
        };

        /// <summary>
        /// Holds one entry per slot index, sized by SpriteDefines.MaxLoadedSprites; the slot index
        /// also picks the follow position in LoadSprite.
        /// </summary>
        private LoadedSpriteData[]      m_currentSprites = new LoadedSpriteData[SpriteDefines.MaxLoadedSprites];

        #region Overridden Functions

        protected override void Awake()
        {
            base.Awake();

            // Starts every slot empty, so the colour pass, unloading and run telemetry all skip
            // slots that were never filled.
            for (int i=0; i<SpriteDefines.MaxLoadedSprites; ++i)
            {
                m_currentSprites[i].m_spriteInstance = null;
                m_currentSprites[i].m_gameObject     = null;
            }
        }

        #endregion

        #region Public Functions

        public IEnumerator PerformSpriteLoading()
        {
            // load all the equipped sprites
            for (int i=0; i<SpriteDefines.MaxLoadedSprites; ++i)
            {
                // A negative index means nothing is equipped in this slot, so the slot is skipped.
                int inventoryIndex = PlayerState.Instance.GetSpriteInventoryIndexInSlot(i);

                if (inventoryIndex >= 0)
                {
                    SpriteInstance instance = SpriteInventory.Instance.GetSprite(inventoryIndex);

                    if (instance != null)
                    {
                        // Slots load one after another, each waiting for its own LoadSprite, so
                        // loading takes at least one frame for every sprite that has an effect
                        // prefab.
                        yield return StartCoroutine(LoadSprite(i, instance));
                    }
                }
            }

            // Handle any colour changes after we've finished all the sprite loading
            for (int i=0; i<SpriteDefines.MaxLoadedSprites; ++i)
            {
                SpriteInstance spriteInstance = m_currentSprites[i].m_spriteInstance;

                if (spriteInstance != null)
                {
                    // The true argument includes inactive children, because LoadSprite switched
                    // off every effect variant except the one for this sprite's type.
                    SpriteColourModifier[] colourModifiers = m_currentSprites[i].m_gameObject.GetComponentsInChildren<SpriteColourModifier>(true);

                    foreach (SpriteColourModifier colourModifier in colourModifiers)
                    {
                        colourModifier.SetColours(spriteInstance.Parent.PrimaryColour, spriteInstance.Parent.SecondaryColour);
                    }
                }
            }
        }

        public IEnumerator PerformSpriteUnloading()
        {
            // unload all the equipped sprites
            for (int i=0; i<SpriteDefines.MaxLoadedSprites; ++i)
            {
                // UnloadSprite always yields one frame at its end, so clearing all slots takes
                // MaxLoadedSprites frames even when every slot is empty.
                yield return StartCoroutine(UnloadSprite(i));
            }
        }

        #endregion
        #region Helper Functions

        /// <summary>
        /// Spawns the sprite's effect prefab, records it in the slot, enables the effect variant
        /// matching the sprite's type and passes the object and active effect to the sprite
        /// instance. A sprite whose parent has no EffectPrefab is never stored in a slot, so the
        /// colour pass, unloading and run telemetry all ignore it.
        /// </summary>
        private IEnumerator LoadSprite(int slot, SpriteInstance spriteInstance)
        {
            if (spriteInstance != null)
            {
                if (spriteInstance.Parent.EffectPrefab)
                {
                    // Instantiate the effect
                    GameObject instance = Instantiate(spriteInstance.Parent.EffectPrefab) as GameObject;
                    
                    // Make sure we get the effect spawned at the beginning of the run frame
                    yield return null;

                    // Add the sprite instance to a slot
                    m_currentSprites[slot].m_spriteInstance = spriteInstance;

                    instance.transform.parent = this.transform;
                    m_currentSprites[slot].m_gameObject = instance;

                    // All variants start off and only one is enabled. A durable sprite's level
                    // picks its variant; for any type other than Consumable or Durable nothing is
                    // enabled and a null active effect is passed on.
                    SpriteEffects effects = instance.GetComponent<SpriteEffects>();
                    effects.DisableAllEffects();

                    ParticleSystem activeEffect = null;

                    if (spriteInstance.Parent.Type == SpriteDefines.SpriteType.Consumable)
                    {
                        effects.GetConsumableEffect().gameObject.SetActive(true);
                        activeEffect = effects.GetConsumableActiveEffect();
                    }
                    else if (spriteInstance.Parent.Type == SpriteDefines.SpriteType.Durable)
                    {
                        DurableSpriteInstance durableSpriteInstance = (DurableSpriteInstance)spriteInstance;

                        effects.GetDurableEffect(durableSpriteInstance.GetLevel()).gameObject.SetActive(true);
                        activeEffect = effects.GetDurableActiveEffect(durableSpriteInstance.GetLevel());
                    }

                    spriteInstance.OnSpriteInstanceLoad(instance, activeEffect);

                    SpriteFollow follow = instance.GetComponent<SpriteFollow>();
                    // Slot 0 follows on the left, slot 1 in the centre, and every other slot on
                    // the right.
                    follow.SetTarget((slot == 0) ? SpriteFollow.Target.Left : (slot == 1) ? SpriteFollow.Target.Center : SpriteFollow.Target.Right);
                }
            }
        }

        private IEnumerator UnloadSprite(int slot)
        {
            // Both the instance and the object are read before the slot is cleared, so the unload
            // callback and Destroy still reach them.
            GameObject spriteObject = m_currentSprites[slot].m_gameObject;
            SpriteInstance spriteInstance = m_currentSprites[slot].m_spriteInstance;

            if (spriteInstance != null)
            {
                spriteInstance.OnSpriteInstanceUnload();
            }

            if (spriteObject != null)
            {
                // the destroy is deferred, so by waiting a frame we make sure the sprite has fully vanished
                Destroy(spriteObject);
            }

            m_currentSprites[slot].m_spriteInstance = null;
            m_currentSprites[slot].m_gameObject     = null;

            yield return null;
        }

        #endregion
        #region MonoBehaviour Functions

        private void Start()
        {
            // Subscribes this object to the run-start, dash-ended and cutscene-finished events
            // through the shared dispatcher.
            HLEventDispatch.RegisterInterest(EventNames.StartRunning, this);
            HLEventDispatch.RegisterInterest(EventNames.OnDashEnded, this);
            HLEventDispatch.RegisterInterest(EventNames.CutsceneFinished, this);
        }

        #endregion
        #region Event Handler Functions

        private void Event_StartRunning()
        {
            SpriteInstance activeSpriteInstance;
            // The same out variable serves both lookups, and each call overwrites it. The ring
            // multiplier and free revive effects are switched on here and never switched off in
            // this class.
            RingMultiplierBehaviour instance = SpriteInventory.Instance.GetEquippedBehaviour<RingMultiplierBehaviour>(out activeSpriteInstance);

            if (instance != null && activeSpriteInstance != null)
            {
                // Just leave it active, as it's active for the whole run
                activeSpriteInstance.SetEffectActive(true);
            }

            FreeReviveBehaviour instance2 = SpriteInventory.Instance.GetEquippedBehaviour<FreeReviveBehaviour>(out activeSpriteInstance);

            if (instance2 != null && activeSpriteInstance != null)
            {
                // Just leave it active, as it's active for the whole run
                activeSpriteInstance.SetEffectActive(true);
            }

            // Counts each loaded slot once per run. For example, one consumable plus one evolved
            // durable raises UsedSprite by 2 and UsedConsumableSprite, UsedDurableSprite and
            // UsedEvolvedSprite by 1 each. Any type other than Consumable counts as durable, and
            // the evolved check applies only when the instance really is a DurableSpriteInstance.
            for (int i=0; i< m_currentSprites.Length; ++i)
            {
                if (m_currentSprites[i].m_spriteInstance != null)
                {
                    Telemetry.A10_SpriteUsed(m_currentSprites[i].m_spriteInstance, Telemetry.A10_SpriteUsedType.Run);

                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedSprite, 1);
                    if (m_currentSprites[i].m_spriteInstance.Parent.Type == SpriteDefines.SpriteType.Consumable)
                    {
                        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedConsumableSprite, 1);
                    }
                    else
                    {
                        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedDurableSprite, 1);
                        DurableSpriteInstance dsi = m_currentSprites[i].m_spriteInstance as DurableSpriteInstance;
                        if (dsi != null && dsi.HasEvolved())
                        {
                            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedEvolvedSprite, 1);
                        }
                    }
                }
            }
        }

        private void Event_CutsceneFinished()
        {
            SpriteInstance activeSpriteInstance;
            // The head start is requested whenever the behaviour is equipped, without checking the
            // returned sprite instance.
            HeadStartBehaviour instance = SpriteInventory.Instance.GetEquippedBehaviour<HeadStartBehaviour>(out activeSpriteInstance);

            if (instance != null)
            {
                // Issue a head start request
                Dashing.Instance.RequestHeadStart();
            }
        }

        private void Event_OnDashEnded()
        {
            SpriteInstance activeSpriteInstance;
            // Switches the head start sprite's effect off when a dash ends. Unlike the cutscene
            // handler, this also requires the sprite instance to be found.
            HeadStartBehaviour instance = SpriteInventory.Instance.GetEquippedBehaviour<HeadStartBehaviour>(out activeSpriteInstance);

            if (instance != null && activeSpriteInstance != null)
            {
                activeSpriteInstance.SetEffectActive(false);
            }
        }

        #endregion
    }
}
