/*
 * Turns a received notification's action into a menu page change. For the GoToPage action it reads
 * "pageName" from the user info. During boot it makes that page the initial menu page
 * GuiInitializer will open, unless the FTUE is active. After boot it moves the menu straight there
 * when CanForceMenuChange allows.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SonicDash;
using SonicDash.FTUE;
using SonicDash.UI;

public class DeepLinkingUtilities
{
    //Notification actions
    public const string GoToPageNotificationAction = "GoToPage";

    /// <summary>
    /// A null userInfo is ignored, and any action other than GoToPage matches no case and does
    /// nothing.
    /// </summary>
    public static void HandleReceivedNotifications(bool booting, string action, IDictionary userInfo)
    {
        if (userInfo == null)
        {
            return;
        }

        switch (action)
        {
            case (GoToPageNotificationAction):
                {
                    string pageName = string.Empty;

                    if (userInfo.Contains("pageName"))
                    {
                        pageName = userInfo["pageName"].ToString();
                    }

                    if (booting)
                    {
                        if (!FTUEManager.Instance.IsFTUEActive() && !string.IsNullOrEmpty(pageName))
                        {
                            // Enum.Parse throws ArgumentException when pageName is not a
                            // MenuPageIdentifier member name, and its match is case-sensitive.
                            GuiInitializer.OverrideDefaultPage(GuiPageRegistry.Instance.GetGuiPage<MenuPage>((int)Enum.Parse(typeof(MenuPageIdentifier), pageName)));
                        }
                    }
                    else if (CanForceMenuChange.ShouldChangeMenu() && !string.IsNullOrEmpty(pageName))
                    {
                        MenuSystem.Instance.MoveToPage((MenuPageIdentifier)Enum.Parse(typeof(MenuPageIdentifier), pageName), true);
                    }
                    break;
                }
        }
    }
}
