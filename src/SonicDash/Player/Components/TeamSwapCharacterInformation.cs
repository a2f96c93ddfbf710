/*
 * Holds display data for one character: localized string identifiers for its name and its short
 * and long ability and score-bonus descriptions, which are hidden from the inspector, plus two
 * gradient colours, an accent colour and an image sprite.
 */
using UnityEngine;
using Lorsalio.Localisation;

namespace SonicDash.Player.Components
{
	public class TeamSwapCharacterInformation : MonoBehaviour
	{
		[HideInInspector]
		public LanguageStringIdentifier m_name;

		[HideInInspector]
		public LanguageStringIdentifier m_abilityShortDescription;

		[HideInInspector]
		public LanguageStringIdentifier m_abilityLongDescription;

		[HideInInspector]
		public LanguageStringIdentifier m_scoreBonusShortDescription;

		[HideInInspector]
		public LanguageStringIdentifier m_scoreBonusLongDescription;

		public Color m_gradientStart;

		public Color m_gradientEnd;

		public Color m_characterAccentColor;

		public Sprite m_charImage;
	}
}
