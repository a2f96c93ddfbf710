/*
 * Forwards game analytics to an Android Java analytics class through Unity's JNI bridge. A
 * TelemetryEvent is rebuilt as a Java event object, its parameters are copied in with one call per
 * pair, and the object is then handed to a static send method. The session start and end calls
 * pass their five strings straight to static methods of the same class. Each call creates its own
 * class handle and swallows AndroidJavaException, and Init keeps no state.
 */
using System.Collections.Generic;

using UnityEngine;
using SonicDash.UI;

namespace AlleLor
{
    public class Analytics
    {
        public static void Init()
        {
            //do nothing
        }

        public static void SendTelemetryEvent(TelemetryEvent telemetryEvent)
        {
            try
            {
                AndroidJavaClass analyticsInterface = new AndroidJavaClass("com.dorbetor.sonicboomandroid.analytics.PelnoTra");
                AndroidJavaObject analyticsEvent = new AndroidJavaObject("com.dorbetor.sonicboomandroid.analytics.AnalyticsEvent", telemetryEvent.EventType);
                // Parameters enumerates the event's own dictionary, so pairs are sent in its
                // enumeration order; null values are already dropped by
                // TelemetryEvent.AddParameter.
                foreach (KeyValuePair<string, string> kvp in telemetryEvent.Parameters)
                {
                    analyticsEvent.Call("AddParameter", kvp.Key, kvp.Value);
                }

                // The send happens only after every parameter has been added, so a JNI error
                // partway through the loop skips the send entirely.
                analyticsInterface.CallStatic("SendEvent", analyticsEvent);
            }
            catch (AndroidJavaException)
            {
                //it's OK to continue game on JNI error within the analytics
            }
        }

        public static void InitialSLSessionInfo(string playerID, string facebookID, string gamecenterID, string vipTimeRemaining, string sessionIndex)
        {
            try
            {
                AndroidJavaClass analyticsInterface = new AndroidJavaClass("com.dorbetor.sonicboomandroid.analytics.PelnoTra");
                analyticsInterface.CallStatic("InitialSLSessionInfo", playerID, facebookID, gamecenterID, vipTimeRemaining, sessionIndex);
            }
            catch (AndroidJavaException)
            {
                //it's OK to continue game on JNI error within the analytics
            }
        }

        public static void FinalSLSessionInfo(string playerID, string facebookID, string gamecenterID, string sessionLength, string playTime)
        {
            try
            {
                AndroidJavaClass analyticsInterface = new AndroidJavaClass("com.dorbetor.sonicboomandroid.analytics.PelnoTra");
                analyticsInterface.CallStatic("FinalSLSessionInfo", playerID, facebookID, gamecenterID, sessionLength, playTime);
            }
            catch (AndroidJavaException)
            {
                //it's OK to continue game on JNI error within the analytics
            }
        }
    }
}
