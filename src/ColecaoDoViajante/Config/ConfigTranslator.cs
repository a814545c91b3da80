/*
 * Turns English configuration section names, keys, descriptions and enum value names into
 * Portuguese display text. Four lookup tables back it: ModuleLabels for whole keys, Exact for
 * whole names, Words for single words and Phrases for multi-word pieces of descriptions. Section,
 * Key and EnumName try whole-string lookups first. When none hits, they fall back to
 * HumanizeAndTranslate, which splits the name into words and translates each one. Description
 * instead replaces phrases and then single words. Nothing is cached, so each call rebuilds its
 * text from the tables.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ColecaoDoViajante.Config
{
    internal static class ConfigTranslator
    {
        /// <summary>
        /// Whole-key labels that only Key consults, before Exact. This table uses the default
        /// comparer, so case must match exactly: "Party Limit" hits, but "party limit" falls
        /// through to Exact and then to word splitting. A duplicate key in any of these
        /// initializers throws during class initialization, which makes every method unusable.
        /// </summary>
        private static readonly Dictionary<string, string> ModuleLabels = new Dictionary<string, string>
        {
            { "DestruirItem", "Destruir item" },
            { "BauDoAnfitriao", "Bau do anfitriao" },
            { "ExtraQuickSlots", "Atalhos extras" },
            { "RaidMode", "Grupo ampliado" },
            { "ViagemSoroboreanaSemLimites", "Viagem Soroboreana sem limites" },
            { "RessurgimentoDeAreas", "Ressurgimento de areas" },
            { "VisualizadorDeEncantamentos", "Visualizador de encantamentos" },
            { "PergaminhosDeEncantamento", "Pergaminhos de encantamento" },
            { "FantasmasDosAltaresDoVento", "Fantasmas dos altares do vento" },
            { "Horas entre ressurgimentos", "Horas entre ressurgimentos" },
            { "Apenas areas com prazo padrao", "Apenas areas com prazo padrao" },
            { "Party Limit", "Limite total de jogadores" },
            { "Hide Room Name", "Ocultar nome da sala" },
            { "Show Nameplates", "Mostrar nomes dos jogadores" },
            { "Show Nameplates Globally", "Mostrar nomes a distancia" },
            { "Difficulty Mode", "Modo de dificuldade" },
            { "Hard Mode", "Modo dificil" },
            { "Manual Difficulty Scaling", "Jogadores extras para dificuldade" },
            { "Revival Health Burn", "Vida maxima perdida ao reviver (%)" },
            { "Revival Stamina Burn", "Vigor maximo perdido ao reviver (%)" },
            { "Stability Rework", "Regras de estabilidade do grupo" },
            { "Damage Scaling", "Aumento de dano (%)" },
            { "Health Scaling", "Aumento de vida (%)" },
            { "Effective Stability Scaling", "Aumento de estabilidade (%)" },
            { "Impact Damage Scaling", "Aumento de impacto (%)" },
            { "Slowdown Scaling", "Ajustar lentidao dos golpes" },
            { "Combat Resitrictions", "Restricoes para reviver em combate" },
            { "Healing Item Needed", "Exigir item de cura para reviver" },
            { "No Man Left Behind", "Impedir viagem com aliado caido" },
            { "Cozy Beds", "Compartilhar camas" },
            { "Blacksmith Repairs", "Compartilhar reparos" },
            { "Side Quest Artifacts", "Compartilhar artefatos de missoes secundarias" },
            { "Side Quest Skills", "Compartilhar habilidades de missoes secundarias" },
            { "Story Artifacts", "Compartilhar artefatos da historia" },
            { "Story Skills", "Compartilhar habilidades da historia" },
            { "World Artifacts", "Compartilhar artefatos do mundo" },
            { "Map Settings", "Detalhes do mapa" },
            { "Show map markers for Players", "Mostrar jogadores no mapa" },
            { "Show map markers for Player Bags", "Mostrar mochilas no mapa" },
            { "Show map markers for Enemies", "Mostrar inimigos no mapa" },
            { "Show map markers for Soroborean Caravanner", "Mostrar caravana Soroboreana no mapa" },
            { "Health Threshold for large X marker", "Vida minima para X grande" },
            { "Only show enemies above Health Threshold", "Mostrar somente inimigos acima da vida minima" },
            { "Numerical Vitals", "Valores numericos" },
            { "Show player vitals as numerical values", "Mostrar vida, vigor e mana do jogador em numeros" },
            { "Show Damage Labels", "Mostrar numeros de dano" },
            { "Show player's damage dealt", "Mostrar o dano causado pelo jogador" },
            { "Show Status Timers", "Mostrar temporizadores de efeitos" },
            { "Show remaining lifespan on player's status effects", "Mostrar o tempo restante dos efeitos do jogador" },
            { "Show Health", "Mostrar vida" },
            { "Show targeted enemy's health as numerical value", "Mostrar a vida do inimigo selecionado em numeros" },
            { "Show damage dealt by enemies", "Mostrar o dano causado por inimigos" },
            { "Show Statuses", "Mostrar efeitos" },
            { "Show inflicted status effects on targeted enemy", "Mostrar efeitos aplicados ao inimigo selecionado" },
            { "Status Timers", "Temporizadores de efeitos" },
            { "Show remaining lifespans on enemy status effects", "Mostrar o tempo restante dos efeitos do inimigo" },
            { "Show Build-Up", "Mostrar acúmulo" },
            { "Show the 'build-up' value for status effects", "Mostrar o valor de acumulo dos efeitos" },
            { "Show Infobox", "Mostrar painel do inimigo" },
            { "Show a detailed info-box for the targeted enemy", "Mostrar um painel detalhado do inimigo selecionado" },
            { "Damage Labels", "Numeros de dano" },
            { "Labels stay at hit position", "Fixar numeros no ponto do golpe" },
            { "Disable label colors", "Desativar cores dos numeros" },
            { "Minimum label font size", "Menor tamanho dos numeros" },
            { "Maximum label font size", "Maior tamanho dos numeros" },
            { "Maximum label distance from player", "Distancia maxima dos numeros" },
            { "Damage Scale Ceiling", "Dano maximo para escala" },
            { "Minimum damage", "Dano minimo" },
            { "Label Lifespan", "Tempo dos numeros na tela" },
            { "Player 1", "Jogador 1" },
            { "Player 2", "Jogador 2" },
            { "Infobox Horizontal Offset", "Deslocamento horizontal do painel" },
            { "Infobox Vertical Offset", "Deslocamento vertical do painel" }
        };

        /// <summary>
        /// Case-insensitive whole-string table. Section and EnumName try it first, and Key tries it
        /// after ModuleLabels. HumanizeAndTranslate also checks each split word here before Words,
        /// so "Max" becomes "Maximo" rather than the Words entry "max".
        /// </summary>
        private static readonly Dictionary<string, string> Exact = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "General", "Geral" }, { "Hotkeys", "Atalhos" }, { "Hotkey", "Atalho" }, { "Graphics", "Graficos" },
            { "Audio", "Audio" }, { "Debug", "Depuracao" }, { "Performance", "Desempenho" }, { "UI", "Interface" },
            { "Interface", "Interface" }, { "Controls", "Controles" }, { "Gameplay", "Jogabilidade" },
            { "Misc", "Outros" }, { "Miscellaneous", "Diversos" }, { "Advanced", "Avancado" }, { "Basic", "Basico" },
            { "Settings", "Configuracoes" }, { "Options", "Opcoes" }, { "Display", "Exibicao" }, { "Camera", "Camera" },
            { "Combat", "Combate" }, { "Inventory", "Inventario" }, { "Map", "Mapa" }, { "Quest", "Missao" },
            { "Quests", "Missoes" }, { "Multiplayer", "Multijogador" }, { "Network", "Rede" }, { "Raid", "Raid" },
            { "Enchanting", "Encantamento" }, { "Backpack", "Mochila" }, { "Slots", "Espacos" },
            { "Quickslots", "Atalhos rapidos" }, { "Quickslot", "Atalho rapido" }, { "VanillaPlus", "Vanilla Plus" },
            { "JustVanilla", "Somente padrao" }, { "NoScaling", "Sem escalonamento" }, { "Anytime", "A qualquer momento" },
            { "OnlyReviver", "Somente quem revive" }, { "Enabled", "Ativado" }, { "Enable", "Ativar" },
            { "Disabled", "Desativado" }, { "Disable", "Desativar" }, { "Toggle", "Alternar" },
            { "ToggleKey", "Tecla de abrir/fechar" }, { "ShowMenu", "Mostrar menu" }, { "ShowHUD", "Mostrar HUD" },
            { "HideHUD", "Ocultar HUD" }, { "Show", "Mostrar" }, { "Hide", "Ocultar" }, { "Opacity", "Opacidade" },
            { "Scale", "Escala" }, { "Size", "Tamanho" }, { "Width", "Largura" }, { "Height", "Altura" },
            { "Position", "Posicao" }, { "Offset", "Deslocamento" }, { "Color", "Cor" }, { "Colour", "Cor" },
            { "FontSize", "Tamanho da fonte" }, { "Language", "Idioma" }, { "Volume", "Volume" }, { "Mute", "Mudo" },
            { "AutoSave", "Salvar automatico" }, { "Save", "Salvar" }, { "Load", "Carregar" }, { "Reset", "Redefinir" },
            { "Default", "Padrao" }, { "Custom", "Personalizado" }, { "Mode", "Modo" }, { "Type", "Tipo" },
            { "Level", "Nivel" }, { "Amount", "Quantidade" }, { "Count", "Contagem" }, { "Delay", "Atraso" },
            { "Duration", "Duracao" }, { "Interval", "Intervalo" }, { "Cooldown", "Recarga" }, { "Range", "Alcance" },
            { "Radius", "Raio" }, { "Speed", "Velocidade" }, { "Multiplier", "Multiplicador" }, { "Chance", "Chance" },
            { "Threshold", "Limite" }, { "Max", "Maximo" }, { "Min", "Minimo" }, { "Maximum", "Maximo" },
            { "Minimum", "Minimo" }, { "Player", "Jogador" }, { "Enemy", "Inimigo" }, { "Enemies", "Inimigos" },
            { "Ally", "Aliado" }, { "Party", "Grupo" }, { "Host", "Anfitriao" }, { "Client", "Cliente" },
            { "Stash", "Bau" }, { "InventoryStash", "Bau do inventario" }, { "DestroyItem", "Destruir item" },
            { "Respawn", "Ressurgir" }, { "Unique", "Unico" }, { "Uniques", "Unicos" }, { "Ghost", "Fantasma" },
            { "Summon", "Invocacao" }, { "Summoned", "Invocado" }, { "Visualizer", "Visualizador" },
            { "ShowUnsupportedAsText", "Mostrar tipos avancados como texto" }, { "DebugMode", "Modo depuracao" },
            { "VerboseLogging", "Log detalhado" }, { "Logging", "Registro" }, { "LogLevel", "Nivel de log" }
        };

        /// <summary>
        /// Case-insensitive single-word table. Description uses it for every word, EnumName for a
        /// whole name, and HumanizeAndTranslate as its second choice for each word. Values keep
        /// their own casing, and MatchCase only raises the first letter, so "hud" still yields
        /// "HUD".
        /// </summary>
        private static readonly Dictionary<string, string> Words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "enable", "ativar" }, { "enabled", "ativado" }, { "disable", "desativar" }, { "disabled", "desativado" },
            { "show", "mostrar" }, { "hide", "ocultar" }, { "toggle", "alternar" }, { "key", "tecla" }, { "keys", "teclas" },
            { "hotkey", "atalho" }, { "hotkeys", "atalhos" }, { "button", "botao" }, { "menu", "menu" }, { "window", "janela" },
            { "panel", "painel" }, { "config", "config" }, { "configuration", "configuracao" }, { "setting", "ajuste" },
            { "settings", "ajustes" }, { "option", "opcao" }, { "options", "opcoes" }, { "value", "valor" },
            { "default", "padrao" }, { "custom", "personalizado" }, { "player", "jogador" }, { "character", "personagem" },
            { "enemy", "inimigo" }, { "enemies", "inimigos" }, { "damage", "dano" }, { "health", "vida" }, { "stamina", "resistencia" },
            { "mana", "mana" }, { "hunger", "fome" }, { "thirst", "sede" }, { "temperature", "temperatura" }, { "weight", "peso" },
            { "capacity", "capacidade" }, { "backpack", "mochila" }, { "inventory", "inventario" }, { "item", "item" },
            { "items", "itens" }, { "weapon", "arma" }, { "armor", "armadura" }, { "armour", "armadura" }, { "enchant", "encantar" },
            { "enchanting", "encantamento" }, { "enchantment", "encantamento" }, { "recipe", "receita" }, { "craft", "criar" },
            { "crafting", "criacao" }, { "quest", "missao" }, { "quests", "missoes" }, { "reward", "recompensa" },
            { "rewards", "recompensas" }, { "shared", "compartilhado" }, { "map", "mapa" }, { "marker", "marcador" },
            { "markers", "marcadores" }, { "detail", "detalhe" }, { "details", "detalhes" }, { "combat", "combate" },
            { "hud", "HUD" }, { "opacity", "opacidade" }, { "scale", "escala" }, { "size", "tamanho" }, { "position", "posicao" },
            { "offset", "deslocamento" }, { "color", "cor" }, { "colour", "cor" }, { "font", "fonte" }, { "speed", "velocidade" },
            { "multiplier", "multiplicador" }, { "chance", "chance" }, { "delay", "atraso" }, { "duration", "duracao" },
            { "interval", "intervalo" }, { "cooldown", "recarga" }, { "range", "alcance" }, { "radius", "raio" },
            { "max", "max" }, { "min", "min" }, { "maximum", "maximo" }, { "minimum", "minimo" }, { "amount", "quantidade" },
            { "count", "contagem" }, { "level", "nivel" }, { "mode", "modo" }, { "type", "tipo" }, { "auto", "auto" },
            { "automatic", "automatico" }, { "manual", "manual" }, { "respawn", "ressurgir" }, { "unique", "unico" },
            { "uniques", "unicos" }, { "ghost", "fantasma" }, { "summon", "invocar" }, { "summoned", "invocado" },
            { "raid", "raid" }, { "host", "anfitriao" }, { "client", "cliente" }, { "stash", "bau" }, { "quickslot", "atalho rapido" },
            { "quickslots", "atalhos rapidos" }, { "slot", "espaco" }, { "slots", "espacos" }, { "extra", "extra" },
            { "more", "mais" }, { "less", "menos" }, { "use", "usar" }, { "allow", "permitir" }, { "block", "bloquear" },
            { "force", "forcar" }, { "override", "substituir" }, { "debug", "depuracao" }, { "log", "log" }, { "logging", "registro" },
            { "verbose", "detalhado" }, { "true", "sim" }, { "false", "nao" }, { "on", "ligado" }, { "off", "desligado" },
            { "left", "esquerda" }, { "right", "direita" }, { "top", "topo" }, { "bottom", "base" }, { "center", "centro" },
            { "centre", "centro" }, { "horizontal", "horizontal" }, { "vertical", "vertical" }, { "mouse", "mouse" },
            { "keyboard", "teclado" }, { "controller", "controle" }, { "gamepad", "controle" }
        };

        /// <summary>
        /// Multi-word fragments that Description replaces before word substitution runs. This way
        /// "if true" becomes "se verdadeiro" as a unit, instead of word by word, where "true" alone
        /// would give "sim".
        /// </summary>
        private static readonly Dictionary<string, string> Phrases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "if true", "se verdadeiro" }, { "if false", "se falso" }, { "when enabled", "quando ativado" },
            { "when disabled", "quando desativado" }, { "requires restart", "requer reinicio" }, { "restart required", "reinicio necessario" },
            { "press to", "pressione para" }, { "key to open", "tecla para abrir" }, { "open the", "abrir o" }, { "close the", "fechar o" },
            { "show the", "mostrar o" }, { "hide the", "ocultar o" }, { "enable this", "ativar isto" }, { "disable this", "desativar isto" },
            { "default value", "valor padrao" }, { "set to", "definir como" }, { "amount of", "quantidade de" }, { "number of", "numero de" },
            { "how many", "quantos" }, { "how much", "quanto" }, { "in seconds", "em segundos" }, { "in milliseconds", "em milissegundos" },
            { "per second", "por segundo" }, { "multiplayer only", "somente multijogador" }, { "singleplayer only", "somente um jogador" },
            { "host only", "somente anfitriao" }
        };

        /// <summary>
        /// Null or empty input comes back unchanged. Example: "general" matches Exact
        /// case-insensitively and returns "Geral". "EnemySettings" has no entry, so it is split
        /// into "Enemy" and "Settings" and returns "Inimigo Configuracoes".
        /// </summary>
        public static string Section(string section)
        {
            if (string.IsNullOrEmpty(section)) return section;
            string translated;
            return Exact.TryGetValue(section, out translated) ? translated : HumanizeAndTranslate(section);
        }

        /// <summary>
        /// Lookup order is ModuleLabels, then Exact, then word splitting. "Show Nameplates" is
        /// found whole in ModuleLabels, while "Min" misses there and gets "Minimo" from Exact.
        /// ModuleLabels entries that map a key to itself return those keys as they are, without
        /// splitting them.
        /// </summary>
        public static string Key(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            string translated;
            if (ModuleLabels.TryGetValue(key, out translated)) return translated;
            return Exact.TryGetValue(key, out translated) ? translated : HumanizeAndTranslate(key);
        }

        /// <summary>
        /// Works in two passes over the whole text. First, each phrase is replaced literally and
        /// case-insensitively. Then every run of ASCII letters and apostrophes is looked up in
        /// Words and replaced, with its first letter's case matched. Example: in "Show the map when
        /// enabled", "Show the" becomes "mostrar o" and "when enabled" becomes "quando ativado".
        /// Then "map" becomes "mapa", giving "mostrar o mapa quando ativado".
        /// </summary>
        public static string Description(string description)
        {
            if (string.IsNullOrEmpty(description)) return description;
            var translated = description;
            // Regex.Escape makes each phrase match as literal text. Each phrase searches the
            // output of the previous replacements. The replacement goes in with the table's
            // lowercase form, whatever the casing of the original text.
            foreach (var phrase in Phrases)
                translated = Regex.Replace(translated, Regex.Escape(phrase.Key), phrase.Value, RegexOptions.IgnoreCase);
            // The \b anchors need a boundary at both ends. So a word touching an accented or other
            // non-ASCII letter is left whole rather than partly translated. Apostrophes are part
            // of the word, so "don't" is looked up whole and, lacking an entry, stays unchanged.
            return Regex.Replace(translated, @"\b([A-Za-z][A-Za-z']*)\b", match =>
            {
                string word;
                return Words.TryGetValue(match.Value, out word) ? MatchCase(match.Value, word) : match.Value;
            });
        }

        /// <summary>
        /// Tries Exact first, then Words with the result capitalized, then word splitting. Example:
        /// "true" has no Exact entry, so Words gives "sim" and the method returns "Sim".
        /// "NoScaling" hits Exact and returns "Sem escalonamento".
        /// </summary>
        public static string EnumName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string translated;
            if (Exact.TryGetValue(name, out translated)) return translated;
            return Words.TryGetValue(name, out translated) ? Capitalize(translated) : HumanizeAndTranslate(name);
        }

        private static string HumanizeAndTranslate(string raw)
        {
            // Inserts a space only where a lowercase letter meets an uppercase one. It then treats
            // underscores and hyphens as spaces and drops empty pieces, so "a__b" yields just two
            // parts. Example: "max_enemy-Count" gives "max", "enemy" and "Count", which translate
            // to "Maximo Inimigo Contagem". A run of capitals such as "HUDScale" has no
            // lowercase-to-uppercase boundary, so it stays one part and passes through
            // untranslated.
            var parts = Regex.Replace(raw, "([a-z])([A-Z])", "$1 $2").Replace('_', ' ').Replace('-', ' ')
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder();
            for (var i = 0; i < parts.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                string translated;
                // Translated words keep the table's casing, and untranslated parts keep their own.
                // Only the first letter of the joined result is raised afterwards.
                if (Exact.TryGetValue(parts[i], out translated)) sb.Append(translated);
                else if (Words.TryGetValue(parts[i], out translated)) sb.Append(translated);
                else sb.Append(parts[i]);
            }
            return Capitalize(sb.ToString());
        }
        /// <summary>
        /// Raises only the first character and leaves the rest as given, so "ativar isto" becomes
        /// "Ativar isto".
        /// </summary>
        private static string Capitalize(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length == 1 ? value.ToUpperInvariant() : char.ToUpperInvariant(value[0]) + value.Substring(1);
        }
        /// <summary>
        /// Looks only at the original's first letter. "Enabled" and "ENABLED" both give "Ativado",
        /// while "enabled" gives "ativado".
        /// </summary>
        private static string MatchCase(string original, string translated)
        {
            if (string.IsNullOrEmpty(original) || string.IsNullOrEmpty(translated)) return translated;
            return char.IsUpper(original[0]) ? Capitalize(translated) : translated;
        }
    }
}
