using UnityEngine;

namespace SonicDash.Player
{
	/// <summary>
	/// A component holding character parameters on a character.
	/// </summary>
	public class CharacterParametersOverride : MonoBehaviour
	{
		[SerializeField]
		public CharacterParameters m_characterParameters;
	}
}
