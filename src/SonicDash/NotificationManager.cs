/*
 * Singleton front for local and push notifications that passes each call on to
 * NotificationUtilities, tagged with its NotificationType name. When the initial game load
 * completes, it registers for push again if PromptForPush has already run. That event and every
 * resume from pause then process the notifications received meanwhile. Scheduling is skipped while
 * notifications are disabled in GlobalSettings.
 */
using SonicDash;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash
{
	public class NotificationManager : MonoSingleton<NotificationManager>
	{
		public enum NotificationType
		{
			TicketsRefilled,
			FreeSpriteDrop,
			EventIsEnding,
			PlayerInactive,
			EventStarted,
			EventIsComplete
		}

		public bool HavePromptedForPush
		{
			get;
			private set;
		}

		private void Start()
		{
			HLEventDispatch.RegisterInterest("InitialGameLoadCompletePreGui", this);
		}

		private void Event_InitialGameLoadCompletePreGui()
		{
			if (HavePromptedForPush)
			{
				NotificationUtilities.RegisterForPushNotifications();
			}
			// booting: true separates this launch pass from the resume pass in OnApplicationPause.
			NotificationUtilities.HandleReceivedNotifications(booting: true);
		}

		public void OnApplicationPause(bool paused)
		{
			if (!paused)
			{
				NotificationUtilities.HandleReceivedNotifications(booting: false);
			}
		}

		public void PromptForPush()
		{
			NotificationUtilities.RegisterForPushNotifications();
			HavePromptedForPush = true;
		}

		public void ScheduleNotification(string message, DateTime fireDate, NotificationType notificationType)
		{
			ScheduleNotification(message, fireDate, notificationType, null, null);
		}

		public void ScheduleNotification(string message, DateTime fireDate, NotificationType notificationType, string id, Dictionary<string, string> actionAndParams)
		{
			if (MonoSingleton<GlobalSettings>.Instance.GetNotificationsEnabled())
			{
				// The type name is passed as the same string the cancel methods below use.
				NotificationUtilities.ScheduleLocalNotification(message, fireDate, notificationType.ToString(), id, actionAndParams);
			}
		}

		public void CancelAllNotifications()
		{
			NotificationUtilities.CancelAllNotifications();
		}

		public void CancelNotifications(NotificationType type)
		{
			NotificationUtilities.CancelNotifications(type.ToString());
		}

		public void CancelNotification(NotificationType type, string id)
		{
			NotificationUtilities.CancelNotification(type.ToString(), id);
		}
	}
}
