/*
 * Wraps an Android Java class that schedules, cancels and reports local notifications.
 * RegisterForPushNotifications must run first. It resolves the Java class, and if that throws
 * AndroidJavaException the handle stays null and every other method does nothing. Scheduling sends
 * each action parameter in its own static call before the main schedule call, with the fire date
 * as Unix milliseconds. HandleReceivedNotifications reads the received key/value pairs into a
 * dictionary and passes it to DeepLinkingUtilities when it holds an "action" key.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;


using SonicDash;
using SonicDash.UI;
using Lorsalio.Localisation;

public class NotificationUtilities
{
    /// <summary>
    /// A UTC epoch, used as the zero point for the millisecond timestamps sent to Java.
    /// </summary>
    private static readonly DateTime m_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static AndroidJavaClass m_notificationHandler = null;

    public static void RegisterForPushNotifications()
    {
        try
        {
            m_notificationHandler = new AndroidJavaClass("com.dorbetor.sonicboomandroid.notifications.HLNotificationInterface");
        }
        catch (AndroidJavaException)
        {
            m_notificationHandler = null;
        }
    }

    public static void ScheduleLocalNotification(string message, DateTime fireDate, string type, string id, Dictionary<string, string> actionAndParams)
    {
        if(m_notificationHandler != null)
        {
            // A null actionAndParams throws NullReferenceException here. Each pair is sent before
            // ScheduleNotification in the same call sequence.
            foreach (KeyValuePair<string, string> entry in actionAndParams)
            {
                m_notificationHandler.CallStatic("ScheduleNotificationParams", entry.Key, entry.Value);
            }

            m_notificationHandler.CallStatic("ScheduleNotification", message, DateTimeToUnixTimestamp(fireDate), type, id);
        }
    }

    public static void CancelAllNotifications()
    {
        if (m_notificationHandler != null)
        {
            m_notificationHandler.CallStatic("CancelAllNotifications");
        }
    }

    public static void CancelNotifications(string type)
    {
        if (m_notificationHandler != null)
        {
            m_notificationHandler.CallStatic("CancelNotificationByType", type);
        }
    }

    public static void CancelNotification(string type, string id)
    {
        if (m_notificationHandler != null)
        {
            m_notificationHandler.CallStatic("CancelNotification", type, id);
        }
    }

    public static void HandleReceivedNotifications(bool booting)
    {
        if (m_notificationHandler != null)
        {
            int size = m_notificationHandler.CallStatic<int>("GetNotificationsSize");
            if (size > 0)
            {
                IDictionary userInfo = new Dictionary<string, string>();

                // Pairs are read by index from 0 to size - 1, one key call and one value call
                // each.
                for(int i = 0; i < size; i++)
                {
                    string key = m_notificationHandler.CallStatic<string>("GetNotificationsKey", i);
                    string value = m_notificationHandler.CallStatic<string>("GetNotificationsValue", i);
                    // IDictionary.Add throws ArgumentException on a duplicate key, so a key
                    // repeated by the Java side stops handling here.
                    userInfo.Add(key, value);
                }

                // Without an "action" key, the collected pairs are dropped.
                if (userInfo.Contains("action"))
                {
                    string action = userInfo["action"].ToString();
                    DeepLinkingUtilities.HandleReceivedNotifications(booting, action, userInfo);
                }
            }
        }
    }

    private static long DateTimeToUnixTimestamp(DateTime time)
    {
        // DateTime subtraction uses ticks only and ignores Kind; for example, 1970-01-01 00:00:10
        // gives 10000.
        return (long)(time - m_unixEpoch).TotalMilliseconds;
    }
}
