/*
 * Debug button that asks the InboxManager singleton to add its test rewards; Awake attaches Click
 * to the required Button.
 */
using SonicDash.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class DebugAddInboxRewards : MonoBehaviour
	{
		public void Click()
		{
			MonoSingleton<InboxManager>.Instance.AddTestRewards();
		}

		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}
