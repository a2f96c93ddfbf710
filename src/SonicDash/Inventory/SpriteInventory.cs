using System.Collections.Generic;
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;

namespace SonicDash.Inventory
{
	/// <summary>
	/// Owns the runtime list of sprite instances; equip slots hold indexes into this list, so their
	/// order matters.
	/// </summary>
	public class SpriteInventory: MonoSingleton<SpriteInventory>
    {
		[SerializeField]
		int m_numInitialUnlockedSlots = 8;
    
		[SerializeField]
		float[] m_ConsumeableSpriteRankProbabilities = new float[]{70.0f, 25.0f, 5.0f};
		[SerializeField]
		float m_ConsumeableSpriteProbability = 60.0f;
		
		[SerializeField]
		float m_DurableSpriteProbability = 40.0f;
		
		[SerializeField]
		float[] m_DurableSpriteLevelProbabilities = new float[(int)DurableSprite.Level.LevelMax];

        private List<SpriteInstance> m_sprites = new List<SpriteInstance>();

        public bool Add(SpriteInstance spriteInstance, PlayerStateWriter writer)
        {
            if (spriteInstance != null)
            {
                // Hooking the callback first means any later level change on this instance
                // rewrites the saved inventory.
                spriteInstance.OnChangedFunc = OnSpriteInstanceChanged;
                m_sprites.Add(spriteInstance);
                writer.PlayerState.SetSpriteInventory(m_sprites,PlayerState.Instance.SpriteSlots);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a sprite instance for the given sprite definition.
        /// </summary>
        /// <param name="spriteDefinition"></param>
        /// <returns></returns>
        public SpriteInstance CreateSpriteInstance(SpriteDefinition spriteDefinition)
        {
            if (spriteDefinition.Type == SpriteDefines.SpriteType.Durable)
            {
                DurableSpriteData data = new DurableSpriteData();
                data.m_level = DurableSprite.Level.Level1;
                return CreateSpriteInstance(spriteDefinition,data);
            }
            else if (spriteDefinition.Type == SpriteDefines.SpriteType.Consumable)
            {
                ConsumableSprite sprite = SpriteDatabase.Instance.GetConsumableSprite(spriteDefinition);
                SpriteBehaviour.SpriteBehaviour behaviour = sprite ? sprite.GetComponent<SpriteBehaviour.SpriteBehaviour>() : null;

                // sprite is only dereferenced when present, so a missing sprite gives no
                // instance.
                if (sprite)
                {
                    return new ConsumableSpriteInstance(sprite,behaviour);
                }
            }
            return null;
        }

        public SpriteInstance CreateSpriteInstance(SpriteDefinition spriteDefinition, DurableSpriteData spriteData)
        {
            if (spriteDefinition.Type == SpriteDefines.SpriteType.Durable)
            {
                //Get sprite with stats from the database
                DurableSprite sprite = SpriteDatabase.Instance.GetDurableSprite(spriteDefinition);
                SpriteBehaviour.SpriteBehaviour behaviour = sprite ? sprite.GetComponent<SpriteBehaviour.SpriteBehaviour>() : null;

                if ( sprite )
                    return new DurableSpriteInstance(sprite, behaviour, spriteData);
            
            }
            return null;
        }
        
        //==========RANDOM GENERATION FUNCTIONS==============

		/*
		 * Returns a random sprite definition from the given array, weighted by sprite
		 * drop rates. As such, sprites with higher drop rates are more likely to be picked.
		 */
		SpriteDefinition SelectRandomSpriteFromList(ref SpriteDefinition[] sprites)
		{
			//No sprites, return an empty sprite definition
			if(sprites == null || sprites.Length < 1)
			{
				// With an empty list the caller receives an empty definition and
				// CreateSpriteInstance then returns null for it.
				return SpriteDefinition.CreateEmpty();
			}
			
            //First, calculate the total drop rate of all these sprites
			float[] upperIntervalBound = new float[sprites.Length];
			float totalDropRate = 0.0f;
			for(int i = 0; i < sprites.Length; ++i)
			{
                totalDropRate += SpriteDatabase.Instance.GetSprite(sprites[i]).DropRate;
				// Holds each sprite's own weight, not a running total; the loop below subtracts
				// them in order.
				upperIntervalBound[i] = SpriteDatabase.Instance.GetSprite(sprites[i]).DropRate;
			}
			
			//Generate a random number between 0 and the total drop rate. We'll then subtract
			//each of the individual rates until we reach something negative.
			float randomSpriteProbability = Random.Range(0.0f, totalDropRate);
			int selectedIntervalIndex = 0;
            selectedIntervalIndex = 0;
			// Example: weights 2, 1 and a roll of 2.5 gives 0.5 then -0.5, leaving the index at 2,
			// then decrementing it picks the second sprite.
			while(randomSpriteProbability > 0.0f)
			{
				randomSpriteProbability -= upperIntervalBound[selectedIntervalIndex];
				selectedIntervalIndex++;
			}
			
			selectedIntervalIndex--;
			// A roll of exactly 0 skips the loop, so the index would be -1 and is clamped to the
			// first sprite.
			if(selectedIntervalIndex < 0)
			{
				selectedIntervalIndex = 0;
			}
			
			return sprites[selectedIntervalIndex];
		}
		
		//Returns a random consumeable sprite from the database depending on
		//sprite rank probabilites
		public ConsumableSpriteInstance CreateRandomConsumableSpriteInstance()
		{
			//Determine what rank consumable sprite the player will get
			int rank = 0;
			
			//Create intervals based off of probabilites
			float[] upperIntervalBound = new float[m_ConsumeableSpriteRankProbabilities.Length];
			float totalRateRange = 0;
			for(int i = 0; i < m_ConsumeableSpriteRankProbabilities.Length; ++i)
			{
				totalRateRange += m_ConsumeableSpriteRankProbabilities[i];
				// Defaults are 70, 25 and 5, so a roll picks rank 0, 1 or 2 with those percentages
				// of the total.
				upperIntervalBound[i] = m_ConsumeableSpriteRankProbabilities[i];
			}
			
			//Generate random number between 0 and total range
			float randomFloat = Random.Range(0.0f, totalRateRange);
			
			//Subtract range intervals from total range, once it goes negative we've found our probability interval
			rank = 0;
			while(randomFloat > 0.0f)
			{
				randomFloat -= upperIntervalBound[rank];
				rank++;
			}
			
			// The loop leaves the rank one past the chosen interval; a roll of 0 lands on -1 and
			// becomes rank 0.
			rank--;
			if(rank < 0)
			{
				rank = 0;
			}
			
			return CreateRandomConsumableSpriteInstance(rank);	
		}
		
		public ConsumableSpriteInstance CreateRandomConsumableSpriteInstance(int rankFilter)
		{
			//Select random sprite based off of this
			SpriteDefinition[] sprites = SpriteDatabase.Instance.GetEnabledConsumeableSpritesInDatabase(rankFilter);	
			SpriteDefinition spriteDefinition = SelectRandomSpriteFromList(ref sprites);
			
			// The cast assumes the database only returns consumable definitions for this filter;
			// an empty list gives null.
			return (ConsumableSpriteInstance)CreateSpriteInstance(spriteDefinition);
		}
		
		public DurableSpriteInstance CreateRandomDurableSpriteInstance(DurableSprite.Level initLevel)
		{
			SpriteDefinition[] sprites = SpriteDatabase.Instance.GetEnabledDurableSpritesInDatabase();
			SpriteDefinition spriteDefinition = SelectRandomSpriteFromList(ref sprites);
			
			DurableSpriteData data = new DurableSpriteData();
			data.m_level = initLevel;
			return (DurableSpriteInstance)CreateSpriteInstance(spriteDefinition, data);
		}
		
		public DurableSpriteInstance CreateRandomDurableSpriteInstance()
		{
			//Determine what level durable sprite the player will get
			int durableLevel = 0;
			
			//Create intervals based off of probabilites
			float[] upperIntervalBound = new float[m_DurableSpriteLevelProbabilities.Length];
			float totalRateRange = 0;
			for(int i = 0; i < m_DurableSpriteLevelProbabilities.Length; ++i)
			{
				totalRateRange += m_DurableSpriteLevelProbabilities[i];
				// Weights all default to 0, so unless they are set, the total is 0, every roll is
				// 0, and the result is always Level1.
				upperIntervalBound[i] = m_DurableSpriteLevelProbabilities[i];
			}
			
			//Generate random number between 0 and total range
			float randomFloat = Random.Range(0.0f, totalRateRange);
			
			//Subtract range intervals from total range, once it goes negative we've found our probability interval
			durableLevel = 0;
			while(randomFloat > 0.0f)
			{
				randomFloat -= upperIntervalBound[durableLevel];
				durableLevel++;
			}
			
			durableLevel--;
			if(durableLevel < 0)
			{
				durableLevel = 0;
			}
			
			return CreateRandomDurableSpriteInstance((DurableSprite.Level)durableLevel);
		}
		
		public SpriteInstance CreateRandomSpriteInstance()
		{
			// With the defaults 60 and 40, a roll up to 60 gives a consumable, so about 60 percent
			// of rolls are consumables.
			float preference = Random.Range(0.0f, m_ConsumeableSpriteProbability + m_DurableSpriteProbability);
			SpriteInstance sprite = null;
			if(preference <= m_ConsumeableSpriteProbability)
			{
				//Gets a random consumable
				sprite = CreateRandomConsumableSpriteInstance();
			}
			else
			{
				//Gets a random durable sprite
				sprite = CreateRandomDurableSpriteInstance();
			}
			return sprite;
		}
        
		/// <summary>
        /// Removes the sprite from the spirit inventory. If the
        /// sprite was in one of the equipped slots, this removes it from the slot
        /// as well.
        /// </summary>
        public void Remove( int index, PlayerStateWriter writer )
        {
				//Clear slots where sprite was equipped and shift indexes for other slots down
				int[] slots = PlayerState.Instance.SpriteSlots;
	            // Slots hold inventory indexes, so the later entries shift down by one and a slot
	            // on the removed sprite empties to -1.
	            for(int s = 0; s < slots.Length; ++s)
	            {
	            	if(slots[s] > index)
	            	{
	            		slots[s]--;
	            	}
	            	else if(slots[s] == index)
	            	{
	            		slots[s] = -1;
	            	}
	            }
            
				//Release sprite change callback and remove
				m_sprites[index].OnChangedFunc = null;
				m_sprites.RemoveAt(index);
				// Written after removal so the saved list and the adjusted slots agree.
				writer.PlayerState.SetSpriteInventory( m_sprites, slots );

        }

        /// <summary>
        /// Find ther index of the first occurrence of the specified sprite definiton
        /// in the inventory.
        /// </summary>
        public int FindFirstIndexOf( SpriteDefinition definition )
        {
            // Definitions are compared with ==, so the result depends on how SpriteDefinition
            // defines equality.
            for( int i = 0; i < m_sprites.Count; ++ i )
            {
                if( m_sprites[i].Parent.Definition == definition )
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the number of sprites in the inventory.
        /// </summary>
        /// <returns></returns>
        public int GetNumSprites()
        {
            return m_sprites.Count;
        }

        /// <summary>
        /// Returns the sprite at the specified index in the inventory.
        /// </summary>
        public SpriteInstance GetSprite( int index )
        {
            if( index >= 0 && index < m_sprites.Count )
                return m_sprites[ index ];
            
            return null;
        }

        /// <summary>
        /// Returns the sprite at the specified index in the inventory.
        /// </summary>
        public DurableSpriteInstance GetSpriteAsDurable( int index )
        {
            // Checks the definition type before the cast, so a consumable at this index returns
            // null rather than throwing.
            if( index >= 0 && index < m_sprites.Count && m_sprites[ index ].Parent.Type == SpriteDefines.SpriteType.Durable )
                return (DurableSpriteInstance)m_sprites[ index ];

            return null;
        }

        /// <summary>
        /// Returns the sprite at the specified index in the inventory.
        /// </summary>
        public ConsumableSpriteInstance GetSpriteAsConsumable( int index )
        {
            if( index >= 0 && index < m_sprites.Count && m_sprites[ index ].Parent.Type == SpriteDefines.SpriteType.Consumable )
                return (ConsumableSpriteInstance)m_sprites[ index ];

            return null;
        }

        /// <summary>
        /// Returns true if the provided sprite definition is represented in the player inventory
        /// </summary>
        public bool Contains( SpriteDefinition spriteDefinition )
        {
            for( int i = 0; i < m_sprites.Count; ++i )
            {
                if( m_sprites[i].Parent.Definition == spriteDefinition )
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Removes every sprite instance from the inventory.
        /// </summary>
        public void ClearInventory( PlayerStateWriter writer )
        {
            m_sprites.Clear();

            int[] slots = PlayerState.Instance.SpriteSlots;
            // Every slot is set to -1, since no index remains valid in an empty list.
            for( int i=0; i < slots.Length; ++i )
                slots[i] = -1;
            
            writer.PlayerState.SetSpriteInventory( m_sprites, slots );
        }
        
        public void UnlockSlots(int numSlots, PlayerStateWriter writer)
		{       
			writer.PlayerState.UnlockSpriteInventorySlots(numSlots);
		}
        
        /// <summary>
        /// If the player has one or more equipped sprite behaviours of the specified component,
        /// this will return the first found. If the player doesn't have a sprite equipped that contains
        /// the specified component, this will return null.
        /// </summary>
        public T GetEquippedBehaviour<T>( out SpriteInstance instance ) where T:Component
        {
            T result = null;
            instance = null;

            // Only the first MaxLoadedSprites slots are searched, in slot order; the first match
            // wins.
            for( int slot = 0; slot < SpriteDefines.MaxLoadedSprites; ++slot )
            {
                int spriteIndex = PlayerState.Instance.GetSpriteInventoryIndexInSlot( slot );
                if( spriteIndex >= 0 )
                {
                    SpriteInstance spriteInstance = m_sprites[ spriteIndex ];
                    // Exact type match, so a subclass of T is not found.
                    if( spriteInstance.Behaviour.GetType() == typeof( T ) )
                    {
                        instance = spriteInstance;
                        
                        result = spriteInstance.Behaviour as T;
                        break;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Gets the sprite instance in the provided slot from 0-2. Returns null if nothing is in
        /// the slot or the index is out of bounds
        /// </summary>
        public SpriteInstance GetSpriteInSlot( int slot )
        {
			if( slot >= 0 && slot < SpriteDefines.MaxLoadedSprites )
			{
			    int spriteIndex = PlayerState.Instance.GetSpriteInventoryIndexInSlot( slot );
			    if( spriteIndex >= 0 )
			    {
			        // The index is not range-checked, so a slot index past the list end throws.
			        return m_sprites[ spriteIndex ];
			    }
            }
			return null;
        }
        
        /// <summary>
        /// Sets the sprites in the given spirit slot indexes. The index correlates to the overall inventory
        /// Every spirit slot has an index, and that index specifies an index in this inventory list
        /// Call this after upgrading the sprite in the given slot so that the UI updates
        /// </summary>
        public void SetSpriteSlots(int[] spriteSlots, PlayerStateWriter writer)
        {
			// Stores the given slots alongside the current list; the indexes must point into this
			// list.
			writer.PlayerState.SetSpriteInventory(m_sprites, spriteSlots);
        }
        
		public int NumInitialUnlockedSlots { get { return m_numInitialUnlockedSlots; } }
		
		public int NumUnlockedSlots { get { return PlayerState.Instance.NumUnlockedSpriteInventorySlots; } }

        // ---MONOBEHAVIOUR METHODS---

        void Start()
        {
            HLEventDispatch.RegisterInterest("PlayerStateCreated",this);
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete",this);
        }
        
        SpriteInstance CreateSpriteInstance( SpriteDefinition definition, int packedState )
        {
            if (definition.Type == SpriteDefines.SpriteType.Durable)
	        {
				// Durable sprites restore their level from the packed int, while consumables
				// ignore the packed value.
				DurableSpriteData data = new DurableSpriteData();
				data.UnpackData(packedState);
	            return CreateSpriteInstance( definition, data );
	        }
	        else if ( definition.Type == SpriteDefines.SpriteType.Consumable)
	        {
	            return CreateSpriteInstance( definition );
	        }

            return null;
        }

        // ---CALLBACKS---
        
        void Event_PlayerStateCreated( PlayerStateWriter writer )
        {
			//First time player state creation
			
            // Set the number of unlocked slots
            writer.PlayerState.SetNumUnlockedSpriteInventorySlots(m_numInitialUnlockedSlots);

            // On creation we want to clear the sprites and slots to empty
            ClearInventory( writer );
        }

        void Event_PlayerStateLoadComplete( PlayerState state )
        {
            // Rebuilds from the save; entries whose type is neither durable nor consumable are
            // dropped, which shifts any slot indexes pointing after them.
            m_sprites.Clear();

            foreach( PackedSpriteState packedState in state.SpriteInventoryState )
            {
                SpriteInstance instance = CreateSpriteInstance( packedState.Sprite, packedState.PackedData );
                if( instance != null )
                {
                    // Only the callback is hooked here, with no save write, since the state was
                    // just loaded.
                    instance.OnChangedFunc = OnSpriteInstanceChanged;
                    m_sprites.Add( instance );
                }
            }
        }

        void OnSpriteInstanceChanged( PlayerStateWriter writer )
        {
            // Every instance change rewrites the whole inventory and the current slots.
            writer.PlayerState.SetSpriteInventory( m_sprites, PlayerState.Instance.SpriteSlots );
        }
    }
}
