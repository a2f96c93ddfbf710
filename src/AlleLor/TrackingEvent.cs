using UnityEngine;


namespace AlleLor
{
    public class TrackingEvent
    {
        public static void Initialise()
        {
            #if UNITY_IPHONE
            return;
            #else
            // Nothing to initialize on Android
            #endif
        }
        
        public static void Send(string eventName, string eventData)
        {
            #if !UNITY_IPHONE
            SLAnalyticsTrackEvent(eventName, eventData);
            #endif
        }

        private static void SLAnalyticsTrackEvent(string eventName, string data)
        {
            AndroidJavaClass NativeActivity;

            try
            {
                NativeActivity = new AndroidJavaClass("com.dorbetor.sonicboomandroid.analytics.HLAnalyticsInterface");
                NativeActivity.CallStatic("SendTrackingEvent", new object[] { eventName, data });
            }
            catch (AndroidJavaException)
            {
            }
        }
    }
}
