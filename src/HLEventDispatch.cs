/*
 * Keeps, per event name, a list of listeners ordered highest priority first, with ties in
 * registration order. Registering a target again replaces its earlier entry. GenerateEvent walks a
 * snapshot of the list, drops destroyed Unity objects, and calls each target's Event_ method found
 * by name and argument count. It logs what a handler throws instead of rethrowing it, so the
 * remaining listeners still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Global publish/subscribe by event name. GenerateEvent(name, args) calls Event_name(args) on
/// every object registered for that name, higher priority first, then in registration order.
/// </summary>
public static class HLEventDispatch
{
    public enum Priority
    {
        Lowest,
        Low,
        Normal,
        High,
        Highest
    }

    private class Interest
    {
        public object Target;
        public Priority Priority;
    }

    private static readonly Dictionary<string, List<Interest>> s_interests = new Dictionary<string, List<Interest>>();

    public static void RegisterInterest(string eventName, object target)
    {
        RegisterInterest(eventName, target, Priority.Normal);
    }

    public static void RegisterInterest(string eventName, object target, Priority priority)
    {
        List<Interest> list;
        if (!s_interests.TryGetValue(eventName, out list))
        {
            s_interests[eventName] = list = new List<Interest>();
        }
        list.RemoveAll(i => ReferenceEquals(i.Target, target));
        // Insert after every interest of the same or higher priority
        int index = list.FindLastIndex(i => i.Priority >= priority) + 1;
        // Example: with [A High, B Normal, C Low], registering D at Normal finds B last at index 1
        // and inserts D at 2, giving [A, B, D, C]. If nothing ranks as high, the index is -1 + 1 =
        // 0, the front.
        list.Insert(index, new Interest { Target = target, Priority = priority });
    }

    public static void UnregisterInterest(string eventName, object target)
    {
        List<Interest> list;
        if (s_interests.TryGetValue(eventName, out list))
        {
            list.RemoveAll(i => ReferenceEquals(i.Target, target));
        }
    }

    public static void UnregisterAllInterests(object target)
    {
        foreach (List<Interest> list in s_interests.Values)
        {
            list.RemoveAll(i => ReferenceEquals(i.Target, target));
        }
    }

    public static void GenerateEvent(string eventName, params object[] args)
    {
        List<Interest> list;
        if (!s_interests.TryGetValue(eventName, out list))
        {
            return;
        }
        // A null passed as the params array becomes one null argument, so it reaches a
        // one-parameter handler. GenerateEvent("ResetRunning") passes an empty array and so
        // matches Event_ResetRunning().
        args = args ?? new object[] { null };
        string methodName = "Event_" + eventName;
        // The snapshot lets handlers register or unregister while dispatch runs. A target removed
        // that way is still called in the current round.
        foreach (Interest interest in list.ToArray())
        {
            UnityEngine.Object unityObject = interest.Target as UnityEngine.Object;
            // A destroyed Unity object is not a null reference but compares equal to null through
            // Unity's overloaded operator.
            if (!ReferenceEquals(unityObject, null) && unityObject == null)
            {
                // Destroyed objects stop listening
                list.Remove(interest);
                continue;
            }
            // The first method whose name and parameter count match is taken; parameter types are
            // not checked.
            MethodInfo method = interest.Target.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                Debug.LogWarning(string.Format("{0} registered for {1} but has no {2} taking {3} arguments", interest.Target, eventName, methodName, args.Length));
                continue;
            }
            try
            {
                method.Invoke(interest.Target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
