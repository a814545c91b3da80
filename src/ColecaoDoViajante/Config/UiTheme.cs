/*
 * Holds the settings window's colours and its text and control styles, which stay null until
 * Ensure fills them, so Ensure has to run inside OnGUI before any style is read. Text builds every
 * style, either blank or copied from the current GUI.skin control style. DrawPanel and
 * ButtonColored each change one GUI colour for a single draw and then put the previous value back,
 * so later controls keep their own colours.
 */
using UnityEngine;

namespace ColecaoDoViajante.Config
{
    /// <summary>
    /// Styles and colours of the settings window. Ensure builds the styles once, on the first
    /// draw, because GUIStyle may only be created inside OnGUI.
    /// </summary>
    internal static class UiTheme
    {
        internal static readonly Color AccentBg = new Color(0.85f, 0.62f, 0.25f);
        internal static readonly Color FieldBg = new Color(0.22f, 0.22f, 0.25f);
        internal static readonly Color Row = new Color(0.30f, 0.30f, 0.34f);
        internal static readonly Color ErrorBg = new Color(0.75f, 0.2f, 0.2f);
        private static readonly Color PanelBg = new Color(0.08f, 0.08f, 0.10f, 0.96f);

        internal static GUIStyle Header;
        internal static GUIStyle SubHeader;
        internal static GUIStyle Label;
        internal static GUIStyle Desc;
        internal static GUIStyle DimLabel;
        internal static GUIStyle Section;
        internal static GUIStyle TextField;
        internal static GUIStyle Toggle;
        internal static GUIStyle PluginButton;

        internal static void Ensure()
        {
            // Header works as the built flag, so the first call builds the whole set and every
            // later call returns at once.
            if (Header != null) return;
            Header = Text(18, FontStyle.Bold, new Color(0.95f, 0.85f, 0.6f));
            SubHeader = Text(12, FontStyle.Normal, new Color(0.7f, 0.7f, 0.7f));
            Label = Text(13, FontStyle.Normal, Color.white);
            Desc = Text(11, FontStyle.Italic, new Color(0.75f, 0.75f, 0.75f));
            // Only the description style wraps, so long descriptions break onto more lines instead
            // of running past the window edge.
            Desc.wordWrap = true;
            DimLabel = Text(12, FontStyle.Normal, new Color(0.6f, 0.6f, 0.6f));
            Section = Text(14, FontStyle.Bold, new Color(0.9f, 0.75f, 0.45f));
            // The three control styles copy GUI.skin, which is only readable inside OnGUI. Text
            // changes only their size, font style and normal-state text colour, so hover, active
            // and focused states keep the skin's colours.
            TextField = Text(13, FontStyle.Normal, Color.white, GUI.skin.textField);
            Toggle = Text(13, FontStyle.Normal, Color.white, GUI.skin.toggle);
            PluginButton = Text(14, FontStyle.Bold, Color.white, GUI.skin.button);
            // Sets left alignment here, in place of the centred text that the default skin gives
            // buttons.
            PluginButton.alignment = TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// Controls start from the skin's style, so they keep the box that GUI.backgroundColor tints.
        /// </summary>
        private static GUIStyle Text(int size, FontStyle fontStyle, Color color, GUIStyle skin = null)
        {
            // The GUIStyle copy constructor duplicates the skin style, so the size and colour
            // changes below leave GUI.skin itself untouched.
            var style = skin == null ? new GUIStyle() : new GUIStyle(skin);
            style.fontSize = size;
            style.fontStyle = fontStyle;
            style.normal.textColor = color;
            return style;
        }

        /// <summary>
        /// Draws the dark window background and restores GUI.color afterwards.
        /// </summary>
        internal static void DrawPanel(Rect rect)
        {
            var previous = GUI.color;
            GUI.color = PanelBg;
            // The white texture is tinted by GUI.color, so the panel takes PanelBg's dark colour
            // and its 0.96 alpha, which lets a little of the scene show through.
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = previous;
        }

        /// <summary>
        /// Tints only this button's box and returns true only in the event where it was clicked.
        /// Restoring the previous background colour keeps the tint off every control drawn after
        /// it.
        /// </summary>
        internal static bool ButtonColored(string text, Color color, params GUILayoutOption[] options)
        {
            var previous = GUI.backgroundColor;
            GUI.backgroundColor = color;
            var clicked = GUILayout.Button(text, options);
            GUI.backgroundColor = previous;
            return clicked;
        }
    }
}
