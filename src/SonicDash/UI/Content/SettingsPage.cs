/*
 * Drives the settings page: Enable copies volumes, notification preferences, version and account
 * labels and the tutorial reset state into the page's controls, and each Toggle handler writes one
 * control's state back. Audio toggles go through GlobalSettings. Notification toggles save to
 * player state inside a PlayerStateWriter and, when switched off, cancel scheduled notifications
 * of the matching type. Every control is null-checked, so a layout may leave any of them
 * unassigned. The other handlers open a support email, restart the tutorial and show the
 * achievements screen.
 */
namespace SonicDash.UI.Content
{
    using FTUE;
    using Lorsalio.Localisation;
    using UnityEngine;
    using UnityEngine.UI;

    public class SettingsPage : MenuPage
    {
        [SerializeField] private Toggle m_MusicToggle;
        [SerializeField] private Toggle m_SFXToggle;
        [SerializeField] private Toggle m_SpriteNotification;
        [SerializeField] private Toggle m_TicketNotification;
        [SerializeField] private Toggle m_NewEventNotification;
        [SerializeField] private Toggle m_EventNearlyOverNotification;
        [SerializeField] private Toggle m_EventOverNotification;
        [SerializeField] private Toggle m_PlayReminderNotification;
        [SerializeField] private Toggle m_FriendsNotification;
        [SerializeField] private Button m_resetTutorialButton;
        [SerializeField] private Text m_VersionText;
        [SerializeField] private Text m_AccountNumText;

        /// <summary>
        /// Call this when the page is shown so the controls show the current settings instead of
        /// their layout defaults.
        /// </summary>
        public void Enable()
        {
            if (m_MusicToggle != null)
            {
                // Any volume above zero counts as on, so 0.4 shows as on and only 0 as off.
                m_MusicToggle.isOn = MonoSingleton<GlobalSettings>.Instance.MusicVolume > 0;
            }

            if (m_SFXToggle != null)
            {
                m_SFXToggle.isOn = MonoSingleton<GlobalSettings>.Instance.SfxVolume > 0;
            }

            if (m_VersionText != null)
            {
                // The localized template gets the version string as its only argument.
                m_VersionText.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SETTINGS_VERSION_NUMBER), "0.1.2");
            }

            if(m_AccountNumText != null)
            {
                // The local player id from ServerDispatch is inserted into the localized account
                // label.
                m_AccountNumText.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SETTINGS_ACCOUNT_ID), ServerDispatch.SafeLocalPlayerID);
            }

            if (m_SpriteNotification != null)
            {
                m_SpriteNotification.isOn = PlayerState.Instance.SpriteNotificationEnabled;
            }

            if (m_TicketNotification != null)
            {
                m_TicketNotification.isOn = PlayerState.Instance.TicketNotificationEnabled;
            }

            if (m_NewEventNotification != null)
            {
                m_NewEventNotification.isOn = PlayerState.Instance.NewEventNotificationEnabled;
            }

            if (m_EventNearlyOverNotification != null)
            {
                m_EventNearlyOverNotification.isOn = PlayerState.Instance.EventNearlyOverNotificationEnabled;
            }

            if (m_EventOverNotification != null)
            {
                m_EventOverNotification.isOn = PlayerState.Instance.EventOverNotificationEnabled;
            }

            if (m_PlayReminderNotification != null)
            {
                m_PlayReminderNotification.isOn = PlayerState.Instance.PlayReminderNotificationEnabled;
            }

            if (m_FriendsNotification != null)
            {
                m_FriendsNotification.isOn = PlayerState.Instance.FriendsNotificationEnabled;
            }

            if (m_resetTutorialButton != null)
            {
                // Reset is offered only when no tutorial is running and the track tutorials are
                // complete.
                m_resetTutorialButton.interactable = !FTUEManager.Instance.IsFTUEActive() && FTUEManager.Instance.AreTrackTutorialsComplete();
            }
           
        }

        public void SendSupportEmail()
        {
            string subject = WWW.EscapeURL("Sonic Dash 2: Sonic Boom Customer Service Request").Replace("+", "%20");

            string body = "Sonic Boom Version: {0} \nAccount Number: {1} \nDevice: {2} \nOperating System: {3} \nPlease add feedback below:\n\n";
            // Arguments fill {0} to {3} in order: version, account id, device model, operating
            // system.
            body = string.Format(body, "0.1.2", ServerDispatch.SafeLocalPlayerID.ToString(), SystemInfo.deviceModel, SystemInfo.operatingSystem);
            body = WWW.EscapeURL(body).Replace("+", "%20");

            Application.OpenURL("mailto:help@support.example?subject=" + subject + "&body=" + body);
        }

        public void ToggleMusicVolume()
        {
            if (MonoSingleton<GlobalSettings>.Instance != null && m_MusicToggle != null)
            {
                if (m_MusicToggle.isOn)
                {
                    // The toggle only has two states: on sets full volume 1.0, replacing any
                    // earlier partial level, and off sets 0.
                    MonoSingleton<GlobalSettings>.Instance.ChangeMusicVolume(1.0f);
                }
                else
                {
                    MonoSingleton<GlobalSettings>.Instance.ChangeMusicVolume(0.0f);
                }
            }
        }

        public void ToggleSfxVolume()
        {
            // Same rule as music, and nothing happens if GlobalSettings or the toggle is missing.
            if (MonoSingleton<GlobalSettings>.Instance != null && m_SFXToggle != null)
            {
                if (m_SFXToggle.isOn)
                {
                    MonoSingleton<GlobalSettings>.Instance.ChangeSfxVolume(1.0f);
                }
                else
                {
                    MonoSingleton<GlobalSettings>.Instance.ChangeSfxVolume(0.0f);
                }
            }
        }

        public void ToggleSpriteNotification()
        {
            if (m_SpriteNotification != null)
            {
                // The writer is disposed when this block ends, right after the flag is set and
                // before any cancellation below.
                using (PlayerStateWriter writer = new PlayerStateWriter("Toggling sprite notification enabled"))
                {
                    writer.PlayerState.SetSpriteNotificationEnabled(m_SpriteNotification.isOn);
                }

                if (!m_SpriteNotification.isOn)
                {
                    // Switching off drops pending free sprite drop notifications. Switching on
                    // schedules nothing here.
                    MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.FreeSpriteDrop);
                }
            }
        }

        public void ToggleTicketNotification()
        {
            if (m_TicketNotification != null)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("Toggling ticket notification enabled"))
                {
                    writer.PlayerState.SetTicketNotificationEnabled(m_TicketNotification.isOn);
                }

                if (!m_TicketNotification.isOn)
                {
                    // Switching off cancels pending TicketsRefilled notifications.
                    MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.TicketsRefilled);
                }
            }
        }

        public void ToggleNewEventNotification()
        {
            if (m_NewEventNotification != null)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("Toggling new event notification enabled"))
                {
                    writer.PlayerState.SetNewEventNotificationEnabled(m_NewEventNotification.isOn);
                }

                if (!m_NewEventNotification.isOn)
                {
                    // New-event notifications map to the EventStarted type.
                    MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.EventStarted);
                }
            }
        }

        public void ToggleventNearlyOverNotification()
        {
            if (m_EventNearlyOverNotification != null)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("Toggling event nearly over notification enabled"))
                {
                    writer.PlayerState.SetEventNearlyOverNotificationEnabled(m_EventNearlyOverNotification.isOn);
                }

                if (!m_EventNearlyOverNotification.isOn)
                {
                    // Nearly-over notifications map to the EventIsEnding type.
                    MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.EventIsEnding);
                }
            }
        }

        public void ToggleEventOverNotification()
        {
            if (m_EventOverNotification != null)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("Toggling event over notification enabled"))
                {
                    writer.PlayerState.SetEventOverNotificationEnabled(m_EventOverNotification.isOn);
                }

                if (!m_EventOverNotification.isOn)
                {
                    // Event-over notifications map to the EventIsComplete type.
                    MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.EventIsComplete);
                }
            }
        }

        public void TogglePlayReminderNotification()
        {
            if (m_PlayReminderNotification != null)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("Toggling play reminder notification enabled"))
                {
                    writer.PlayerState.SetPlayReminderNotificationEnabled(m_PlayReminderNotification.isOn);
                }

                if (!m_PlayReminderNotification.isOn)
                {
                    // Play reminders map to the PlayerInactive type.
                    MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.PlayerInactive);
                }
            }
        }

        public void ToggleFriendsNotification()
        {
            if (m_FriendsNotification != null)
            {
                // Unlike the other notification toggles, this one only saves the flag and cancels
                // nothing.
                using (PlayerStateWriter writer = new PlayerStateWriter("Toggling friends notification enabled"))
                {
                    writer.PlayerState.SetFriendsNotificationEnabled(m_FriendsNotification.isOn);
                }
            }
        }
        
        public void ReplayTutorial()
        {
            // Restarts the tutorial flow first, then resets the track for it.
            MonoSingleton<FTUEManager>.Instance.ReplayTutorial();
            Track.TracksManager.Instance.ResetTrackForFTUE();
        }

        public void DisplayAchievements()
        {
            // Hands off to the social plugin's achievements screen.
            SLPluginSocial.DisplayAchievements();
        }
    }
}
