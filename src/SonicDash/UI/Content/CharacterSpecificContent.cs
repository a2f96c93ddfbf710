using System;
using SonicDash.Constants;
using UnityEngine;

namespace SonicDash.UI.Content
{
	public class CharacterSpecificContent : MonoBehaviour 
	{

		[SerializeField]
		private GameObject[] m_characterContent = null;

		[SerializeField]
		private GameObject m_characterContentLocked = null;

		// Some content is specific to certain characters
		[SerializeField]
		private CharacterDefines.Type[] m_extraContentTypes = null;
		[SerializeField]
		private GameObject[] m_extraContentObjects = null;
		
		private CharacterDefines.Type m_character;

		public CharacterDefines.Type GetCharacter(){ return m_character; }
		public void SetCharacter( CharacterDefines.Type character )
		{
			m_character = character;
			
			RefreshContent();
		}

		public GameObject GetCharacterContent()
		{
			// None returns null instead of indexing. Any other type indexes m_characterContent
			// directly, so the array order must follow the enum values.
			if ( m_character == CharacterDefines.Type.None )
			{
				return null;
			}
			
			return m_characterContent[ (int)m_character ];
		}
		
		/// <summary>
		/// Activates only the content entry whose index equals the character's int value. Extra
		/// objects are toggled only when both paired arrays exist and have equal length, each shown
		/// when its paired type matches.
		/// </summary>
		public virtual void RefreshContent()
		{
			// Show the character model that corresponds to this objects character
			for ( int i = 0; i < m_characterContent.Length; ++i )
			{
				if ( m_characterContent[i] != null )
				{
					m_characterContent[i].SetActive(((int)m_character) == i);
				}
			}

			if(m_extraContentTypes != null && m_extraContentObjects != null && m_extraContentTypes.Length == m_extraContentObjects.Length)
			{
				for(int i = 0; i < m_extraContentObjects.Length; ++i)
				{
					if(m_extraContentObjects[i] != null)
					{
						m_extraContentObjects[i].SetActive(m_character == m_extraContentTypes[i]);
					}
				}
			}
		}
		
		public void Lock( bool bLock )
		{
			if ( m_characterContentLocked != null )
			{
				m_characterContentLocked.SetActive( bLock );
			}
		}
	}
}
