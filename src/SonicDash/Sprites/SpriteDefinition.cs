/*
 * Identifies a sprite by a type and a name, held as a value type that compares equal only when
 * both fields match. Create fills both fields, while CreateEmpty and Reset set the None type with
 * an empty name. IsValid looks only at the type.
 */
using System;
using Newtonsoft.Json;
using SonicDash.Constants;

namespace SonicDash.Sprites
{
	[Serializable]
    [PlayerStateStruct]
    public struct SpriteDefinition
    {
		private SpriteDefines.SpriteType m_type;
		private string m_name;

        public static SpriteDefinition Create(SpriteDefines.SpriteType type, string name)
        {
            SpriteDefinition def = new SpriteDefinition();
            def.m_type = type;
            def.m_name = name;

            return def;
        }
		public static SpriteDefinition CreateEmpty()
		{
			SpriteDefinition def = new SpriteDefinition();
            def.Reset();
			return def;
		}

		public void Reset()
        {
            m_type = SpriteDefines.SpriteType.None;
            m_name = string.Empty;
        }

        /// <summary>
        /// A definition with the None type is invalid whatever its name holds.
        /// </summary>
        public bool IsValid()
        {
            return (Type != SpriteDefines.SpriteType.None);
        }

		public override bool Equals(object obj)
		{
			return (obj is SpriteDefinition) && (this == ((SpriteDefinition)obj));
		}
		/// <summary>
		/// Uses the same two fields as ==, so equal definitions hash alike; the hash starts at 17
		/// and each field is folded in as hash * 23 + field hash.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 17;
			hashCode = (hashCode * 23) + m_type.GetHashCode();
			hashCode = (hashCode * 23) + m_name.GetHashCode();
			return hashCode;
		}

        public SpriteDefines.SpriteType Type
        {
            get { return m_type; }
            private set { m_type = value; }
        }

        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }

		public static bool operator ==( SpriteDefinition a, SpriteDefinition b )
		{
			return a.m_type == b.m_type && a.m_name == b.m_name;
		}
		public static bool operator !=( SpriteDefinition a, SpriteDefinition b )
		{
			return !(a == b);
		}
    }
}
