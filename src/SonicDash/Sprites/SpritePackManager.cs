/*
 * Singleton component built on MonoSingleton, with no members of its own.
 */
using Lorsalio;
using UnityEngine;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Player;

namespace SonicDash.Sprites
{
	public class SpritePackManager : MonoSingleton<SpritePackManager>
	{
	}
}
