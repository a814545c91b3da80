// Stand-in for UnityEngine's GUISkin, the default styles of the IMGUI controls (the engine is not available here).
namespace UnityEngine;

public sealed class GUISkin
{
    public GUIStyle label = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle(), textField = new GUIStyle();
}

public static partial class GUI
{
    public static GUISkin skin { get; } = new GUISkin();
}

public partial class GUIStyle
{
    public GUIStyle(GUIStyle other)
    {
        fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
        normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
    }

    static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
}
