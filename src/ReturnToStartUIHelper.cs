/*
 * Lets a UI event send GuiInitializer back to its initial menu page.
 */
using UnityEngine;
using SonicDash.UI;

public class ReturnToStartUIHelper : MonoBehaviour
{
	public void ReturnToStart()
	{
		GuiInitializer.Instance.ResetToInitialMenuPage ();
	}
}
