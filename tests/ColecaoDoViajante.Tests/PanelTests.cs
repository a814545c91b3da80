/*
 * Tests the F5 configuration panel through its screen text: opening and closing, collapsed groups
 * with a setting count, edits written to the plugin's cfg file, rejected text, the cursor while
 * the panel is open, the Buscar filter, groups for other plugins that appear only after Atualizar,
 * label translation, enum stepping and Padrao. The two BepInPlugin classes supply other plugins'
 * settings to list. Click and Set run a frame after each action so that the screen text shows its
 * effect.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    /// <summary>
    /// Three names, 0 to 2, so (Side)3 below names none of them.
    /// </summary>
    public enum Side { Left, Center, Right }

    [BepInPlugin("com.sinai.combathud", "CombatHUD", "1.0")]
    public class FakeCombatHud : BaseUnityPlugin
    {
        public static ConfigEntry<Side> Position;
        /// <summary>
        /// Kept static so the test can set the value directly.
        /// </summary>
        void Awake() => Position = Config.Bind("Damage Labels", "Position", Side.Left, "Show enemy damage");
    }

    [BepInPlugin("com.sinai.moremapdetails", "MoreMapDetails", "1.0")]
    public class FakeMapDetails : BaseUnityPlugin
    {
        void Awake() => Config.Bind("Map Settings", "Show map markers for Enemies", true, "");
    }

    public class PanelTests : PluginTest
    {
        const string Title = "Colecao do Viajante - Configs";
        static IReadOnlyList<string> Screen => EngineHost.ScreenText;
        static void Click(string text) { EngineHost.ClickButton(text); EngineHost.RunFrame(); }
        static void Set(string label, string value) { EngineHost.SetControlValue(label, value); EngineHost.RunFrame(); }

        [Fact]
        public void F5OpensThePanelWhereAPlayerChangesASetting()
        {
            Load();
            Assert.DoesNotContain(Title, Screen);
            OpenPanel();
            Assert.Contains(Title, Screen);
            Assert.Contains("Viagem Soroboreana sem limites", Screen);

            Click("Configuracoes");
            // The number in brackets counts the group's settings; while the group is collapsed,
            // its settings are not listed.
            Assert.Contains("[+] Ressurgimento de areas (2)", Screen);
            Assert.DoesNotContain("Horas entre ressurgimentos", Screen);
            Click("[+] Ressurgimento de areas (2)");
            Assert.Contains("72", Screen);

            Set("Horas entre ressurgimentos", "100");
            Assert.Contains("100", Screen);
            // The change reaches the cfg file at once.
            Assert.Contains("Horas entre ressurgimentos = 100", File.ReadAllText(Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg")));
            Set("Horas entre ressurgimentos", "cem");
            // Text that is not a number leaves 100 in place.
            Assert.Contains("100", Screen);

            EngineHost.PressKey(KeyCode.F5);
            EngineHost.RunFrame();
            Assert.DoesNotContain(Title, Screen);
        }

        [Fact]
        public void WhileOpenTheCursorIsFreeAndEscapeOrFecharGiveTheGamesCursorBack()
        {
            Load();
            OpenPanel();
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // Even right after the game locks and hides the cursor, it reads as free and visible
            // while the panel is open.
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);

            EngineHost.PressKey(KeyCode.Escape);
            EngineHost.RunFrame();
            Assert.DoesNotContain(Title, Screen);
            // Closing gives back the lock and visibility the game last set.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);

            OpenPanel();
            Assert.True(Cursor.visible);
            Click("Fechar");
            Assert.DoesNotContain(Title, Screen);
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void BuscarMatchesRawAndTranslatedTextAndXClearsIt()
        {
            Load();
            OpenPanel();
            // The raw key name matches as well as the shown label.
            Set("Buscar", "RessurgimentoDeAreas");
            Assert.Contains("Ressurgimento de areas", Screen);
            Assert.DoesNotContain("Destruir item", Screen);

            // Lower-case text matches the label, so the filter ignores case.
            Set("Buscar", "viagem soroboreana");
            Assert.Contains("Viagem Soroboreana sem limites", Screen);
            Assert.DoesNotContain("Ressurgimento de areas", Screen);

            Set("Buscar", "nada disso");
            Assert.Contains("Nenhuma configuracao para este filtro.", Screen);

            Click("X");
            Assert.Contains("Destruir item", Screen);
            Assert.DoesNotContain("Nenhuma configuracao para este filtro.", Screen);
        }

        [Fact]
        public void CompanionGroupsComeWithAtualizarAndTheirLabelsFollowTraduzirRotulos()
        {
            Load();
            OpenPanel();
            Click("Configuracoes");
            Chainloader.LoadPlugins(typeof(FakeCombatHud), typeof(FakeMapDetails));
            EngineHost.RunFrame();
            // A plugin loaded after the panel opened has no group until Atualizar.
            Assert.DoesNotContain("[+] HUD de combate (1)", Screen);

            Click("Atualizar");
            Assert.Contains("[+] Detalhes do mapa (1)", Screen);
            Click("[+] HUD de combate (1)");
            Assert.Contains("  Dano Labels", Screen);
            Assert.Contains("Posicao", Screen);
            // Labels are translated word by word and unknown words are kept: Damage Labels becomes
            // Dano Labels, and Show enemy damage becomes Mostrar inimigo dano.
            Assert.Contains("Mostrar inimigo dano", Screen);

            // A value that matches no name shows the first name and stays until a click.
            FakeCombatHud.Position.Value = (Side)3;
            EngineHost.RunFrame();
            Assert.Equal((Side)3, FakeCombatHud.Position.Value);
            // Enum steps wrap around both ways.
            Assert.Contains("Esquerda", Screen);
            // Stepping back from the shown first name, Esquerda, wraps to the last, Direita, and >
            // wraps forward to the first again.
            Click("<");
            Assert.Contains("Direita", Screen);
            Click(">");
            Assert.Contains("Esquerda", Screen);

            Click("[+] Painel F5 (3)");
            Set("Traduzir Rotulos", "false");
            Assert.Contains("  Damage Labels", Screen);
            Assert.Contains("Position", Screen);
            Assert.Contains("Show enemy damage", Screen);
            // With translation off, the other plugin's labels show as written, and this plugin's
            // own setting shows its raw key.
            Assert.Contains("TraduzirRotulos", Screen);
        }

        [Fact]
        public void RejectedTextIsReportedAndPadraoRestoresTheDefault()
        {
            Load();
            OpenPanel();
            Click("Configuracoes");
            Set("Buscar", "TeclaAbrirFechar");
            Set("Tecla Abrir Fechar", "TeclaNenhuma");
            // An unknown key name is reported with this prefix, and F5 stays.
            Assert.Contains(Screen, l => l.StartsWith("Valor invalido: "));
            Assert.Contains("F5", Screen);

            Set("Tecla Abrir Fechar", "F6");
            Assert.Contains("F6", Screen);
            Click("Padrao");
            // Padrao puts back the default key, F5.
            Assert.Contains("F5", Screen);
            Assert.DoesNotContain("F6", Screen);
        }
    }
}
