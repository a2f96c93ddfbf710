using UnityEngine;
using UnityEngine.Events;
using SonicDash.Constants;

namespace SonicDash
{
	namespace UI
	{
		/// <summary>
		/// Dialog whose text is switched per character through scene-wired events.
		/// </summary>
		public class CharacterInfoDialog : DialogPage
		{
			private SonicDash.Constants.CharacterDefines.Type m_character = SonicDash.Constants.CharacterDefines.Type.Sonic;
			[SerializeField] private UnityEvent m_onSonicDialog;			//links to the sonic text in the scene
			[SerializeField] private UnityEvent m_onTailsDialog;			//links to the tails text in the scene
			[SerializeField] private UnityEvent m_onKnucklesDialog;			//links to the knuckles text in the scene
			[SerializeField] private UnityEvent m_onAmyDialog;				//links to the amy text in the scene
			[SerializeField] private UnityEvent m_onSticksDialog;			//links to the sticks text in the scene

			//applies the correct text remapping to the text object attached to this instance
			public void SetUpDialog(SonicDash.Constants.CharacterDefines.Type character)
			{
				m_character = character;
				switch(m_character)
				{
				case SonicDash.Constants.CharacterDefines.Type.Sonic:
					m_onSonicDialog.Invoke();
					break;
					
				case SonicDash.Constants.CharacterDefines.Type.Tails:
					m_onTailsDialog.Invoke();
					break;
					
				case SonicDash.Constants.CharacterDefines.Type.Knuckles:
					m_onKnucklesDialog.Invoke();
					break;
					
				case SonicDash.Constants.CharacterDefines.Type.Amy:
					m_onAmyDialog.Invoke();
					break;
					
				case SonicDash.Constants.CharacterDefines.Type.Sticks:
					m_onSticksDialog.Invoke();
					break;
				}
			}
		}
	}
}
