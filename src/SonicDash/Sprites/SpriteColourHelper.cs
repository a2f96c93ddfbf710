using UnityEngine;

using Lorsalio;
using Lorsalio.EventDispatch;

using SonicDash;
using SonicDash.UI;
using SonicDash.Javelin;
using SonicDash.Constants;
using SonicDash.Scripts;
using SonicDash.Sprites;
using SonicDash.Utils;

namespace SonicDash.Sprites
{
	/// <summary>
	/// Empty component with no members.
	/// </summary>
	public class SpriteColourHelper : MonoBehaviour
	{
	}
}
