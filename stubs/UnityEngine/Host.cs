// Stand-in for the Unity player loop: the frame driver the host program and tests call (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class EngineHost
{
    internal sealed class Pending { public Event e; public string click, label, value; public bool armed, done; }
    const float Step = 1f / 60f;
    static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
    static readonly HashSet<KeyCode> NextDown = new HashSet<KeyCode>(), NextUp = new HashSet<KeyCode>();
    static readonly List<Pending> Queue = new List<Pending>();
    static List<string> _screen = new List<string>(), _drawing;
    internal static Pending Current;

    public static IReadOnlyList<string> ScreenText => _screen;
    public static string ScreenDump() => string.Join("\n", _screen);

    internal static void Record(string text) => _drawing?.Add(text);

    internal static void Awake(MonoBehaviour mb)
    {
        if (mb.awoken || !mb.gameObject.activeInHierarchy) return;
        mb.awoken = true;
        Call(mb, "Awake");
    }

    internal static void Call(MonoBehaviour mb, string method)
    {
        var key = (mb.GetType(), method);
        if (!Methods.TryGetValue(key, out var m))
        {
            for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            Methods[key] = m;
        }
        try { m?.Invoke(mb, null); }
        catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
    }

    // Behaviours added during this frame's Start/Update wait for the next frame's Start.
    static IEnumerable<MonoBehaviour> Running(bool started = true) =>
        Object.Live.OfType<MonoBehaviour>().ToList().Where(b => !b.destroyed && b.started == started && b.enabled && b.gameObject.activeInHierarchy);

    public static void RunFrame()
    {
        // Each frame advances a fixed 1/60 second scaled by timeScale, while Unity measures the
        // real elapsed time.
        Time.time += Time.deltaTime = Step * Time.timeScale;
        Time.unscaledTime += Time.unscaledDeltaTime = Step;
        Time.frameCount++;
        Input.Down.UnionWith(NextDown); Input.Up.UnionWith(NextUp);
        NextDown.Clear(); NextUp.Clear();
        var events = Queue.ToList();
        Queue.Clear();
        try
        {
            foreach (var b in Running(false)) { b.started = true; Call(b, "Start"); }
            // FixedUpdate runs once per frame after Update here, while Unity runs it before
            // Update, zero or more times per frame on its fixed timestep.
            foreach (var m in new[] { "Update", "FixedUpdate", "LateUpdate" })
                foreach (var b in Running()) Call(b, m);
            Gui(new Pending { e = new Event { type = EventType.Layout } });
            foreach (var p in events) Gui(p);
            _drawing = new List<string>();
            Gui(new Pending { e = new Event { type = EventType.Repaint } });
            _screen = _drawing;
        }
        finally
        {
            _drawing = null; Current = null; Event.current = null;
            Input.Down.Clear(); Input.Up.Clear();
        }
    }

    static void Gui(Pending p)
    {
        Current = p;
        foreach (var b in Running())
        {
            Event.current = p.e;
            GUI.BeginCall();
            Call(b, "OnGUI");
            GUI.EndCall();
        }
    }

    public static void RunFrames(int count) { for (int i = 0; i < count; i++) RunFrame(); }

    // An input event for the next frame's OnGUI, at the mouse (IMGUI y runs downwards).
    static Event Enqueue(Pending p, EventType type = EventType.MouseDown)
    {
        Queue.Add(p);
        return p.e = new Event { type = type, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) };
    }

    public static void PressKey(KeyCode key)
    {
        NextDown.Add(key);
        Enqueue(new Pending(), EventType.KeyDown).keyCode = key;
    }

    public static void HoldKey(KeyCode key, bool held)
    {
        if (held) Input.Held.Add(key);
        else if (Input.Held.Remove(key)) NextUp.Add(key);
    }

    public static void ClickMouse(int button, Vector2 screenPosition)
    {
        NextDown.Add(KeyCode.Mouse0 + button);
        Input.mousePosition = screenPosition;
        Enqueue(new Pending()).button = button;
    }

    public static void ClickButton(string text) => Enqueue(new Pending { click = text });

    public static void SetControlValue(string label, string value) => Enqueue(new Pending { label = label, value = value });

    internal static bool Clicked(string text)
    {
        var p = Current;
        if (p == null || p.done || p.click != text || !GUI.enabled) return false;
        p.done = true;
        Event.current.Use();
        return true;
    }

    internal static void Labeled(string text) { if (Current != null && !Current.done && Current.label == text) Current.armed = true; }

    internal static bool Value(out string value)
    {
        var p = Current;
        value = p?.value;
        if (p == null || !p.armed || p.done || !GUI.enabled) return false;
        p.done = true;
        Event.current.Use();
        return true;
    }

    internal static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    public static void Reset()
    {
        foreach (var o in Object.Live.OfType<GameObject>().ToList()) Object.Destroy(o);
        foreach (var o in Object.Live.ToList()) Object.Destroy(o);
        Input.Held.Clear(); Input.Down.Clear(); Input.Up.Clear(); NextDown.Clear(); NextUp.Clear();
        Input.mousePosition = Vector3.zero;
        Queue.Clear(); _screen = new List<string>();
        Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0;
        Time.timeScale = 1; Time.frameCount = 0;
        Screen.width = 1920; Screen.height = 1080;
        Cursor.Reset();
    }
}
