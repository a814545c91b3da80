using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ColecaoDoViajante.Tests
{
    public class QuestItemGuideTests : PluginTest
    {
        /// <summary>
        /// The data file sits in a Data folder beside the plugin assembly, so the tests change the
        /// copy the plugin reads.
        /// </summary>
        static readonly string DataFile = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "Data", "QuestItemGuide.csv");
        /// <summary>
        /// Field initialisers run before the constructor body, so _shipped holds the text from
        /// before the append and Dispose can put it back.
        /// </summary>
        readonly string _shipped = File.ReadAllText(DataFile);

        /// <summary>
        /// "errada;sem;id" has a non-numeric id, so Load has to get past a bad row.
        /// </summary>
        public QuestItemGuideTests() => File.WriteAllText(DataFile, _shipped + "4100;Mestre Orin;Monsoon\nerrada;sem;id\n");

        public override void Dispose()
        {
            base.Dispose();
            // Restored after base.Dispose has unloaded the plugin.
            File.WriteAllText(DataFile, _shipped);
        }

        static Text Details(int itemId, out ItemDetailsDisplay display)
        {
            var item = new GameObject("Item").AddComponent<Item>();
            item.ItemID = itemId;
            item.Description = "Um pacote lacrado.";
            display = new GameObject("Detalhes").AddComponent<ItemDetailsDisplay>();
            display.itemDisplay = display.gameObject.AddComponent<ItemDisplay>();
            display.itemDisplay.RefItem = item;
            var text = display.gameObject.AddComponent<Text>();
            // m_lblItemDesc is a private field, so the label is set by reflection.
            typeof(ItemDetailsDisplay).GetField("m_lblItemDesc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(display, text);
            return text;
        }

        Character Carrier()
        {
            var player = NewCharacter("Heroi", PlayerSystem.PlayerTypes.Local, Vector3.zero);
            player.CharacterUI = player.gameObject.AddComponent<CharacterUI>();
            var item = new GameObject("Pacote").AddComponent<Item>();
            item.ItemID = 4100;
            item.Name = "Pacote lacrado";
            // Parenting the item under the player is how the player comes to carry it.
            item.transform.SetParent(player.transform);
            return player;
        }

        static void EnterArea(AreaManager.AreaEnum area)
        {
            // Maps the enum name to its scene, then runs a frame so the area change is processed.
            AreaManager.Instance.CurrentArea = AreaManager.Instance.GetAreaFromSceneName(area.ToString());
            EngineHost.RunFrame();
        }

        [Fact]
        public void QuestItemDetailsEndWithNpcAndAreaOnce()
        {
            Load();
            var text = Details(4100, out var display);
            display.RefreshDetails();
            // A second refresh must not add the hint again, so the text ends with it exactly once.
            display.RefreshDetails();
            Assert.Equal("Um pacote lacrado.\n\nEntregar a Mestre Orin em Monsoon.", text.text);

            var other = Details(4200, out var otherDisplay);
            otherDisplay.RefreshDetails();
            // Item 4200 has no row, so its description is left unchanged.
            Assert.Equal("Um pacote lacrado.", other.text);
        }

        [Fact]
        public void ArrivalWithCarriedItemNotifiesOncePerArrival()
        {
            Load();
            var ui = Carrier().CharacterUI;
            EnterArea(AreaManager.AreaEnum.Levant);
            // Levant is not the delivery area of item 4100, so no notification is shown.
            Assert.Null(ui.LastNotification);

            EnterArea(AreaManager.AreaEnum.Monsoon);
            Assert.Equal("Pacote lacrado: Entregar a Mestre Orin em Monsoon.", ui.LastNotification);
            ui.LastNotification = null;
            // Three more frames in the same area must not repeat it.
            EngineHost.RunFrames(3);
            Assert.Null(ui.LastNotification);

            EnterArea(AreaManager.AreaEnum.Levant);
            // Leaving and coming back counts as a new arrival and notifies again.
            EnterArea(AreaManager.AreaEnum.Monsoon);
            Assert.NotNull(ui.LastNotification);
        }

        [Fact]
        public void DisabledGuideChangesNothing()
        {
            // The directory does not exist before Load, so it is created before writing the cfg
            // that switches the guide off.
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, Plugin.PluginGuid + ".cfg"), "[Modulos]\nGuiaDeItensDeMissao = false\n");
            Load();
            var text = Details(4100, out var display);
            display.RefreshDetails();
            var ui = Carrier().CharacterUI;
            EnterArea(AreaManager.AreaEnum.Monsoon);
            Assert.Equal("Um pacote lacrado.", text.text);
            Assert.Null(ui.LastNotification);
        }
    }

    public class QuestRecoveryTests : PluginTest
    {
        QuestJournal _journal;

        void OpenRecoveryGroup()
        {
            // The journal's character exists before Load; the group label then reads "(2)".
            _journal = NewCharacter("Heroi", PlayerSystem.PlayerTypes.Local, Vector3.zero).gameObject.AddComponent<QuestJournal>();
            Load();
            OpenPanel();
            Click("Configuracoes");
            Click("[+] Recuperacao de missoes (2)");
        }

        static void Click(string button)
        {
            EngineHost.ClickButton(button);
            EngineHost.RunFrame();
        }

        Quest AddQuest(string name, float duration, float left, string penalty = null)
        {
            var uid = name + "_prazo";
            // Each quest's deadline is a quest event named after the quest.
            QuestEventManager.Instance.AddEvent(uid, 1, false);
            var data = QuestEventManager.m_questEvents[uid];
            data.Duration = duration;
            // Backdates the last update so that left seconds remain: duration 600 with left 5 puts
            // it 595 seconds in the past.
            data.LastUpdateTime = Time.time - duration + left;
            var quest = new Quest { Name = name, TimedEventUIDs = new[] { uid }, PenaltyEventUID = penalty };
            _journal.Quests.Add(quest);
            return quest;
        }

        static float Left(Quest quest) => QuestEventManager.m_questEvents[quest.TimedEventUIDs[0]].TimeLeft;
        static bool OnScreen(string text) => EngineHost.ScreenText.Any(t => t.Contains(text));

        [Fact]
        public void RestoreAllRestartsOnlyActiveQuestDeadlines()
        {
            OpenRecoveryGroup();
            Click("Restaurar todos");
            // With no quests in the journal, the tool reports that there is nothing to restore.
            Assert.True(OnScreen("Nenhuma missao ativa com prazo."));

            var first = AddQuest("Entrega urgente", 600f, 5f);
            var second = AddQuest("Escolta", 900f, 20f);
            var done = AddQuest("Concluida", 600f, 5f);
            done.IsCompleted = true;
            var failed = AddQuest("Falhou", 600f, 5f);
            failed.IsFailed = true;
            Click("Restaurar todos");

            // Only the two quests neither completed nor failed are counted; the other two stay
            // near their 5 seconds.
            Assert.True(OnScreen("Prazos restaurados em 2 missao(oes) ativa(s)."));
            // The one-second window allows for time passing between the click and the read.
            Assert.InRange(Left(first), 599f, 600f);
            Assert.InRange(Left(second), 899f, 900f);
            Assert.True(Left(done) < 6f && Left(failed) < 6f);
        }

        [Fact]
        public void RustAndVengeanceFixOnlyAfterPenalisedExpiry()
        {
            OpenRecoveryGroup();
            Assert.True(OnScreen("Estado: desconhecido"));
            Click("Corrigir penalidade");
            // Before the quest exists, the fix reports that it is not in the journal.
            Assert.True(OnScreen("nao esta no diario"));

            // Half a second left, with "RV_penalidade" as the penalty event.
            var quest = AddQuest("Rust and Vengeance", 3600f, 0.5f, "RV_penalidade");
            Click("Corrigir penalidade");
            Assert.True(OnScreen("esta ativa; nada a corrigir"));
            Assert.True(OnScreen("Estado: ativa, faltam 0h 0min."));

            // The 40 frames are expected to outlast that half second, so the quest fails and its
            // penalty event is added.
            EngineHost.RunFrames(40);
            Assert.True(quest.IsFailed && QuestEventManager.Instance.HasQuestEvent("RV_penalidade"));
            Assert.True(OnScreen("Estado: expirada e penalizada."));

            // The fix clears the failure, removes the penalty event and restarts the deadline at
            // 3600 s, which shows as 1h 0min.
            Click("Corrigir penalidade");
            Assert.False(quest.IsFailed);
            Assert.False(QuestEventManager.Instance.HasQuestEvent("RV_penalidade"));
            Assert.InRange(Left(quest), 3599f, 3600f);
            Assert.True(OnScreen("penalidade removida, missao reativada e prazo reiniciado."));
            Assert.True(OnScreen("Estado: ativa, faltam 1h 0min."));
        }
    }
}
