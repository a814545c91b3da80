/*
 * Draws a centred IMGUI window that lists configuration entries grouped by a ConfigScanner. The
 * group whose Guid is "Modulos" appears on the first tab, and every other group appears on the
 * second tab as a collapsible section. Showing the window frees the cursor through CursorUnlocker
 * and rescans the groups. While the window is open, it rescans on Repaint events: first two
 * seconds after opening, then every three seconds. Clicks that change the layout, such as a tab
 * switch or a foldout toggle, are queued and applied at the start of the next Repaint event. Value
 * edits are written only outside Repaint events, so Layout and Repaint in one frame see the same
 * controls. Each entry gets a control chosen by its setting type, with custom rows for the mission
 * timer recovery entries and the ghost colour entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;
using ColecaoDoViajante.Modules.WindAltarGhosts;
using ColecaoDoViajante.Modules.QuestRecovery;

namespace ColecaoDoViajante.Config
{
    public sealed class ConfigUI
    {
        private readonly ConfigScanner _scanner;
        /// <summary>
        /// When true, setting types with no dedicated control are edited as their serialized text;
        /// when false, only the type name is shown.
        /// </summary>
        private readonly ConfigEntry<bool> _showUnsupportedAsText;
        /// <summary>
        /// When true, section names, keys and descriptions pass through ConfigTranslator before
        /// being shown or searched.
        /// </summary>
        private readonly ConfigEntry<bool> _translateLabels;

        private Vector2 _scroll;
        /// <summary>
        /// Shown under the tabs until a successful Refresh sets it back to null. A draw failure, a
        /// failed reset or an invalid serialized value also writes here.
        /// </summary>
        private string _lastError;
        /// <summary>
        /// Holds the last message returned by a quest recovery button and stays until another such
        /// click replaces it.
        /// </summary>
        private string _notice;
        /// <summary>
        /// Measured in Time.unscaledTime seconds, so automatic rescans keep running when the game's
        /// time scale is zero.
        /// </summary>
        private float _nextRefreshAt;
        private bool _visible;

        public bool Visible
        {
            get => _visible;
            set
            {
                // Setting the same value again is ignored, so re-showing an open window neither
                // rescans nor touches the cursor.
                if (_visible == value) return;
                _visible = value;
                CursorUnlocker.ForceUnlock = value;
                if (value)
                {
                    Refresh();
                    // Refresh has just run, so the first automatic rescan waits two seconds
                    // instead of the usual three.
                    _nextRefreshAt = Time.unscaledTime + 2f;
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by each successful Scan. If a scan throws, the previous list stays
        /// on screen.
        /// </summary>
        private List<PluginConfigGroup> _groups = new List<PluginConfigGroup>();
        /// <summary>
        /// Keyed by group Guid. A group with no entry here follows the default: it is open only
        /// while the search text is non-empty.
        /// </summary>
        private readonly Dictionary<string, bool> _foldouts = new Dictionary<string, bool>();
        private string _filter = string.Empty;
        /// <summary>
        /// Set when a group header is clicked and consumed on the next Repaint event, so the
        /// group's rows do not appear or vanish between Layout and Repaint of one frame.
        /// </summary>
        private string _pendingToggleGuid;

        private int _tab;
        /// <summary>
        /// -1 means no tab switch is waiting.
        /// </summary>
        private int _pendingTab = -1;

        public ConfigUI(ConfigScanner scanner, ConfigEntry<bool> showUnsupportedAsText, ConfigEntry<bool> translateLabels)
        {
            _scanner = scanner;
            _showUnsupportedAsText = showUnsupportedAsText;
            _translateLabels = translateLabels;
        }

        /// <summary>
        /// Any exception from drawing is kept in _lastError rather than escaping. The scroll view
        /// and area may have been left open, so each is closed in its own try, because the failure
        /// may have happened before the matching Begin call.
        /// </summary>
        public void Draw()
        {
            try { DrawInternal(); }
            catch (Exception ex)
            {
                _lastError = "UI: " + ex.Message;
                try { GUILayout.EndScrollView(); } catch { }
                try { GUILayout.EndArea(); } catch { }
            }
        }

        private void DrawInternal()
        {
            UiTheme.Ensure();

            // The tab switch waits for Repaint because GUILayout needs the same controls in the
            // Layout and Repaint passes of a frame. The scroll position is reset so the new tab
            // starts at the top.
            if (Event.current.type == EventType.Repaint && _pendingTab >= 0)
            {
                _tab = _pendingTab;
                _pendingTab = -1;
                _scroll = Vector2.zero;
            }

            if (!string.IsNullOrEmpty(_pendingToggleGuid) && Event.current.type == EventType.Repaint)
            {
                var guid = _pendingToggleGuid;
                _pendingToggleGuid = null;
                // With no stored state, the current state is the default shown on screen. For
                // example, with search text "cor" a group is shown open, so cur is true, and the
                // click stores false and closes it.
                if (!_foldouts.TryGetValue(guid, out var cur)) cur = !string.IsNullOrWhiteSpace(_filter);
                _foldouts[guid] = !cur;
            }

            // Automatic rescans happen only on Repaint events, at most once every three seconds.
            if (Event.current.type == EventType.Repaint && Time.unscaledTime >= _nextRefreshAt)
            {
                Refresh();
                _nextRefreshAt = Time.unscaledTime + 3f;
            }

            // The window is at most 820 by 620 and keeps an 18-pixel margin on each side of
            // smaller screens. On 1280 by 720 it is 820 by 620 at x 230, y 50.
            float w = Mathf.Min(820f, Screen.width - 36f);
            float h = Mathf.Min(620f, Screen.height - 36f);
            var rect = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);

            UiTheme.DrawPanel(rect);

            GUILayout.BeginArea(new Rect(rect.x + 12f, rect.y + 10f, rect.width - 24f, rect.height - 20f));

            GUILayout.BeginHorizontal();
            GUILayout.Label("Colecao do Viajante - Configs", UiTheme.Header);
            GUILayout.FlexibleSpace();
            GUILayout.Label("F5 fecha | mouse livre", UiTheme.SubHeader);
            GUILayout.EndHorizontal();

            GUILayout.Space(6f);

            GUILayout.BeginHorizontal();
            if (UiTheme.ButtonColored("Atualizar", UiTheme.AccentBg, GUILayout.Width(100f), GUILayout.Height(26f))) Refresh();
            if (UiTheme.ButtonColored("Fechar", UiTheme.AccentBg, GUILayout.Width(80f), GUILayout.Height(26f))) Visible = false;
            GUILayout.Space(10f);
            GUILayout.Label("Buscar", UiTheme.Label, GUILayout.Width(50f));
            var prevBg = GUI.backgroundColor;
            GUI.backgroundColor = UiTheme.FieldBg;
            var filter = GUILayout.TextField(_filter ?? string.Empty, UiTheme.TextField, GUILayout.MinWidth(160f));
            GUI.backgroundColor = prevBg;
            // The field's text is stored only outside Repaint, matching how value edits are
            // handled elsewhere in the window.
            if (Event.current.type != EventType.Repaint) _filter = filter;
            if (UiTheme.ButtonColored("X", UiTheme.AccentBg, GUILayout.Width(26f), GUILayout.Height(26f))) _filter = string.Empty;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.Space(8f);

            GUILayout.BeginHorizontal();
            // The tab buttons only queue the switch; _tab changes at the next Repaint.
            if (UiTheme.ButtonColored("Modulos", _tab == 0 ? UiTheme.AccentBg : UiTheme.Row, GUILayout.Height(30f))) _pendingTab = 0;
            if (UiTheme.ButtonColored("Configuracoes", _tab == 1 ? UiTheme.AccentBg : UiTheme.Row, GUILayout.Height(30f))) _pendingTab = 1;
            GUILayout.EndHorizontal();

            GUILayout.Label(_tab == 0
                ? "Ative ou desative os modulos. As alteracoes entram em vigor ao reiniciar o jogo."
                : "Abra o modulo desejado. As teclas dos slots ficam no menu do jogo > Teclado > Quick Slots.",
                UiTheme.Desc);

            if (!string.IsNullOrEmpty(_lastError))
            {
                GUILayout.Space(4f);
                var prev = GUI.backgroundColor;
                GUI.backgroundColor = UiTheme.ErrorBg;
                GUILayout.Label(_lastError, UiTheme.DimLabel);
                GUI.backgroundColor = prev;
            }

            if (!string.IsNullOrEmpty(_notice))
            {
                GUILayout.Space(4f);
                GUILayout.Label(_notice, UiTheme.Desc);
            }

            GUILayout.Space(8f);

            _scroll = GUILayout.BeginScrollView(_scroll, false, true);

            var filterText = (_filter ?? string.Empty).Trim();
            var anyVisible = false;
            foreach (var group in _groups)
            {
                bool isModules = group.Guid == "Modulos";
                // Only the "Modulos" group shows on tab 0, and only the other groups show on tab
                // 1.
                if ((_tab == 0) != isModules) continue;

                var filtered = FilterEntries(group.Entries, filterText, group.PluginName);
                // Groups with no matching entries are hidden. The "Destruir item" group is the
                // exception while there is no search text, because it carries its own explanatory
                // label even with no entries.
                if (filtered.Count == 0 && (group.Guid != "Destruir item" || !string.IsNullOrEmpty(filterText))) continue;
                anyVisible = true;

                // The modules tab lists entries flat, with no foldout header or section titles.
                if (_tab == 0)
                {
                    foreach (var entry in filtered) DrawEntry(entry);
                    continue;
                }

                if (!_foldouts.TryGetValue(group.Guid, out var open))
                    open = !string.IsNullOrEmpty(filterText);

                var title = (open ? "[-] " : "[+] ") + group.PluginName + " (" + filtered.Count + ")";
                var prevButtonBg = GUI.backgroundColor;
                GUI.backgroundColor = open ? UiTheme.AccentBg : UiTheme.Row;
                var toggled = GUILayout.Button(title, UiTheme.PluginButton, GUILayout.Height(28f));
                if (toggled)
                {
                    _pendingToggleGuid = group.Guid;
                }
                GUI.backgroundColor = prevButtonBg;

                if (!open) continue;

                GUILayout.Space(2f);
                if (group.Guid == "Destruir item")
                    GUILayout.Label("A opcao aparece no menu do item e sempre pede confirmacao. Nao ha ajustes adicionais.", UiTheme.Desc);
                // A section title is drawn each time the translated section differs from the
                // previous entry's. Only consecutive entries of one section therefore share a
                // title.
                string lastSection = null;
                foreach (var entry in filtered)
                {
                    var sec = T(entry.Definition.Section, true);
                    if (lastSection != sec)
                    {
                        lastSection = sec;
                        GUILayout.Space(4f);
                        GUILayout.Label("  " + sec, UiTheme.Section);
                    }

                    DrawEntry(entry);
                }
                GUILayout.Space(8f);
            }

            if (!anyVisible)
                GUILayout.Label("Nenhuma configuracao para este filtro.", UiTheme.DimLabel);

            GUILayout.EndScrollView();

            GUILayout.EndArea();
        }

        /// <summary>
        /// Returns the given list itself when the filter is empty. Otherwise it does a
        /// case-insensitive substring match against a text joining the plugin name with the raw and
        /// translated section, key and description. For example, "azul" keeps the key "Cor RGBA -
        /// Azul".
        /// </summary>
        private List<ConfigEntryBase> FilterEntries(List<ConfigEntryBase> entries, string filter, string pluginName)
        {
            if (string.IsNullOrEmpty(filter)) return entries;

            var result = new List<ConfigEntryBase>();
            foreach (var entry in entries)
            {
                var hay = pluginName + " " + entry.Definition.Section + " " + entry.Definition.Key + " "
                          + (entry.Description?.Description ?? string.Empty) + " "
                          + T(entry.Definition.Section, true) + " " + T(entry.Definition.Key, false) + " "
                          + Td(entry.Description?.Description);
                if (hay.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0) result.Add(entry);
            }

            return result;
        }

        /// <summary>
        /// Rescans all plugin configs. On success it clears the last error; on failure it keeps the
        /// old groups and reports the message.
        /// </summary>
        private void Refresh()
        {
            try
            {
                _groups = _scanner.Scan();
                _lastError = null;
            }
            catch (Exception ex)
            {
                _lastError = "Erro ao ler configs: " + ex.Message;
            }
        }

        private void DrawEntry(ConfigEntryBase entry)
        {
            // The two custom row types are checked before the generic row, so their entries never
            // get a value control or a "Padrao" button.
            if (IsMissionTimerRecovery(entry))
            {
                DrawMissionTimerRecovery(entry);
                return;
            }

            if (IsGhostColorEntry(entry))
            {
                // The four ghost colour entries share one slider block. The block is drawn only at
                // the "Azul" entry, so it appears where that entry sits, and the other three
                // entries draw nothing.
                if (entry.Definition.Key == "Cor RGBA - Azul") DrawGhostColorSliders();
                return;
            }

            GUILayout.BeginHorizontal();
            GUILayout.Space(12f);
            GUILayout.Label(T(entry.Definition.Key, false), UiTheme.Label, GUILayout.Width(240f), GUILayout.MinHeight(22f));

            // A failure inside one value control replaces only that control with the error text;
            // the rest of the row and the list still draw.
            try { DrawValue(entry); }
            catch (Exception ex) { GUILayout.Label("erro: " + ex.Message, UiTheme.DimLabel); }

            if (UiTheme.ButtonColored("Padrao", UiTheme.AccentBg, GUILayout.Width(64f), GUILayout.Height(22f)))
            {
                // Resets the entry by writing its DefaultValue back through BoxedValue.
                try { entry.BoxedValue = entry.DefaultValue; }
                catch (Exception ex) { _lastError = "Falha ao redefinir: " + ex.Message; }
            }

            GUILayout.EndHorizontal();

            if (entry.Description != null && !string.IsNullOrEmpty(entry.Description.Description))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(24f);
                GUILayout.Label(Td(entry.Description.Description), UiTheme.Desc);
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Matches exactly two keys in section "Missoes". These entries are shown as action buttons
        /// rather than as editable values.
        /// </summary>
        private static bool IsMissionTimerRecovery(ConfigEntryBase entry)
        {
            return entry.Definition.Section == "Missoes" &&
                   (entry.Definition.Key == "Restaurar todos os prazos de missoes ativas" ||
                    entry.Definition.Key == "Corrigir penalidade: Ferrugem e vinganca");
        }

        private void DrawMissionTimerRecovery(ConfigEntryBase entry)
        {
            bool rust = entry.Definition.Key == "Corrigir penalidade: Ferrugem e vinganca";

            GUILayout.BeginHorizontal();
            GUILayout.Space(12f);
            GUILayout.Label(rust ? "Ferrugem e vinganca" : "Prazos de missoes ativas", UiTheme.Label, GUILayout.Width(240f), GUILayout.MinHeight(22f));
            // The recovery action runs only outside Repaint, and whatever text it returns becomes
            // the notice shown above the list.
            if (UiTheme.ButtonColored(rust ? "Corrigir penalidade" : "Restaurar todos", UiTheme.AccentBg, GUILayout.Width(150f), GUILayout.Height(24f)) && Event.current.type != EventType.Repaint)
                _notice = rust ? QuestRecoveryModule.RestoreRustAndVengeanceAfterExpiry() : QuestRecoveryModule.RestoreAllActiveMissionTimers();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(24f);
            GUILayout.Label(entry.Description.Description, UiTheme.Desc);
            GUILayout.EndHorizontal();

            if (rust)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(24f);
                // The status line is queried on every draw while the rust entry is visible.
                GUILayout.Label(QuestRecoveryModule.GetRustAndVengeanceStatus(), UiTheme.DimLabel);
                GUILayout.EndHorizontal();
            }
        }

        private static bool IsGhostColorEntry(ConfigEntryBase entry)
        {
            return entry.Definition.Section == "Fantasmas dos altares do vento" &&
                   entry.Definition.Key.StartsWith("Cor RGBA - ", StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads and writes the colour through WindAltarGhostsModule rather than through the config
        /// entries. "Original" sets white, which is 1 on all four channels.
        /// </summary>
        private static void DrawGhostColorSliders()
        {
            var color = WindAltarGhostsModule.ColorMultiplier;
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.Space(12f);
            GUILayout.Label("Cor do fantasma (ARGB)", UiTheme.Label, GUILayout.Width(240f), GUILayout.MinHeight(22f));
            DrawGhostColorPreview(color);
            if (UiTheme.ButtonColored("Original", UiTheme.AccentBg, GUILayout.Width(72f), GUILayout.Height(22f))) WindAltarGhostsModule.SetColor(Color.white);
            GUILayout.EndHorizontal();

            float alpha = DrawArgbChannel("A - Transparencia", color.a);
            float red = DrawArgbChannel("R - Vermelho", color.r);
            float green = DrawArgbChannel("G - Verde", color.g);
            float blue = DrawArgbChannel("B - Azul", color.b);
            var next = new Color(red, green, blue, alpha);
            // Color takes red, green, blue, alpha in that order, although the sliders are drawn
            // alpha first to match the ARGB label.
            if (next != color && Event.current.type != EventType.Repaint) WindAltarGhostsModule.SetColor(next);

            GUILayout.BeginHorizontal();
            GUILayout.Space(24f);
            GUILayout.Label("A cor vale para os proximos fantasmas invocados.", UiTheme.Desc);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// The slider works in 0 to 1, and the label beside it shows the 0 to 255 byte value. For
        /// example, 0.5 gives 127.5, which RoundToInt turns into 128.
        /// </summary>
        private static float DrawArgbChannel(string label, float value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(24f);
            GUILayout.Label(label, UiTheme.Label, GUILayout.Width(150f));
            float result = GUILayout.HorizontalSlider(value, 0f, 1f, GUILayout.Width(180f));
            GUILayout.Label(Mathf.RoundToInt(result * 255f).ToString(CultureInfo.InvariantCulture), UiTheme.DimLabel, GUILayout.Width(38f));
            GUILayout.EndHorizontal();
            return result;
        }

        /// <summary>
        /// Draws a checkerboard of 8-pixel cells under the colour so that transparency is visible.
        /// A cell whose column plus row is even is dark. GUI.color is reset to white afterwards so
        /// later controls are not tinted.
        /// </summary>
        private static void DrawGhostColorPreview(Color color)
        {
            var rect = GUILayoutUtility.GetRect(64f, 22f, GUILayout.Width(64f), GUILayout.Height(22f));
            const float cell = 8f;
            for (float y = rect.yMin; y < rect.yMax; y += cell)
                for (float x = rect.xMin; x < rect.xMax; x += cell)
                {
                    GUI.color = (((int)((x - rect.xMin) / cell) + (int)((y - rect.yMin) / cell)) & 1) == 0
                        ? new Color(0.18f, 0.18f, 0.18f) : new Color(0.72f, 0.72f, 0.72f);
                    GUI.DrawTexture(new Rect(x, y, cell, cell), Texture2D.whiteTexture);
                }
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = Color.white;
        }

        /// <summary>
        /// Picks a control by the entry's setting type. The checks run in order: bool, int, float,
        /// double, string, enum, then the fallback.
        /// </summary>
        private void DrawValue(ConfigEntryBase entry)
        {
            var type = entry.SettingType;

            if (type == typeof(bool))
            {
                var cur = (bool)entry.BoxedValue;
                var next = GUILayout.Toggle(cur, cur ? "Ligado" : "Desligado", UiTheme.Toggle);
                if (next != cur && Event.current.type != EventType.Repaint) entry.BoxedValue = next;
                return;
            }

            if (type == typeof(int))
            {
                DrawParsable(Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture), s =>
                {
                    // Text that does not parse is dropped. The field is rebuilt from the stored
                    // value next frame, so typing "12a" over 12 leaves 12.
                    if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
                        entry.BoxedValue = parsed;
                });
                return;
            }

            if (type == typeof(float))
            {
                // A float with an AcceptableValueRange gets a slider over that range; any other
                // float falls through to a text field.
                var range = entry.Description.AcceptableValues as AcceptableValueRange<float>;
                if (range != null)
                {
                    var current = Convert.ToSingle(entry.BoxedValue, CultureInfo.InvariantCulture);
                    var next = GUILayout.HorizontalSlider(current, range.MinValue, range.MaxValue, GUILayout.Width(150f));
                    GUILayout.Label(next.ToString("0.##", CultureInfo.InvariantCulture), UiTheme.DimLabel, GUILayout.Width(54f));
                    // Mathf.Approximately keeps tiny float differences from the slider round trip
                    // from being written back as changes.
                    if (!Mathf.Approximately(next, current) && Event.current.type != EventType.Repaint)
                        entry.BoxedValue = next;
                    return;
                }

                DrawParsable(Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture), s =>
                {
                    if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                        entry.BoxedValue = parsed;
                });
                return;
            }

            if (type == typeof(double))
            {
                DrawParsable(Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture), s =>
                {
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                        entry.BoxedValue = parsed;
                });
                return;
            }

            if (type == typeof(string))
            {
                var current = (string)entry.BoxedValue ?? string.Empty;
                var prevBg = GUI.backgroundColor;
                GUI.backgroundColor = UiTheme.FieldBg;
                var next = GUILayout.TextField(current, UiTheme.TextField);
                GUI.backgroundColor = prevBg;
                if (next != current && Event.current.type != EventType.Repaint)
                    entry.BoxedValue = next;
                return;
            }

            if (type.IsEnum)
            {
                DrawEnum(entry);
                return;
            }

            if (_showUnsupportedAsText.Value)
            {
                // A null serialized value is shown as an empty field.
                var serialized = entry.GetSerializedValue() ?? string.Empty;
                var prevBg = GUI.backgroundColor;
                GUI.backgroundColor = UiTheme.FieldBg;
                var next = GUILayout.TextField(serialized, UiTheme.TextField);
                GUI.backgroundColor = prevBg;
                if (next != serialized && Event.current.type != EventType.Repaint)
                {
                    try { entry.SetSerializedValue(next); }
                    catch (Exception ex) { _lastError = "Valor invalido: " + ex.Message; }
                }
            }
            else
            {
                GUILayout.Label("(" + type.Name + ")", UiTheme.DimLabel);
            }
        }

        /// <summary>
        /// Calls apply only when the text changed and the event is not Repaint. Whether the value
        /// is stored is left to apply's own parsing.
        /// </summary>
        private static void DrawParsable(string current, Action<string> apply)
        {
            var prevBg = GUI.backgroundColor;
            GUI.backgroundColor = UiTheme.FieldBg;
            var next = GUILayout.TextField(current ?? string.Empty, UiTheme.TextField);
            GUI.backgroundColor = prevBg;
            if (next != current && Event.current.type != EventType.Repaint) apply(next);
        }

        /// <summary>
        /// Steps through the enum's names with wrap-around: with three names, "&lt;" on the first
        /// goes to the last. A stored value that matches no single name shows the first name and is
        /// kept until a click. An enum with no members throws at names[0], and DrawEntry shows that
        /// message in place of the control.
        /// </summary>
        private static void DrawEnum(ConfigEntryBase entry)
        {
            var type = entry.SettingType;
            var names = Enum.GetNames(type);
            var current = Convert.ToString(entry.BoxedValue);
            var idx = Array.IndexOf(names, current);
            if (idx < 0) idx = 0;
            var shown = idx;

            if (UiTheme.ButtonColored("<", UiTheme.AccentBg, GUILayout.Width(26f), GUILayout.Height(22f)))
            {
                if (Event.current.type != EventType.Repaint) idx = (idx - 1 + names.Length) % names.Length;
            }

            GUILayout.Label(ConfigTranslator.EnumName(names[idx]), UiTheme.Label, GUILayout.Width(150f));

            if (UiTheme.ButtonColored(">", UiTheme.AccentBg, GUILayout.Width(26f), GUILayout.Height(22f)))
            {
                if (Event.current.type != EventType.Repaint) idx = (idx + 1) % names.Length;
            }

            // shown holds the index the row started with, so the entry is written only when a
            // button moved the index.
            if (idx != shown && Event.current.type != EventType.Repaint)
                entry.BoxedValue = Enum.Parse(type, names[idx]);
        }

        /// <summary>
        /// Sections and keys use separate ConfigTranslator lookups. With translation off, or for
        /// null or empty input, the text is returned unchanged.
        /// </summary>
        private string T(string value, bool isSection) => _translateLabels.Value && !string.IsNullOrEmpty(value) ? (isSection ? ConfigTranslator.Section(value) : ConfigTranslator.Key(value)) : value;
        private string Td(string value) => _translateLabels.Value && !string.IsNullOrEmpty(value) ? ConfigTranslator.Description(value) : value;
    }
}
