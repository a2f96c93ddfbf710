/*
 * Debug button that schedules a test notification of the chosen type ten seconds ahead. The
 * notification carries a GoToPage action for the "sprite_drop" page, which DeepLinkingUtilities
 * handles when it is received.
 */
using UnityEngine;
using UnityEngine.UI;

using SonicDash;
using SonicDash.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Button))]
public class TriggerNotificationDebugHandler : MonoBehaviour
{
    public NotificationManager.NotificationType m_notificationType;

	private void Awake ()
    {
        // RequireComponent guarantees the Button exists, so the listener is always attached when
        // Awake runs.
        GetComponent<Button>().onClick.AddListener(Click);
	}

    public void Click()
    {
        Dictionary<string, string> actionAndParams = new Dictionary<string, string>() { { "action", "GoToPage" }, { "pageName", "sprite_drop" } };
        // Local time plus ten seconds.
        System.DateTime fireDate = System.DateTime.Now.AddSeconds(10);
        NotificationManager.Instance.ScheduleNotification("Test Notification!", fireDate, m_notificationType, string.Empty, actionAndParams);
    }
}
