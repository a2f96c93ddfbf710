/*
 * Passes a splash-screen entry on to BootNotificationHandler when that singleton exists, and does
 * nothing otherwise.
 */
using UnityEngine;


using SonicDash.UI;

public class SplashScreenNotification : MonoBehaviour
{
    public void EnteredSplashScreen()
    {
        if (BootNotificationHandler.Instance != null)
        {
            BootNotificationHandler.Instance.EnteredSplashScreen();
        }
    }
}
