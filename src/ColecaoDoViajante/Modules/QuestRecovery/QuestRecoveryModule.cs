/*
 * Restarts quest deadlines in the local player's journal and reports on them. Every action reads
 * quests through LocalQuests and timers through TimedEvents, which looks up the shared
 * QuestEventManager event table and keeps only events with a positive Duration.
 * RestoreAllActiveMissionTimers resets all active quests. RestoreRustAndVengeanceAfterExpiry
 * undoes an expired deadline for one quest by removing its penalty event, reactivating it and
 * resetting its timers. Each action returns a message for the caller to show.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ColecaoDoViajante.Modules.QuestRecovery
{
    /// <summary>
    /// Panel actions that restart quest deadlines. The two entries only exist so ConfigUI draws
    /// them as buttons; their values are never read.
    /// </summary>
    internal static class QuestRecoveryModule
    {
        // The quest's name in the game's quest data, as the game registers it.
        private const string RustAndVengeanceName = "Rust and Vengeance";

        internal static void Init(ConfigFile config)
        {
            config.Bind("Missoes", "Restaurar todos os prazos de missoes ativas", false,
                "Reinicia o prazo de todas as missoes ativas do personagem local.");
            config.Bind("Missoes", "Corrigir penalidade: Ferrugem e vinganca", false,
                "Depois que o prazo expirou e a penalidade foi aplicada, remove a penalidade, reativa a missao e reinicia o prazo.");
            Plugin.Log.LogInfo("Modulo Recuperacao de missoes ativo.");
        }

        internal static string RestoreAllActiveMissionTimers()
        {
            int restored = 0;
            // A quest counts once however many timed events it has; one with no timed events
            // resets nothing and is not counted.
            foreach (var quest in LocalQuests())
                if (!quest.IsCompleted && !quest.IsFailed && ResetTimers(quest) > 0) restored++;
            return restored == 0 ? "Nenhuma missao ativa com prazo." : "Prazos restaurados em " + restored + " missao(oes) ativa(s).";
        }

        internal static string RestoreRustAndVengeanceAfterExpiry()
        {
            var quest = FindRustAndVengeance();
            if (quest == null) return "Ferrugem e vinganca nao esta no diario do personagem.";
            if (quest.IsCompleted) return "Ferrugem e vinganca ja foi concluida.";
            if (!quest.IsFailed) return "Ferrugem e vinganca esta ativa; nada a corrigir.";
            // The game applies the penalty only when the deadline runs out.
            if (!Penalised(quest)) return "Ferrugem e vinganca falhou sem penalidade aplicada; nada a corrigir.";
            QuestEventManager.Instance.RemoveEvent(quest.PenaltyEventUID);
            // Timers are reset right after IsFailed is cleared, because the journal's Update fails
            // an active quest whose deadline has run out and adds the penalty again.
            quest.IsFailed = false;
            ResetTimers(quest);
            Plugin.Log.LogInfo("Ferrugem e vinganca restaurada.");
            return "Ferrugem e vinganca: penalidade removida, missao reativada e prazo reiniciado.";
        }

        internal static string GetRustAndVengeanceStatus()
        {
            var quest = FindRustAndVengeance();
            if (quest == null) return "Estado: desconhecido (missao nao encontrada).";
            if (quest.IsCompleted) return "Estado: concluida.";
            float left = TimeLeft(quest);
            if (!quest.IsFailed)
                return left == float.MaxValue ? "Estado: ativa." : "Estado: ativa, faltam " + (int)(left / 3600f) + "h " + (int)(left % 3600f / 60f) + "min.";
            return Penalised(quest) ? "Estado: expirada e penalizada." : "Estado: falhou, sem penalidade.";
        }

        private static List<Quest> LocalQuests()
        {
            // The local player's journal; no character or journal means no quests.
            if (CharacterManager.Instance == null) return new List<Quest>();
            var player = CharacterManager.Instance.GetFirstLocalCharacter();
            return player != null && player.QuestJournal != null ? player.QuestJournal.Quests : new List<Quest>();
        }

        private static Quest FindRustAndVengeance() =>
            LocalQuests().Find(q => string.Equals(q.Name, RustAndVengeanceName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A quest without a penalty uid never counts as penalised.
        /// </summary>
        private static bool Penalised(Quest quest) =>
            !string.IsNullOrEmpty(quest.PenaltyEventUID) && QuestEventManager.Instance.HasQuestEvent(quest.PenaltyEventUID);

        private static IEnumerable<QuestEventData> TimedEvents(Quest quest)
        {
            foreach (var uid in quest.TimedEventUIDs)
                if (QuestEventManager.m_questEvents.TryGetValue(uid, out var data) && data.Duration > 0f) yield return data;
        }

        /// <summary>Restarts each timed event's deadline and returns how many there were.</summary>
        private static int ResetTimers(Quest quest)
        {
            int count = 0;
            foreach (var data in TimedEvents(quest)) { data.ResetTime(); count++; }
            return count;
        }

        /// <summary>The shortest time left of the quest's timed events; MaxValue when it has none.</summary>
        private static float TimeLeft(Quest quest)
        {
            float left = float.MaxValue;
            // Events with 300 s and 120 s left give 120 s.
            foreach (var data in TimedEvents(quest)) left = Math.Min(left, data.TimeLeft);
            return left;
        }
    }
}
