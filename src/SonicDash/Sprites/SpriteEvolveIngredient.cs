/*
 * Serializable requirement pairing a sprite type with a level, exposed read-only through
 * RequiredType and RequiredLevel. The parameterless constructor, usable by Unity serialization,
 * sets type None and level 0. Set overwrites both fields together.
 */
using System;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.SpriteBehaviour;
using SonicDash.Sprites;
using UnityEngine;

namespace SonicDash.Sprites
{
	[Serializable]
	public class SpriteEvolveIngredient
	{
		[SerializeField]
		SpriteDefines.SpriteType m_type;

		[SerializeField]
		int m_level;

		public SpriteDefines.SpriteType RequiredType { get { return m_type; } }
		public int RequiredLevel { get { return m_level; } }

		public SpriteEvolveIngredient()
		{
			Set( SpriteDefines.SpriteType.None, 0 );
		}

		public SpriteEvolveIngredient( SpriteDefines.SpriteType type, int level )
		{
			Set( type, level );
		}

		public void Set( SpriteDefines.SpriteType type, int level )
		{
			m_type = type;
			m_level = level;
		}
	}
}
