using Lorsalio;
using UnityEngine;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Scripts;
using STLib_Unity_Classes;
using EvolveData;

namespace SonicDash.Sprites
{
	/// <summary>
	/// Singleton with no members.
	/// </summary>
	public class SpritePackManager : MonoSingleton<SpritePackManager>
	{
	}
}
