/*
 * Provides frame-time values as statics. Independent is measured from real time, scaled by
 * TimeScaler.System, and clamped to at most 0.1 seconds, so it ignores Time.timeScale. Delta and
 * Fixed return Unity's own values. Start resets the shared state, and Update recomputes
 * Independent once per frame.
 */
using UnityEngine;

public class TimeDelta : MonoBehaviour
{
    /// <summary>
    /// Upper bound on Independent, in seconds.
    /// </summary>
    private static float s_maximumTimeStep = 0.1f;

    private static float s_timeDelta;
    private static float s_previousTime;

    // ------------------------------------------------------------------------
    /** Independent
    */
    public static float Independent
    {
        get
        {
            // Holds the value computed by the most recent Update.
            return s_timeDelta;
        }
    }

    // ------------------------------------------------------------------------
    /** Delta
    */
    public static float Delta
    {
        get
        {
            return Time.deltaTime;
        }
    }

    // ------------------------------------------------------------------------
    /** Fixed
    */
    public static float Fixed
    {
        get
        {
            return Time.fixedDeltaTime;
        }
    }

    // ------------------------------------------------------------------------
    /** Start
    */
    public void Start()
    {
        s_timeDelta = 0.0f;
        // Seeding with the current real time keeps the first Update from measuring the time since
        // startup.
        s_previousTime = Time.realtimeSinceStartup;
    }

    // ------------------------------------------------------------------------
    /** Update
    */
    public void Update()
    {
        float currentTime = Time.realtimeSinceStartup;

        s_timeDelta = (currentTime - s_previousTime) * TimeScaler.System;
        // A 0.5-second hitch with a scaler of 1 yields 0.1. A negative result clamps to 0.
        s_timeDelta = Mathf.Clamp(s_timeDelta, 0.0f, s_maximumTimeStep);

        s_previousTime = currentTime;
    }
}
