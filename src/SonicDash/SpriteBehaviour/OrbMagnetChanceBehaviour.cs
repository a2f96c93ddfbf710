/*
 * Empty SpriteBehaviour subclass that declares no fields or methods.
 */
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Player;

namespace SonicDash.SpriteBehaviour
{
	public class OrbMagnetChanceBehaviour : SpriteBehaviour
	{
	}
}
