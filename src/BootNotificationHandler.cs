/*
 * Keeps the player's notification settings and the inactive-player reminder up to date across boot
 * and saves. Awake registers interest in three events whose names match the Event_ handlers below.
 * A new player state, or confirming the general-information dialog, switches all six notification
 * categories on. The dialog confirmation also records that permission was given and asks for push
 * permission. Each splash-screen entry cancels pending PlayerInactive notifications and, if play
 * reminders are enabled, schedules a fresh one. The permission flag and a next-notification date
 * are kept in the property store as a bool and a long.
 */
using System;
using UnityEngine;

using Lorsalio.Localisation;

using SonicDash;
using SonicDash.UI;

public class BootNotificationHandler : MonoSingleton<BootNotificationHandler>
{
    [SerializeField]
    private int m_inactiveDays = 3;
    [SerializeField]
    private int m_retryPermissionDays = 30;

    /// <summary>
    /// Only DialogGeneralInformationConfirm sets this in code; otherwise it comes from the property
    /// store on load and is written back on every save.
    /// </summary>
    private bool m_notificationPermissionGiven = false;

    /// <summary>
    /// Persisted with ToBinary and restored with FromBinary, which keep the DateTimeKind along with
    /// the ticks; it stays MinValue until a saved value is loaded.
    /// </summary>
    private DateTime m_nextNotificationDate = DateTime.MinValue;

    protected override void Awake()
    {
        // Runs the MonoSingleton setup before registering for events.
        base.Awake();

        HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
        HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
        HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
    }

    public void EnteredSplashScreen()
    {
        // Either singleton may not exist yet early in boot, and then nothing is cancelled or
        // scheduled.
        if (NotificationManager.Instance != null && SonicDash.PlayerState.Instance != null)
        {
            // Cancelling before scheduling means re-entering the splash screen replaces the
            // earlier reminder rather than adding another.
            NotificationManager.Instance.CancelNotifications(NotificationManager.NotificationType.PlayerInactive);

            if (SonicDash.PlayerState.Instance.PlayReminderNotificationEnabled)
            {
                // DateTime.Now is local time, so the fire date is m_inactiveDays whole days after
                // the current local time.
                DateTime fireDate = DateTime.Now.Add(TimeSpan.FromDays(m_inactiveDays));
                NotificationManager.Instance.ScheduleNotification(HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_PLAYER_INACTIVE), fireDate, NotificationManager.NotificationType.PlayerInactive);
            }
        }
    }

    public void DialogGeneralInformationConfirm()
    {
        // All six setters run inside the using block, so the writer is disposed only after every
        // flag has been applied.
        using (var writer = new SonicDash.PlayerStateWriter("NotificationPermissionGiven"))
        {
            writer.PlayerState.SetSpriteNotificationEnabled(true);
            writer.PlayerState.SetTicketNotificationEnabled(true);
            writer.PlayerState.SetNewEventNotificationEnabled(true);
            writer.PlayerState.SetEventNearlyOverNotificationEnabled(true);
            writer.PlayerState.SetEventOverNotificationEnabled(true);
            writer.PlayerState.SetPlayReminderNotificationEnabled(true);
        }

        m_notificationPermissionGiven = true;

        // The push prompt comes only after the flags are written and the permission field is set.
        NotificationManager.Instance.PromptForPush();
    }

    /// <summary>
    /// A new player state starts with the same six categories on that
    /// DialogGeneralInformationConfirm enables.
    /// </summary>
    private void Event_PlayerStateCreated(SonicDash.PlayerStateWriter writer)
    {
        writer.PlayerState.SetSpriteNotificationEnabled(true);
        writer.PlayerState.SetTicketNotificationEnabled(true);
        writer.PlayerState.SetNewEventNotificationEnabled(true);
        writer.PlayerState.SetEventNearlyOverNotificationEnabled(true);
        writer.PlayerState.SetEventOverNotificationEnabled(true);
        writer.PlayerState.SetPlayReminderNotificationEnabled(true);
    }

    private void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
    {
        // Each key is read only when present, so a save without it leaves the field's current
        // value in place.
        if (propertyList.PropertyValid("NotificationPermissionGiven"))
        {
            m_notificationPermissionGiven = propertyList.AsBool("NotificationPermissionGiven");
        }

        if (propertyList.PropertyValid("NextNotificationDate"))
        {
            m_nextNotificationDate = DateTime.FromBinary(propertyList.AsLong("NextNotificationDate"));
        }
    }

    private void Event_OnPropertyStoreSave(HLPropertyList propertyList)
    {
        propertyList.AddProperty<bool>("NotificationPermissionGiven", m_notificationPermissionGiven);
        // Written on every save, including while the date is still MinValue.
        propertyList.AddProperty<long>("NextNotificationDate", m_nextNotificationDate.ToBinary());
    }
}
