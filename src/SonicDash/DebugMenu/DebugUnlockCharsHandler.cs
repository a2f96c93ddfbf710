/*
 * Button handler that unlocks every character type except None, each through a separate
 * CharacterUnLocks.UnLock call that opens its own player-state writer.
 */
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class DebugUnlockCharsHandler : MonoBehaviour
	{
		public void Click()
		{
			// Casting each index from zero to the count relies on the enum values running
			// contiguously from zero.
			for (int i = 0; i < EnumUtilities.GetCount<CharacterDefines.Type>(); ++i)
			{
				CharacterDefines.Type enumEntry = (CharacterDefines.Type)i;
				if (enumEntry != CharacterDefines.Type.None)
				{
					CharacterUnLocks.Instance.UnLock(enumEntry);
				}
			}
		}

		protected void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}
