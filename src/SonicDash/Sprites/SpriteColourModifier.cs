/*
 * Colours the ParticleSystem on the same GameObject with one of two stored colours, chosen by the
 * serialized UseColour setting. SetColours stores both colours and reapplies them. Awake also
 * applies, so before SetColours the start colour is the default all-zero Color. Changing
 * SelectedColour alone does not reapply.
 */
using Lorsalio;
using UnityEngine;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.Utils;

namespace SonicDash.Sprites
{
	public class SpriteColourModifier : MonoBehaviour
	{
		public enum UseColour { Primary, Secondary }

		[SerializeField]
		private UseColour m_useColour;

		private Color m_primaryColour;
		private Color m_secondaryColour;


		public UseColour SelectedColour
		{
			get { return m_useColour; }
			set { m_useColour = value; }
		}

		public void Reset()
		{
			m_useColour = UseColour.Primary;
		}

		public void Awake()
		{
			ApplyParticleSystemColour();
		}

		public void SetColours( Color primaryColour, Color secondaryColour )
		{
			m_primaryColour		= primaryColour;
			m_secondaryColour	= secondaryColour;

			ApplyParticleSystemColour();
		}

		private void ApplyParticleSystemColour()
		{
			ParticleSystem component = GetComponent<ParticleSystem>();
			if ( component )
			{
				component.startColor = m_useColour == UseColour.Primary ? m_primaryColour : m_secondaryColour;
				// Clearing removes particles already emitted, so no particle keeps the earlier
				// colour.
				component.Clear();
			}
		}
	}
}
