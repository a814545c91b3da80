// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUIStyle, Event); controls record what they draw (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }
public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

public class Event
{
    public static Event current;
    public EventType type;
    public Vector2 mousePosition;
    public int button;
    public KeyCode keyCode;
    public void Use() => type = EventType.Used;
}

public class Texture : Object
{
    public int width, height;
}

public class Texture2D : Texture
{
    static Texture2D _white;
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    public static Texture2D whiteTexture => _white ? _white : _white = new Texture2D(4, 4);
}

public class GUIStyleState
{
    public Color textColor = Color.black;
    public Texture2D background;
}

public partial class GUIStyle
{
    public int fontSize;
    public FontStyle fontStyle;
    public TextAnchor alignment;
    public bool wordWrap, richText = true;
    public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
    public GUIStyle() { }
}

public static partial class GUI
{
    public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
    public static bool enabled = true;
    // Open groups: kind (R root, A area, H horizontal, V vertical, S scroll), rect, cursor.
    static readonly List<(char kind, Rect rect, float x, float y)> Groups = new List<(char, Rect, float, float)>();

    internal static void BeginCall()
    {
        color = backgroundColor = contentColor = Color.white;
        enabled = true;
        Groups.Clear();
        Groups.Add(('R', new Rect(0, 0, Screen.width, Screen.height), 0, 0));
    }

    internal static void EndCall()
    {
        if (Groups.Count != 1) Debug.LogError("GUI Error: You are pushing more GUIClips than you are popping. Make sure they are balanced.");
        Groups.Clear();
    }

    internal static Rect Place(float w, float h, GUILayoutOption[] options)
    {
        foreach (var o in options ?? new GUILayoutOption[0])
        {
            if (o.kind == 'W' || o.kind == 'w' && w < o.value) w = o.value;
            if (o.kind == 'H' || o.kind == 'h' && h < o.value) h = o.value;
        }
        if (Groups.Count == 0) return new Rect(0, 0, w, h);
        var g = Groups[Groups.Count - 1];
        var r = new Rect(g.rect.x + g.x, g.rect.y + g.y, w, h);
        if (g.kind == 'H') { g.x += w; g.rect.height = Math.Max(g.rect.height, h); }
        else { g.y += h; g.rect.width = Math.Max(g.rect.width, w); }
        Groups[Groups.Count - 1] = g;
        return r;
    }

    internal static void Push(char kind, Rect rect) => Groups.Add((kind, rect, 0, 0));

    internal static void Pop(char kind)
    {
        if (Groups.Count < 2 || Groups[Groups.Count - 1].kind != kind)
            throw new InvalidOperationException("You are popping more GUIClips than you are pushing. Make sure they are balanced.");
        var g = Groups[Groups.Count - 1];
        Groups.RemoveAt(Groups.Count - 1);
        if (kind == 'H') Place(g.x, g.rect.height, null);
        else if (kind != 'A') Place(g.rect.width, g.y, null);
    }

    public static void Label(Rect position, string text)
    {
        EngineHost.Record(text);
        EngineHost.Labeled(text);
    }
    public static void Box(Rect position, string text) => EngineHost.Record(text);
    public static bool Button(Rect position, string text)
    {
        EngineHost.Record(text);
        var e = Event.current;
        // A MouseDown inside the rect is enough here, while Unity's GUI.Button returns true only
        // when the mouse is released over the button.
        if (e != null && e.type == EventType.MouseDown && enabled && EngineHost.Current?.click == null && EngineHost.Current?.label == null && position.Contains(e.mousePosition))
        {
            e.Use();
            return true;
        }
        return EngineHost.Clicked(text);
    }
    /// <summary>
    /// Draws and records nothing here, unlike Unity.
    /// </summary>
    public static void DrawTexture(Rect position, Texture image) { }
}

public sealed class GUILayoutOption
{
    internal char kind;
    internal float value;
    internal GUILayoutOption(char kind, float value) { this.kind = kind; this.value = value; }
}

public static class GUILayout
{
    public static GUILayoutOption Width(float width) => new GUILayoutOption('W', width);
    public static GUILayoutOption Height(float height) => new GUILayoutOption('H', height);
    public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption('w', minWidth);
    public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption('h', minHeight);

    static string Control(string text, GUILayoutOption[] options)
    {
        // Every control takes a fixed 100 by 20 whatever its text, while Unity measures the
        // content with its style.
        GUI.Place(100, 20, options);
        EngineHost.Record(text);
        return text;
    }

    public static void Label(string text, params GUILayoutOption[] options) => GUI.Label(GUI.Place(100, 20, options), text);
    public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(text, options);
    public static bool Button(string text, params GUILayoutOption[] options) => EngineHost.Clicked(Control(text, options));
    public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(text, options);
    public static bool Toggle(bool value, string text, params GUILayoutOption[] options) =>
        EngineHost.Clicked(Control(text, options)) ? !value : EngineHost.Value(out var v) ? bool.Parse(v) : value;
    public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, text, options);
    public static string TextField(string text, params GUILayoutOption[] options) => EngineHost.Value(out var v) ? v : Control(text, options);
    public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => TextField(text, options);
    public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
    {
        GUI.Place(100, 20, options);
        return EngineHost.Value(out var v) ? Mathf.Clamp(EngineHost.ParseFloat(v), Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue)) : value;
    }
    public static void Space(float pixels) => GUI.Place(pixels, pixels, null);
    /// <summary>
    /// Empty here; in Unity it inserts space that takes up the leftover room.
    /// </summary>
    public static void FlexibleSpace() { }
    /// <summary>
    /// The options are ignored here, while Unity applies them to the group.
    /// </summary>
    public static void BeginHorizontal(params GUILayoutOption[] options) => GUI.Push('H', GUI.Place(0, 0, null));
    public static void EndHorizontal() => GUI.Pop('H');
    public static void BeginVertical(params GUILayoutOption[] options) => GUI.Push('V', GUI.Place(0, 0, null));
    public static void EndVertical() => GUI.Pop('V');
    public static void BeginArea(Rect screenRect) => GUI.Push('A', screenRect);
    public static void EndArea() => GUI.Pop('A');
    public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
    {
        // The view neither clips nor scrolls, and the given position comes back unchanged, while
        // Unity changes it as the user scrolls.
        GUI.Push('S', GUI.Place(0, 0, null));
        return scrollPosition;
    }
    public static void EndScrollView() => GUI.Pop('S');
}

public static class GUILayoutUtility
{
    public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => GUI.Place(width, height, options);
}
