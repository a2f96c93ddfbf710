using System;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Utils;
using SonicDash.SpriteBehaviour;

namespace SonicDash.Sprites
{
	/*
	 * A DurableSprite instance is a DurableSprite that exists out in the world. It keeps track of things
	 * that pertain to the overarching durable sprite type at runtime, e.g: the level of this durable spite.
	 */
	public class DurableSpriteInstance : SpriteInstance
	{
		//==========VARIABLES=============
		
		DurableSprite.Level m_level;
		/// <summary>
		/// Holds the phase boundaries, recipes, images and XP awards; every phase check below reads
		/// them from here.
		/// </summary>
		DurableSprite m_parent;
		
		//==========SETUP=================
		
		public DurableSpriteInstance(DurableSprite parent, SpriteBehaviour.SpriteBehaviour parentBehaviour, DurableSpriteData initData) : base(parent, parentBehaviour)
		{
			m_parent = parent;
			// The starting level comes from the init data, so a loaded or randomly rolled sprite
			// can begin above Level1.
			m_level = initData.m_level;
		}
	
		//============ACCESSORS=============
		
		public DurableSprite Parent										{ get { return m_parent; } }
		
		public override void Reset(PlayerStateWriter writer)
		{
			// Resetting drops the sprite back to the first child level and pushes the change
			// through the inventory callback so the save is rewritten.
			m_level = DurableSprite.Level.Level1;
			if(OnChangedFunc != null)
			{
				OnChangedFunc(writer);
			}
		}
		
		public override int PackData()
		{
			// The packed save value is just the level enum as an int, so reordering or inserting
			// enum values changes what old saves load as.
			return (int)m_level;
		}
		
		public DurableSprite.Level GetLevel()											{ return m_level; }
		
		public DurableSprite.Level GetNextLevel()
		{
			// Below Level15 this is one level up; at Level15 it stays Level15, so the next level
			// never reaches LevelMax.
			if((int)m_level < (int)DurableSprite.Level.LevelMax - 1)
			{
				return (DurableSprite.Level)((int)m_level + 1);
			}
			return DurableSprite.Level.Level15;
		}
		
		//Child is level 1-4, teen is 5-9 and adult is 10-15
		public int NumLevelsThisPhase()
		{
			if(IsAdult())
			{
				// With the default starts this gives 15 - 9 = 6 adult levels, counting Level10
				// through Level15.
				return (int)DurableSprite.Level.LevelMax - (int)m_parent.AdultLevelStart;
			}
			else if(IsTeen())
			{
				return (int)m_parent.AdultLevelStart - (int)m_parent.TeenLevelStart;
			}
			else
			{
				// Child levels start at index 0, so the teen start index is also the child level
				// count: 4 with the default Level5.
				return (int)m_parent.TeenLevelStart;
			}
		}
		
		public int PositionInPhase()
		{
			if(IsAdult())
			{
				return (int)GetLevel() - (int)m_parent.AdultLevelStart;
			}
			else if(IsTeen())
			{
				return (int)GetLevel() - (int)m_parent.TeenLevelStart;
			}
			else
			{
				// Child phase starts at enum value 0, so the level itself is already the offset
				// within the phase.
				return (int)GetLevel();
			}
		}
		
		public bool IsAtMaxLevel()														{ return (m_level == DurableSprite.Level.Level15 ); }
		
		/// <summary>
		/// These levels are one below each phase start and are filled in by Awake on the parent;
		/// before Awake they keep the Level4 and Level9 field defaults.
		/// </summary>
		public bool IsInEvolveLevel()													{ return (m_level == m_parent.EvolveToTeenLevel || m_level == m_parent.EvolveToAdultLevel); }
		/// <summary>
		/// True only on the first level of the teen or adult phase, which is the level reached
		/// right after an evolution.
		/// </summary>
		public bool EvolvedLastLevel()													{ return (m_level == m_parent.TeenLevelStart || m_level == m_parent.AdultLevelStart); }
		public bool HasEvolved()														{ return m_level >= m_parent.TeenLevelStart; }
		public bool IsChild(bool orOlder = false)										{ return ( m_level < m_parent.TeenLevelStart ) || orOlder; }
		public bool IsTeen(bool orOlder = false)										{ return ( m_level >= m_parent.TeenLevelStart && ( orOlder || m_level < m_parent.AdultLevelStart ) ); }
		/// <summary>
		/// orOlder has no effect here because adult is the last phase.
		/// </summary>
		public bool IsAdult(bool orOlder = false)										{ return ( m_level >= m_parent.AdultLevelStart ); }
		
		public List<SpriteEvolveIngredient> GetEvolveRecipe()
		{
			if(IsChild())
			{
				return m_parent.TeenEvolveRecipe;
			}
			else if( IsTeen() )
			{
				return m_parent.AdultEvolveRecipe;
			}
			
			// Adults have no further recipe, so callers must handle null.
			return null;
		}

		//============FUNCTIONALITY=============
		
		/*
		 * Function called when the vendor has finished attempting to purchase an upgrade for this
		 * durable sprite.
		 */
		public bool CompleteUpgrade(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
		{
			if(success)
			{
				DurableSprite.Level prevLevel = m_level;
				
				//Increment level
				m_level += 1;
				// Clamps to the last real level, Level15, so an upgrade at max level leaves the
				// level unchanged instead of reaching LevelMax.
				m_level = (DurableSprite.Level)(Math.Min( (int)m_level, (int)DurableSprite.Level.Level15));
				if(OnChangedFunc != null)
				{
					// The save is written before XP is awarded, so the stored level already holds
					// the new value when XP is added.
					OnChangedFunc(writer);
				}
				
				//Give bonus XP on evolve levels
				int xp = GetAwardedXPForCurrentLevel();
				
				// A failed purchase skips all of this and still returns true below.
				if(xp > 0)
				{
					writer.PlayerState.AddXP(xp);
				}
				
				//Record evolution in player stats
				if(m_level == DurableSprite.Level.Level2)
				{
					// This compares against Level2, the level after the first upgrade, not the
					// teen start.
					MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.SpritesEvolved, 1);
				}
				else if(prevLevel != m_level && IsAtMaxLevel())
				{
					// The prevLevel check stops the fully-evolved stat from counting again when an
					// upgrade succeeds while already at Level15.
					MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.SpritesFullyEvolved, 1);	
				}
				HLEventDispatch.GenerateEvent("OnEvolveSprite");
			}
			
			//Always returns true to escape loop
			return true;
		}
		
		/*
		 * Actually begins the upgrade logic, which will attempt to purchase the next
		 * sprite level and call the provided function pointer if successful.
		 */
		public void Upgrade()
		{
			// Uses CompleteUpgrade as the purchase callback, so a successful purchase raises the
			// level by one.
			Upgrade(CompleteUpgrade);
		}
		
		public void EvolvePayInRings(Vendor.OnPurchaseComplete callback)
		{
			// Only the level right before a phase start can pay in rings to evolve; any other
			// level does nothing and the callback is never called.
			if(IsInEvolveLevel())
			{
				Upgrade(callback);	
			}
		}
		
		public void Upgrade(Vendor.OnPurchaseComplete callback)
		{
			// The current level is passed to the vendor, so the price depends on the level being
			// upgraded from.
			MonoSingleton<Vendor>.Instance.AttemptPurchase("SpriteUpgrade", (int)m_level, true, callback);
		}
		
		/*
		 * Determines the award XP for this durable sprites level. This is a ex
		 * award for leveling from level A to level B, and not a total
		 */
		public int GetAwardedXPForCurrentLevel()
		{
			if(m_level == m_parent.TeenLevelStart)
			{
				//Award on evolve
				return m_parent.FirstEvolveAwardedXP;
			}
			else if(m_level == m_parent.AdultLevelStart)
			{
				//Award on evolve
				return m_parent.SecondEvolveAwardedXP;
			}
			else if( IsAtMaxLevel() )
			{
				//Award for maxing out
				return m_parent.MaxLevelAwardedXP;
			}
			// Ordinary level-ups give no XP; only the two phase starts and Level15 do.
			return 0;
		}
		
		/* Returns in how many red rings to refund to the player if this rare sprite
		 * is destroyed/sold. This value is based off the current value of the sprite, which
		 * is dependent on its level, and is specified by the SpriteSellPrices instance.
		 */
		public override int RingBreakdownValue
		{
			get
			{ 
				// A SpriteSellPrices component on the parent overrides the database default price
				// for this level.
				SpriteSellPrices sellPrices = Parent.gameObject.GetComponent<SpriteSellPrices>();
				if(sellPrices != null)
				{
					return sellPrices.GetDurableSellPrice((int)m_level);
				}
				return SpriteDatabase.Instance.GetDefaultDurableSpritePrice((int)m_level);
			}
		}
		
		//Returns child image for child, teen for teen and adult for adult
		public override UnityEngine.Sprite DisplayImage
		{
			get 
			{ 
				// Uses the same phase boundaries as IsChild, IsTeen and IsAdult, so these images
				// follow the level.
				if(m_level < m_parent.TeenLevelStart)
				{
					return m_parent.DisplayImageChild;
				}
				else if( m_level < m_parent.AdultLevelStart)
				{
					return m_parent.DisplayImageTeen;
				}
				return m_parent.DisplayImageAdult;
			}
		}
		
		public override UnityEngine.Sprite DisplayImageEvolved
		{
			get 
			{
				// Shows the image for the next phase; teens and adults both get the adult image.
				if(m_level < m_parent.TeenLevelStart)
				{
					return m_parent.DisplayImageTeen;
				}
				return m_parent.DisplayImageAdult;
			}
		}
		
		public override UnityEngine.Sprite ButtonImage
		{
			get
			{
				//Child if sprite level is child
				if(m_level < m_parent.TeenLevelStart)
				{
					return m_parent.ButtonImageChild;
				}
				//Teen if sprite level is teen
				else if( m_level < m_parent.AdultLevelStart)
				{
					return m_parent.ButtonImageTeen;
				}
				//Adult if sprite level is adult
				return m_parent.ButtonImageAdult;
			}
		}
	}
}
