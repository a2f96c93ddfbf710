using UnityEngine;

/// <summary>
/// Turns the touch screen into gestures: a swipe in one of four directions, once per touch, when
/// the finger has moved far enough, and a double tap when two taps come within the time limit.
/// A detected gesture reads true until the next Update, which InputController calls each frame.
/// The device tilt and roll are read against the attitude taken at the last reset.
/// </summary>
public class SimpleGestureMonitor
{
    private static SimpleGestureMonitor s_instance;

    private const float c_minSwipeDistanceInches = 0.15f;

    private Vector2 m_touchStart;
    private bool    m_touchSwiped = false;
    private float   m_lastTapTime = float.NegativeInfinity;
    private bool    m_doubleTap = false;
    private Vector3 m_baseAttitude = new Vector3(0.0f, -1.0f, 0.0f);

    public static SimpleGestureMonitor Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new SimpleGestureMonitor();
            }
            return s_instance;
        }
    }

    public float DoubleTapTimeLimit { get; set; }

    public bool SwipeLeftDetected { get; private set; }
    public bool SwipeRightDetected { get; private set; }
    public bool SwipeUpDetected { get; private set; }
    public bool SwipeDownDetected { get; private set; }

    public int NumRawTouches
    {
        get { return Input.touchCount; }
    }

    public Vector2 TouchPosition { get; private set; }

    public float TiltLeftRight
    {
        get { return Input.acceleration.x - m_baseAttitude.x; }
    }

    public float RollLeftRight
    {
        get { return Input.acceleration.z - m_baseAttitude.z; }
    }

    private SimpleGestureMonitor()
    {
        DoubleTapTimeLimit = 0.5f;
    }

    public bool DoubleTapDetected()
    {
        return m_doubleTap;
    }

    public void ResetBaseGyroAttitude()
    {
        m_baseAttitude = Input.acceleration;
    }

    public void Update()
    {
        SwipeLeftDetected = false;
        SwipeRightDetected = false;
        SwipeUpDetected = false;
        SwipeDownDetected = false;
        m_doubleTap = false;

        if (Input.touchCount == 0)
        {
            return;
        }

        Touch touch = Input.GetTouch(0);
        TouchPosition = touch.position;

        if (touch.phase == TouchPhase.Began)
        {
            m_touchStart = touch.position;
            m_touchSwiped = false;
            return;
        }

        Vector2 moved = touch.position - m_touchStart;
        if (!m_touchSwiped && moved.magnitude >= c_minSwipeDistanceInches * Screen.dpi)
        {
            m_touchSwiped = true;
            if (Mathf.Abs(moved.x) > Mathf.Abs(moved.y))
            {
                SwipeLeftDetected = moved.x < 0.0f;
                SwipeRightDetected = moved.x > 0.0f;
            }
            else
            {
                SwipeDownDetected = moved.y < 0.0f;
                SwipeUpDetected = moved.y > 0.0f;
            }
        }

        if (touch.phase == TouchPhase.Ended && !m_touchSwiped)
        {
            m_doubleTap = Time.time - m_lastTapTime <= DoubleTapTimeLimit;
            m_lastTapTime = m_doubleTap ? float.NegativeInfinity : Time.time;
        }
    }
}
