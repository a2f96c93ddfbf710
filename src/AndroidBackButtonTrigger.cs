using UnityEngine;
using UnityEngine.UI;

using Lorsalio.Localisation;

using SonicDash.Track;
using SonicDash.UI;
using OverlayTarget = SonicDash.UI.OverlayPage.OverlayTarget;
/// <summary>
/// A component to handle back button input needs.
/// </summary>
public class AndroidBackButtonTrigger : MonoBehaviour
{
	public void DialogGeneralInformationConfirmQuit()
	{
		Application.Quit();
	}

	/// <summary>
	/// Back is handled in priority order: open dialogs, then the pause page, then menu back
	/// navigation, then overlays, and finally the quit prompt on the splash page.
	/// </summary>
	void Update() 
	{
		if(!InterestedInThisEvent())
			return;
		
		//Check if the UI block is active, in which case do nothing
		CanvasGroup uiBlock = GetComponent<CanvasGroup>();
		if(uiBlock != null && !uiBlock.interactable)
			return;

		//Check if it's in the debugger, in which case do nothing
		OverlayPage overlay = GetComponent<OverlayPage>();
		if(overlay != null)
		{
			if(overlay.Target == OverlayTarget.Debug || overlay.name == "Debug Display")
				return;
		}

        DialogPage dialogPage = GetComponent<DialogPage>();

        // While any dialog is open, only the component on a dialog page acts; every other instance
        // swallows the press.
        if(!DialogSystem.Instance.Empty)
        {
            if(dialogPage != null)
            {
                PressCloseOrCancel(dialogPage.gameObject);
            }
            return;
        }

		// The pause page toggles pause instead of navigating back.
		if(MenuSystem.Instance.CurrentPage && MenuSystem.Instance.CurrentPage.Identifier == "pause")
		{
			MonoSingleton<PauseSystem>.Instance.RequestTogglePause();
			return;
		}

		if(MenuSystem.Instance.CanMoveBack && MenuSystem.Instance.CanLeaveCurrentPage())
		{
			// A close or cancel button on the page takes priority over plain back navigation.
			if(!PressCloseOrCancel(MenuSystem.Instance.CurrentPage.gameObject))
			{
				MenuSystem.Instance.MoveToPreviousPage();
			}
			return;
		}
		else
		{
			if(overlay != null)
			{
				OpenPreviousMenuPage openPreviousAction = GetComponentInChildren<OpenPreviousMenuPage>();
				if(openPreviousAction != null)
				{
					if(MenuSystem.Instance.CanMoveBack || openPreviousAction.GetDefaultPage() != MenuPageIdentifier.None)
					{
						if(!PressCloseOrCancel(overlay.gameObject))
						{
							openPreviousAction.OpenPage();
							return;
						}
					}
				}
			}
			else if(MenuSystem.Instance.CurrentPage && PressCloseOrCancel(MenuSystem.Instance.CurrentPage.gameObject))
			{
				return;
			}
		}

		if(MenuSystem.Instance.CurrentPage && MenuSystem.Instance.CurrentPage.Identifier == "landing")
		{
			DialogGeneralInformation.DisplayProperties info = new DialogGeneralInformation.DisplayProperties();
			info.m_confirmationCallback					= DialogGeneralInformationConfirmQuit;
			
			info.m_titleID 								= LanguageStringIdentifier.LEAVE_APPLICATION_TITLE;
			info.m_informationLabelID 					= LanguageStringIdentifier.None;

			info.m_confirmationLabelID 					= LanguageStringIdentifier.LEAVE_APPLICATION_CONFIRMATION;
			info.m_negativeButtonLabelID 				= LanguageStringIdentifier.LEAVE_APPLICATION_REFUSE;
			info.m_positiveButtonLabelID 				= LanguageStringIdentifier.LEAVE_APPLICATION_ACCEPT;

			DialogGeneralInformationHelper.OpenDialogGeneralInformation(info,false);
		}
	}

	/// <summary>
	/// Clicks the first interactable child button whose name contains "close" or "cancel", ignoring
	/// case. Returns false if there is none.
	/// </summary>
	private bool PressCloseOrCancel(GameObject obj)
	{
		Button[] list = obj.GetComponentsInChildren<Button>();

		for(int i=0; i<list.Length; ++i)
		{
			if(!list[i].IsInteractable())
				continue;

			//actions on this prefab or in children of it (yaml prefab line number gets appended to the name - make sure
			//this will return positive as this is fairly useful for catching actions on the prefab root)
			if(list[i].name.IndexOf("close", System.StringComparison.OrdinalIgnoreCase)>=0 
				|| list[i].name.IndexOf("cancel", System.StringComparison.OrdinalIgnoreCase)>=0)
			{
				list[i].onClick.Invoke();
				return true;
			}
		}

		return false;
	}
		

	private bool InterestedInThisEvent()
	{
		//respond only when the OS requests back action (Escape key)
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			return true;
		}
		return false;
	}

}
