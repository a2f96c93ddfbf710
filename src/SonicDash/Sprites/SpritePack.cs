/*
 * Serialized description of a sprite pack. It holds the payment currency, value tier, display name
 * and description, store visibility, cost, a count of randomised sprites plus a fixed list of
 * predefined ones, and a durable-to-consumable ratio. It also keeps an index set by a pack
 * manager, -1 until SetSpritePackManagerIndex is called.
 */
using UnityEngine;

namespace SonicDash.Sprites
{
	public class SpritePack : MonoBehaviour
	{
		public enum PackPaymentTypes
		{
			Free,
			Rings,
			RedRings,
			Money
		}

		public enum PackValues
		{
			Low,
			Med,
			High
		}

		[SerializeField]
		public PackPaymentTypes PackCurrency;


		[SerializeField]
		public SpritePack.PackValues PackValue;

		[SerializeField]
		public string PackName = "Test Pack";

		[SerializeField]
		public string PackDescription = "Contains multiple sprites";

		[SerializeField]
		public bool AvailableInStore = true;
		
		[SerializeField]
		public int PackCost = 10;

		[SerializeField]
		public int NumberOfRandomisedSprites = 1;
		[SerializeField]
		public SpriteDefinition[] PreDefinedSprites;

		[SerializeField]
		public float DurableConsumeableRatio = 0.5f;

		private int m_spritePackManagerIndex = -1;
		public void SetSpritePackManagerIndex( int i )
		{
			m_spritePackManagerIndex = i;
		}
		public int GetSpritePackManagerIndex()
		{
			return m_spritePackManagerIndex;
		}
		public int GetNumberOfSpritesInPack()
		{
			// Randomised count plus predefined count; for example 1 randomised and 2 predefined
			// gives 3.
			return ( NumberOfRandomisedSprites + PreDefinedSprites.Length );
		}
	}

}
