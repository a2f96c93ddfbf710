/*
 * Static helpers that report the device identifier, locale and operating system, with the Android
 * locale read from a Java helper class.
 */
using UnityEngine;

namespace AlleLor
{
	public class Utils
	{
		public static void Init()
		{
		}

		public static string GetDeviceId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		public static string GetDeviceIdBackup()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		public static string GetDeviceLocale()
		{
			try
			{
				// Asks the Java-side helper for the locale string; a Java exception falls through
				// to the en_US default below.
				AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.dorbetor.sonicboomandroid.HLUtils");
				return androidJavaClass.CallStatic<string>("GetCurrentLocaleString", new object[0]);
			}
			catch (AndroidJavaException)
			{
			}
			return "en_US";
		}

		public static string GetDeviceOS()
		{
			return SystemInfo.operatingSystem;
		}

		public static void PushLinkTokenWithID(string playerId)
		{
		}

		public static string FetchPushToken()
		{
			return "stubPushToken";
		}
	}
}
