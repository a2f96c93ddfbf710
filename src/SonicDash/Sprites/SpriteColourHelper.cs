/*
 * Empty MonoBehaviour in the Sprites namespace; it has no fields or methods.
 */
using UnityEngine;

using Lorsalio;

using SonicDash;
using SonicDash.UI;
using SonicDash.Constants;
using SonicDash.Sprites;
using SonicDash.Utils;

namespace SonicDash.Sprites
{
	public class SpriteColourHelper : MonoBehaviour
	{
	}
}
