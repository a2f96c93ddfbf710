/*
 * Unity component holding only a serialized InvincibilityParameters value that can be set per
 * object.
 */
using SonicDash.Player.Components;
using UnityEngine;

namespace SonicDash.Player.Components
{
	public class InvincibilityParametersOverride : MonoBehaviour
	{
        [SerializeField]
        public InvincibilityParameters m_invincibilityParameters;
	}

}
