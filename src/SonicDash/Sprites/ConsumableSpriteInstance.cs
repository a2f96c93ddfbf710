
using SonicDash.Constants;
using System.Runtime.CompilerServices;

namespace SonicDash.Sprites
{
	using UnityEngine;
	

/// Instance of a particular consumable sprite
/// This allows us to have 'virtual' sprites with unique data
public class ConsumableSpriteInstance : SpriteInstance
{
	#region Variables
	
	#region Private
	
	/// Where does this instance come from
	private ConsumableSprite m_parent;
	
	#endregion Private
	
	#endregion Variables

	#region Common functions

	/// Constructor
	public ConsumableSpriteInstance(ConsumableSprite parent, SonicDash.SpriteBehaviour.SpriteBehaviour parentBehaviour)
		: base(parent, parentBehaviour)
	{
		m_parent = parent;
	}

	#endregion Common functions

	#region Properties

	/// Parent accessor
	public ConsumableSprite Parent
	{
		get { return m_parent; }
	}

	/// Behaviour stat getter
	/// Get the sprite break down value
	public override int RingBreakdownValue
	{
		// Uses the parent's own sell prices when present, else the database default for its rank.
		get
		{
			SpriteSellPrices ringValue = Parent.gameObject.GetComponent<SpriteSellPrices>();
			if ( ringValue != null )
			{
				return ringValue.GetConsumableSellPrice ( Parent.Rank );
			}
			else
			{
				return MonoSingleton<SpriteDatabase>.Instance.GetDefaultConsumeableSpritePrice( Parent.Rank );
			}
		}
	}
	
	public override UnityEngine.Sprite DisplayImage { get { return Parent.DisplayImage; } }
	/// <summary>
	/// Consumables have no evolved image, so the normal display image is returned.
	/// </summary>
	public override UnityEngine.Sprite DisplayImageEvolved { get { return Parent.DisplayImage; } }
	public override UnityEngine.Sprite ButtonImage { get { return Parent.ButtonImage; } }

	#endregion Properties
}

} // namespace SonicDash.Sprites
