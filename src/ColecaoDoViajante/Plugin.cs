/*
 * Entry point that binds the per-module enable switches and the general settings, creates one
 * Harmony instance and hands it to each module's Init, then drives the config panel and per-frame
 * module hooks from Unity's Update and OnGUI. The enable flags are read once in Awake, which is
 * why their descriptions ask for a restart. OnDestroy shuts down the host stash and raid modules
 * and removes every patch made under the plugin GUID.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ColecaoDoViajante.Config;
using ColecaoDoViajante.Modules.AreaRespawn;
using ColecaoDoViajante.Modules.DestroyItem;
using ColecaoDoViajante.Modules.EnchantingVisualizer;
using ColecaoDoViajante.Modules.EnchantmentScrolls;
using ColecaoDoViajante.Modules.ExtraQuickSlots;
using ColecaoDoViajante.Modules.HostStash;
using ColecaoDoViajante.Modules.QuestItemGuide;
using ColecaoDoViajante.Modules.QuestRecovery;
using ColecaoDoViajante.Modules.RaidMode;
using ColecaoDoViajante.Modules.SharedPing;
using ColecaoDoViajante.Modules.SoroboreanTravel;
using ColecaoDoViajante.Modules.WindAltarGhosts;
using HarmonyLib;
using UnityEngine;

namespace ColecaoDoViajante
{
    /// <summary>
    /// The hard dependency makes BepInEx refuse to load this plugin when SideLoader is absent.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.sinai.SideLoader", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also names the Harmony instance, so UnpatchSelf in OnDestroy removes only
        /// patches made under it.
        /// </summary>
        public const string PluginGuid = "com.colecaodoviajante.core";
        public const string PluginName = "Colecao do Viajante";
        public const string PluginVersion = "0.39.29";

        ConfigEntry<KeyboardShortcut> _toggleKey;
        ConfigEntry<bool> _enableDestroyItem;
        ConfigEntry<bool> _enableHostStash;
        ConfigEntry<bool> _enableExtraQuickSlots;
        ConfigEntry<bool> _enableRaidMode;
        ConfigEntry<bool> _enableSoroboreanTravel;
        ConfigEntry<bool> _enableAreaRespawn;
        ConfigEntry<bool> _enableEnchantingVisualizer;
        ConfigEntry<bool> _enableEnchantmentScrolls;
        ConfigEntry<bool> _enableWindAltarGhosts;
        ConfigEntry<bool> _enableSharedPing;
        ConfigEntry<bool> _enableQuestItemGuide;
        ConfigEntry<bool> _translateLabels;
        ConfigEntry<bool> _showAdvancedTypes;

        ConfigUI _configUi;
        Harmony _harmony;

        /// <summary>
        /// Both are null until Awake runs.
        /// </summary>
        internal static Plugin Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }
        /// <summary>
        /// The null-conditional chain compared with true yields false before Awake or before the
        /// config UI exists.
        /// </summary>
        internal static bool ConfigPanelVisible => Instance?._configUi?.Visible == true;

        void Awake()
        {
            Instance = this;
            Log = Logger;
            _enableDestroyItem = Config.Bind("Modulos", "DestruirItem", true, "Ativa destruir item com confirmacao. Reinicie ao alterar.");
            _enableHostStash = Config.Bind("Modulos", "BauDoAnfitriao", true, "Mostra o bau do anfitriao. Reinicie ao alterar.");
            _enableExtraQuickSlots = Config.Bind("Modulos", "ExtraQuickSlots", true, "Ativa os slots adicionais. Reinicie ao alterar.");
            _enableRaidMode = Config.Bind(
                "Modulos",
                "RaidMode",
                true,
                "Ativa o grupo ampliado para ate 20 jogadores. Todos os participantes devem usar a mesma versao. Reinicie ao alterar.");
            _enableSoroboreanTravel = Config.Bind(
                "Modulos",
                "ViagemSoroboreanaSemLimites",
                true,
                "Libera os destinos das caravanas Soroboreanas, incluindo Harmattan e Nova Sirocco. Reinicie ao alterar.");
            _enableAreaRespawn = Config.Bind(
                "Modulos",
                "RessurgimentoDeAreas",
                true,
                "Reduz o prazo de ressurgimento das areas normais. Reinicie ao alterar.");
            _enableEnchantingVisualizer = Config.Bind(
                "Modulos",
                "VisualizadorDeEncantamentos",
                true,
                "Mostra as areas validas dos pilares nos altares de encantamento. Reinicie ao alterar.");
            _enableEnchantmentScrolls = Config.Bind(
                "Modulos",
                "PergaminhosDeEncantamento",
                true,
                "Adiciona receitas da Colecao do Viajante aos comerciantes adequados. Reinicie ao alterar.");
            _enableWindAltarGhosts = Config.Bind(
                "Modulos",
                "FantasmasDosAltaresDoVento",
                true,
                "Invoca um fantasma extra por altar do vento ativado ao usar Conjurar sobre uma alma revelada. Reinicie ao alterar.");
            _enableSharedPing = Config.Bind(
                "Modulos",
                "MarcadorCompartilhado",
                true,
                "Permite marcar local ou inimigo com o botao do meio do mouse. Reinicie ao alterar.");
            _enableQuestItemGuide = Config.Bind(
                "Modulos",
                "GuiaDeItensDeMissao",
                true,
                "Mostra para qual NPC e area um item de missao deve ser entregue. Reinicie ao alterar.");

            _toggleKey = Config.Bind("Geral", "TeclaAbrirFechar", new KeyboardShortcut(KeyCode.F5), "Tecla do painel de configs.");
            _translateLabels = Config.Bind("Geral", "TraduzirRotulos", true, "Traduz rotulos das configs.");
            _showAdvancedTypes = Config.Bind("Geral", "MostrarTiposAvancadosComoTexto", true, "Mostra tipos avancados como texto.");

            // Created before any module Init because every patching module receives this instance.
            _harmony = new Harmony(PluginGuid);

            // Every module except DestroyItem and QuestRecovery receives its flag and decides
            // itself what to do; WindAltarGhosts, for one, binds its settings either way.
            // DestroyItem is not initialised at all when off, and QuestRecovery always runs.
            ExtraQuickSlotsModule.Init(Config, _harmony, _enableExtraQuickSlots.Value);
            if (_enableDestroyItem.Value) DestroyItemModule.Init(_harmony);
            HostStashModule.Init(Config, _harmony, _enableHostStash.Value);
            SoroboreanTravelModule.Init(_harmony, _enableSoroboreanTravel.Value);
            AreaRespawnModule.Init(Config, _harmony, _enableAreaRespawn.Value);
            EnchantingVisualizerModule.Init(Config, _harmony, _enableEnchantingVisualizer.Value);
            EnchantmentScrollModule.Init(Config, _harmony, _enableEnchantmentScrolls.Value);
            WindAltarGhostsModule.Init(Config, _harmony, _enableWindAltarGhosts.Value);
            // Only RaidMode is wrapped, so an exception there is logged and the remaining modules
            // and the config UI still initialise.
            try { RaidModeModule.Init(Config, _enableRaidMode.Value); }
            catch (Exception ex) { Log.LogError("Grupo ampliado nao iniciou: " + ex); }
            SharedPingModule.Init(_harmony, _enableSharedPing.Value);
            QuestItemGuideModule.Init(Config, _harmony, _enableQuestItemGuide.Value);
            QuestRecoveryModule.Init(Config);

            // Built last; until it exists Update returns at once.
            _configUi = new ConfigUI(new ConfigScanner(), _showAdvancedTypes, _translateLabels);
            Log.LogInfo("Colecao do Viajante " + PluginVersion + " carregado. Criado por Autor Exemplo / Equipe Exemplo.");
        }

        /// <summary>
        /// Toggles the panel on the shortcut and closes it on Escape; cursor unlocking ticks only
        /// while the panel is open, but the ping and quest-guide ticks run every frame.
        /// </summary>
        void Update()
        {
            if (_configUi == null) return;
            if (_toggleKey.Value.IsDown()) _configUi.Visible = !_configUi.Visible;
            if (_configUi.Visible && Input.GetKeyDown(KeyCode.Escape)) _configUi.Visible = false;
            if (_configUi.Visible) CursorUnlocker.Tick();
            SharedPingModule.Tick();
            QuestItemGuideModule.Tick();
        }

        /// <summary>
        /// The panel is drawn only while visible; the PvP indicator and ping overlay draw on every
        /// GUI call.
        /// </summary>
        void OnGUI()
        {
            if (_configUi != null && _configUi.Visible) _configUi.Draw();
            PvpStatusIndicator.Draw();
            SharedPingModule.DrawOverlay();
        }

        /// <summary>
        /// Host stash and raid mode shut down before patches are removed; the null-conditional
        /// covers an Awake that stopped before the Harmony instance was created.
        /// </summary>
        void OnDestroy()
        {
            CursorUnlocker.ForceUnlock = false; // restaura cursor nativo no teardown
            HostStashModule.Shutdown();
            RaidModeModule.Shutdown();
            _harmony?.UnpatchSelf();
        }

        /// <summary>
        /// Does nothing while Log is still null.
        /// </summary>
        internal static void LogWarning(string message) => Log?.LogWarning(message);
    }
}
