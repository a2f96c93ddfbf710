/*
 * Sets Unity's Time.timeScale to the product of four factors: the inspector system and gameplay
 * scales and the static game and pause scales. The Game and Pause setters re-apply at once. Update
 * re-applies every frame, so inspector edits and FreezeGame take effect.
 */
using UnityEngine;

public class TimeScaler : MonoSingleton<TimeScaler>
{
    private static TimeScaler s_scaler;
     
    [Range(0.0f, 4.0f)]
    [SerializeField]
    private float m_systemScale = 1.0f;

    [Range(0.0f, 4.0f)]
    [SerializeField]
    private float m_gamePlayScale = 1.0f;

    public static float Game
    {
        get { return s_gameScale; }
        set {
            s_gameScale = value;
            MonoSingleton<TimeScaler>.Instance.SetTimeScale();
        }
    }

    public static float Pause
    {
        get { return s_pauseScale; }
        set
        {
            s_pauseScale = value;
            MonoSingleton<TimeScaler>.Instance.SetTimeScale();
        }
    }

    /// <summary>
    /// Valid only after Start has set s_scaler; before that it throws NullReferenceException.
    /// </summary>
    public static float System
    {
        get { return s_scaler.m_systemScale; }
    }

    private static float s_gameScale = 1.0f;
    private static float s_pauseScale = 1.0f;

    private void Start()
    {
        s_scaler = this;
        SetTimeScale();
    }

    private void Update()
    {
        SetTimeScale();
    }

    // Apply game and pause scale
    private void SetTimeScale()
    {
        // Any zero factor stops time. For example, system 1, game 0.5, pause 1 and gameplay 1 give
        // 0.5.
        Time.timeScale = m_systemScale * s_gameScale * s_pauseScale * m_gamePlayScale;
    }

    /// <summary>
    /// Only sets the gameplay factor. The new scale is applied on the next SetTimeScale call, such
    /// as the one in Update.
    /// </summary>
    public static void FreezeGame()
    {
        MonoSingleton<TimeScaler>.Instance.m_gamePlayScale = 0.0f;
    }

    public static void UnfreezeGame()
    {
        MonoSingleton<TimeScaler>.Instance.m_gamePlayScale = 1.0f;
    }
}
