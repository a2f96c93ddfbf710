using System;
using System.IO;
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
