using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Small helpers the game shares: list shuffling, copying a component's fields onto another,
/// Unix time, layers and real-time waits.
/// </summary>
public static class Utilities
{
    private const BindingFlags s_fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Fisher-Yates shuffle in place.</summary>
    public static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; --i)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    /// <summary>Copies the game's own fields of source onto destination, sharing what they refer to.</summary>
    public static void ShallowCopy<T>(T source, T destination)
    {
        CopyFields(source, destination, false);
    }

    /// <summary>
    /// Copies the game's own fields of source onto destination, with fresh copies of arrays, lists
    /// and the game's own objects; engine objects, values and library objects stay shared.
    /// </summary>
    public static void DeepCopy<T>(T source, T destination)
    {
        CopyFields(source, destination, true);
    }

    private static void CopyFields(object source, object destination, bool deep)
    {
        for (Type type = source.GetType(); type != null && type.Assembly != typeof(UnityEngine.Object).Assembly && type != typeof(object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(s_fieldFlags))
            {
                object value = field.GetValue(source);
                field.SetValue(destination, deep ? CopyValue(value) : value);
            }
        }
    }

    private static object CopyValue(object value)
    {
        if (value == null || value is UnityEngine.Object || value is string)
        {
            return value;
        }
        Array array = value as Array;
        if (array != null)
        {
            Array copy = (Array)array.Clone();
            for (int i = 0; i < copy.Length; ++i)
            {
                copy.SetValue(CopyValue(array.GetValue(i)), i);
            }
            return copy;
        }
        IList list = value as IList;
        if (list != null)
        {
            IList copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list)
            {
                copy.Add(CopyValue(item));
            }
            return copy;
        }
        if (value.GetType().IsValueType || value.GetType().Assembly != typeof(Utilities).Assembly)
        {
            return value;
        }
        object result = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
        CopyFields(value, result, true);
        return result;
    }

    public static DateTime FromUnixTime(long unixTime)
    {
        return s_unixEpoch.AddSeconds(unixTime);
    }

    public static void SetLayerRecursively(GameObject gameObject, string layerName)
    {
        gameObject.layer = LayerMask.NameToLayer(layerName);
        foreach (Transform child in gameObject.transform)
        {
            SetLayerRecursively(child.gameObject, layerName);
        }
    }

    /// <summary>Waits the given seconds of real time, so it runs on while the game is paused.</summary>
    public static IEnumerator WaitForRealSeconds(float seconds)
    {
        float end = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < end)
        {
            yield return null;
        }
    }
}
