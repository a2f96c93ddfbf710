using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NUnit.Framework;
using UnityEngine;

/// <summary>
/// Base of the game tests: each test starts with a fresh engine, time and persistent data folder.
/// </summary>
public abstract class GameTest
{
    protected string PersistentPath { get; private set; }

    [SetUp]
    public void ResetEngine()
    {
        Engine.Reset();
        StaticState.Restore();
        Engine.SceneLoader = null;
        PersistentPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = PersistentPath;
    }

    [TearDown]
    public void CleanUp()
    {
        Engine.Reset();
        if (Directory.Exists(PersistentPath))
        {
            Directory.Delete(PersistentPath, true);
        }
    }

    /// <summary>Creates a GameObject with the component, woken as a scene object is.</summary>
    protected static T Create<T>(string name = null) where T : Component
    {
        T component = null;
        Engine.Batch(() => component = new GameObject(name ?? typeof(T).Name).AddComponent<T>());
        return component;
    }
}

/// <summary>
/// The game keeps state in static fields, which a real launch starts fresh. The first call records
/// every static field of the game's assembly; each later call puts the recorded values back and
/// empties again the collections that were empty, so each test starts as a fresh launch would.
/// </summary>
public static class StaticState
{
    private static List<(FieldInfo Field, object Value, bool Empty)> s_initial;

    private static int Count(object value)
    {
        PropertyInfo count = value?.GetType().GetProperty("Count", Type.EmptyTypes);
        return value is IEnumerable && count != null && count.PropertyType == typeof(int) ? (int)count.GetValue(value) : -1;
    }

    public static void Restore()
    {
        if (s_initial == null)
        {
            s_initial = new List<(FieldInfo, object, bool)>();
            foreach (Type type in typeof(HLEventDispatch).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral)
                    {
                        object value = f.GetValue(null);
                        s_initial.Add((f, value, Count(value) == 0));
                    }
                }
            }
            return;
        }
        foreach (var entry in s_initial)
        {
            object current = entry.Field.GetValue(null);
            if (ReferenceEquals(current, entry.Value))
            {
                if (entry.Empty && Count(current) > 0) { current.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(current, null); }
            }
            else if (!entry.Field.IsInitOnly)
            {
                entry.Field.SetValue(null, entry.Value);
            }
        }
    }
}
