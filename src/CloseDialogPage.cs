using UnityEngine;

using SonicDash.UI;

/// <summary>
/// Calls the DialogSystem's CloseCurrentPage method, allowing this action to be invoked from within the editor.
/// Example Action: Close current dialog, close all dialogs.
/// </summary>
[AddComponentMenu("Boom UI/Navigation/Close Dialog Page")]
public class CloseDialogPage : MonoBehaviour 
{
	/// <summary>
	/// When true, ClosePage closes every dialog rather than only the current one.
	/// </summary>
	[SerializeField] private bool m_closeAllDialogs	= false;

	/// <summary>
	/// Close all dialog inclusive of it's self, so don't use this on buttons on the currently active page (use Cancel for that).
	/// </summary>
	public void ClosePage()
	{
		if(m_closeAllDialogs)
		{
			DialogSystem.Instance.CloseAllPages();
		}
		else
		{
			DialogSystem.Instance.CloseCurrentPage();
		}
	}
}
