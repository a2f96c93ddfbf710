/*
 * Declares an empty SpriteBehaviour base component and a serializable factor table. The table
 * holds one value per durable sprite level, read by casting the level to an array index, and one
 * factor shared by every consumable sprite. Its float and int subclasses are closed types that
 * Unity can serialize in the Inspector.
 */
using System;
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	public class SpriteBehaviour : MonoBehaviour
	{
	}

	[Serializable]
	public class SpriteBehaviourValues<T>
	{
		[SerializeField]
		T[] m_durableLevelFactors;

		[SerializeField]
		T m_consumableFactor = default(T); // All consumable sprites use the same factor, replacing the sprite's level

		public T GetDurableLevelFactor( DurableSprite.Level level )
		{
			return m_durableLevelFactors[ (int) level ];
		}

		public T GetConsumableFactor()
		{
			return m_consumableFactor;
		}
	}

	[Serializable]
	public class SpriteBehaviourValuesFloat : SpriteBehaviourValues<float>
	{
	}

	[Serializable]
	public class SpriteBehaviourValuesInt : SpriteBehaviourValues<int>
	{
	}
}
