using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the game's single-instance components: the first instance to wake becomes Instance,
/// which compares equal to null again once that instance is destroyed (as a destroyed Unity object
/// does, its script members still reachable, e.g. an event unsubscribed from while the scene unloads).
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    public static T Instance
    {
        get { return s_instance; }
    }

    protected virtual void Awake()
    {
        if (Instance == null)
        {
            s_instance = this as T;
        }
    }

    /// <summary>
    /// Coroutine that finishes once an instance has woken.
    /// </summary>
    public static IEnumerator WaitOnInstance()
    {
        while (Instance == null)
        {
            yield return null;
        }
    }
}
