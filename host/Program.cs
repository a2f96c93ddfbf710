using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part at launch. Sets the persistent data folder (--data DIR, else
/// PERSISTENT_DATA_PATH, else ./persistent), loads the boot scene and steps frames at 60 per second,
/// printing what the game logs. Lines on standard input stand in for the touch screen:
///   tap [Object/]Component.Method [argument]   calls that public handler on the live component (on that object), as its button would;
///     where the screen holds buttons or toggles wired to it, presses a live, interactable one (nothing while all are hidden or not interactable)
///   tap | swipe left|right|up|down | back   a touch, a swipe or the back key, for the game's input
///   background | foreground   the app sent to the background and back (OnApplicationFocus, OnApplicationPause)
///   press, drag, send, deeplink, look   one named control, the native side, what shows (ScreenCommands)
///   frames N   steps N frames;   quit   ends (OnApplicationQuit).
/// Each touch or tap is followed by half a second of frames. At the end of the input it steps the
/// frames given on the command line (default 600), then the app ends (OnApplicationQuit).
/// </summary>
public static class Program
{
    private const int c_touchFrames = 30;

    public static int Main(string[] args)
    {
        int frames = 600;
        string data = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "persistent");
        for (int i = 0; i < args.Length; ++i)
        {
            if (args[i] == "--data" && i + 1 < args.Length) { data = args[++i]; }
            else if (!int.TryParse(args[i], out frames)) { Console.Error.WriteLine("usage: Host [frames] [--data folder]"); return 2; }
        }
        Application.persistentDataPath = data;

        Monitor monitor = new Monitor();
        Scenes.Boot();
        monitor.StepUntil(() => monitor.Booted, 3600);

        for (string line; (line = Console.ReadLine()) != null;)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) { continue; }
            if (words[0] == "quit") { Engine.Quit(); return 0; }
            if (words[0] == "frames" && words.Length == 2 && int.TryParse(words[1], out int n)) { monitor.Step(n); continue; }
            if (!Feed(words)) { Console.WriteLine("? " + line); continue; }
            monitor.Step(c_touchFrames);
        }
        monitor.Step(frames);
        Engine.Quit();
        return 0;
    }

    /// <summary>Hands a typed touch to the game; false if the line is not a command.</summary>
    private static bool Feed(string[] words)
    {
        Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 swipe = new Vector2(0f, Screen.height / 4f);
        switch (words.Length == 2 ? words[0] + " " + words[1] : words[0])
        {
            case "tap" when words.Length == 1: UnityEngine.Input.QueueTap(centre); return true;
            case "back": UnityEngine.Input.QueueKeys(KeyCode.Escape); return true;
            case "background": Engine.SendApplicationBackground(true); return true;
            case "foreground": Engine.SendApplicationBackground(false); return true;
            case "swipe left": UnityEngine.Input.QueueSwipe(centre, centre - new Vector2(swipe.y, 0f)); return true;
            case "swipe right": UnityEngine.Input.QueueSwipe(centre, centre + new Vector2(swipe.y, 0f)); return true;
            case "swipe up": UnityEngine.Input.QueueSwipe(centre, centre + swipe); return true;
            case "swipe down": UnityEngine.Input.QueueSwipe(centre, centre - swipe); return true;
        }
        if (ScreenCommands.Feed(words)) { return true; }
        return (words.Length == 2 || words.Length == 3) && words[0] == "tap" && Tap(words[1], words.Length == 3 ? words[2] : null);
    }

    /// <summary>`tap [Object/]Component.Method [argument]`: calls the handler on the live component (on the named object), as the scene's button does (a button's event may pass one number, name or word).</summary>
    private static bool Tap(string target, string argument)
    {
        int slash = target.IndexOf('/');
        string objectName = slash > 0 ? target.Substring(0, slash) : null;
        target = target.Substring(slash + 1);
        int dot = target.LastIndexOf('.');
        if (dot <= 0) { return false; }
        string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
        Type type = typeof(SonicDash.Loaders.EntryPoint).Assembly.GetTypes()
            .FirstOrDefault(t => (t.Name == typeName || t.FullName == typeName) && typeof(Component).IsAssignableFrom(t));
        Component component = type == null ? null : UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().FirstOrDefault(c => objectName == null || c.gameObject.name == objectName);
        MethodInfo method = type == null ? null : type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (argument == null ? 0 : 1));
        if (type == typeof(AlleLorController) && ScreenCommands.RefusesPaidContent("tap", target, methodName))
        {
            return true;
        }
        if (component == null || method == null)
        {
            Console.WriteLine(string.Format("tap: no live {0} with a public {1}()", typeName, methodName));
            return true;
        }
        Console.WriteLine("tap: " + target);
        Selectable control = Control(component, method);
        if (control != null && (!control.IsActive() || !control.IsInteractable()))
        {
            Console.WriteLine(string.Format("tap: its control {0} is {1}: nothing happens", control.name, control.IsActive() ? "not interactable" : "hidden"));
            return true;
        }
        try
        {
            if (control != null) { ((IPointerClickHandler)control).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }); }
            else { method.Invoke(component, argument == null ? null : new[] { Argument(argument, method.GetParameters()[0].ParameterType) }); }
        }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        return true;
    }

    /// <summary>The button or toggle on the component's screen whose listener calls that handler (itself, or a listener wrapping it), if any: a live, interactable one where there is one.</summary>
    private static Selectable Control(Component component, MethodInfo method)
    {
        FieldInfo listeners = typeof(UnityEventBase).GetField("m_runtimeCalls", BindingFlags.Instance | BindingFlags.NonPublic);
        Func<Delegate, bool> calls = null;
        calls = d => d.Target == (object)component && d.Method.Name == method.Name
            || d.Target != null && d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Any(f => f.GetValue(d.Target) is Delegate inner && calls(inner));
        Selectable[] controls = component.transform.root.GetComponentsInChildren<Selectable>(true).Where(s =>
        {
            UnityEventBase onUse = s is Toggle toggle ? toggle.onValueChanged : s is Button button ? button.onClick : null;
            return onUse != null && listeners.GetValue(onUse) is List<Delegate> list && list.Any(calls);
        }).ToArray();
        return controls.FirstOrDefault(s => s.IsActive() && s.IsInteractable()) ?? controls.FirstOrDefault();
    }

    /// <summary>A typed argument as a button's event passes it: an enum value by name, else the text converted.</summary>
    private static object Argument(string text, Type type)
    {
        return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }
}
