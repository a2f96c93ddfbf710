/*
 * Button handler that clears the entire player state through PlayerStateManager when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ResetSaveButtonHandler : MonoBehaviour
	{
		public void Click()
		{
			PlayerStateManager.Instance.DebugClearEntirePlayerState();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}
