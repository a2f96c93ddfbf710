/*
 * Holds a durable sprite level, unpacked by casting a packed integer state directly.
 */
using UnityEngine;

namespace SonicDash.Sprites
{
	public struct DurableSpriteData
	{
		public DurableSprite.Level m_level;

		public void UnpackData( int packedState )
		{
			m_level = (DurableSprite.Level) packedState;
		}
	}
}
