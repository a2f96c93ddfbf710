using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Typed lines for what a finger does on one named control, what the native side sends and what
/// the screen shows (a GameObject is named by its name or a path "Parent/Child", live and active):
///   press NAME            a finger presses and lifts on the control (a button clicks, a toggle flips)
///   drag NAME DY          a finger presses the control and drags DY pixels up (down if negative)
///   send NAME METHOD TEXT the native plug-in's message to that object (UnitySendMessage); \n in
///                         TEXT is a line break; the messages that deliver paid or rewarded content
///                         are refused
///   deeplink ACTION [KEY=VALUE ...]   a notification the player opened, with its data, as the
///                         notification service hands it to DeepLinkingUtilities
///   look NAME             prints what the control shows (text, toggle, interactable; a camera's draw distances)
/// </summary>
public static class ScreenCommands
{
    /// <summary>Runs the line if it is one of these commands; false if it is not.</summary>
    public static bool Feed(string[] words)
    {
        if (words.Length < 2)
        {
            return false;
        }
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "press": Press(rest); return true;
            case "look": Look(rest); return true;
            case "drag":
                int dy;
                if (words.Length < 3 || !int.TryParse(words[words.Length - 1], out dy)) { return false; }
                Drag(string.Join(" ", words.Skip(1).Take(words.Length - 2)), dy);
                return true;
            case "send":
                if (words.Length < 3) { return false; }
                Send(words[1], words[2], string.Join(" ", words.Skip(3)).Replace("\\n", "\n"));
                return true;
            case "deeplink": DeepLink(words[1], words.Skip(2)); return true;
        }
        return false;
    }

    private static GameObject Find(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null)
        {
            Console.WriteLine("no live control named " + name);
        }
        return go;
    }

    private static PointerEventData Pointer(Vector2 position)
    {
        return new PointerEventData(EventSystem.current) { position = position, pressPosition = position, button = PointerEventData.InputButton.Left };
    }

    private static void Press(string name)
    {
        GameObject go = Find(name);
        if (go == null) { return; }
        Console.WriteLine("press: " + name);
        PointerEventData pointer = Pointer(new Vector2(Screen.width / 2f, Screen.height / 2f));
        foreach (IPointerDownHandler handler in go.GetComponents<IPointerDownHandler>()) { handler.OnPointerDown(pointer); }
        foreach (IPointerUpHandler handler in go.GetComponents<IPointerUpHandler>()) { handler.OnPointerUp(pointer); }
        foreach (IPointerClickHandler handler in go.GetComponents<IPointerClickHandler>()) { handler.OnPointerClick(pointer); }
    }

    /// <summary>The touch goes down (a frame for the game to see it), the control is pressed, then the touch moves and lifts.</summary>
    private static void Drag(string name, int dy)
    {
        GameObject go = Find(name);
        if (go == null) { return; }
        Console.WriteLine(string.Format("drag: {0} by {1}", name, dy));
        Vector2 from = new Vector2(Screen.width / 2f, Screen.height / 2f);
        UnityEngine.Input.QueueTouches(new Touch { position = from, phase = TouchPhase.Began, tapCount = 1 });
        Engine.Step(1f / 60f);
        PointerEventData pointer = Pointer(from);
        foreach (IPointerDownHandler handler in go.GetComponents<IPointerDownHandler>()) { handler.OnPointerDown(pointer); }
        // Ten moves, a frame held at the end, then the lift.
        const int steps = 10;
        for (int i = 1; i <= steps + 2; ++i)
        {
            Vector2 at = from + new Vector2(0f, dy * Mathf.Min(i, steps) / (float)steps);
            UnityEngine.Input.QueueTouches(new Touch { position = at, phase = i > steps + 1 ? TouchPhase.Ended : TouchPhase.Moved, tapCount = 1 });
        }
    }

    /// <summary>
    /// The native messages that hand over paid or rewarded content: no store or ad network answers
    /// here, so purchases and rewarded videos end unpaid and a typed line can't say otherwise.
    /// </summary>
    private static readonly string[] s_paidContentMessages = { "ProvideContent", "FileIAPPurchase", "StoreRestoreComplete", "RewardedVideoEnded" };

    /// <summary>True, saying so after the command's name, if the method is one of those messages.</summary>
    public static bool RefusesPaidContent(string command, string target, string method)
    {
        if (Array.IndexOf(s_paidContentMessages, method) < 0)
        {
            return false;
        }
        Console.WriteLine(string.Format("{0}: {1} refused: no store or ad network answers here, purchases and rewarded videos end unpaid", command, target));
        return true;
    }

    private static void Send(string name, string method, string text)
    {
        if (RefusesPaidContent("send", name + "." + method, method))
        {
            return;
        }
        GameObject go = Find(name);
        if (go == null) { return; }
        Console.WriteLine(string.Format("send: {0}.{1}({2})", name, method, text.Replace("\n", "\\n")));
        go.SendMessage(method, text);
    }

    private static void DeepLink(string action, IEnumerable<string> pairs)
    {
        Dictionary<string, string> userInfo = new Dictionary<string, string> { { "action", action } };
        foreach (string pair in pairs)
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) { userInfo[pair.Substring(0, eq)] = pair.Substring(eq + 1); }
        }
        Console.WriteLine("deeplink: " + string.Join(", ", userInfo.Select(p => p.Key + "=" + p.Value)));
        try { DeepLinkingUtilities.HandleReceivedNotifications(false, action, userInfo); }
        catch (Exception e) { Debug.LogException(e); }
    }

    private static void Look(string name)
    {
        GameObject go = Find(name);
        if (go == null) { return; }
        List<string> shown = new List<string>();
        foreach (Text text in go.GetComponentsInChildren<Text>()) { shown.Add("\"" + text.text + "\""); }
        foreach (Toggle toggle in go.GetComponents<Toggle>()) { shown.Add(toggle.isOn ? "on" : "off"); }
        foreach (Selectable selectable in go.GetComponents<Selectable>()) { shown.Add(selectable.IsInteractable() ? "enabled" : "disabled"); }
        foreach (Image image in go.GetComponents<Image>()) { shown.Add(image.enabled ? "image shown" : "image hidden"); }
        foreach (Camera camera in go.GetComponents<Camera>()) { shown.Add(string.Format("camera far clip {0}, layers culled at {1}", camera.farClipPlane, camera.layerCullDistances == null ? "-" : string.Join("/", camera.layerCullDistances.Distinct()))); }
        Console.WriteLine(string.Format("look: {0}: {1}", name, shown.Count > 0 ? string.Join(", ", shown) : "shown"));
    }
}
