// Stand-in for the game's quest journal, quests and their timed quest events (the game is not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class QuestEventData
{
    // A timed event's deadline runs Duration seconds from its last update; 0 means untimed.
    public float Duration;
    public float TimeLeft => LastUpdateTime + Duration - Time.time;
}

public partial class QuestEventManager
{
    public bool RemoveEvent(string _eventUID) => m_questEvents.Remove(_eventUID);
}

public partial class Quest
{
    public string Name;
    public bool IsCompleted, IsFailed;
    public string[] TimedEventUIDs = new string[0];
    public string PenaltyEventUID;
}

public partial class Character
{
    public QuestJournal QuestJournal => GetComponent<QuestJournal>();
}

public partial class QuestJournal : MonoBehaviour
{
    public List<Quest> Quests = new List<Quest>();

    // An active quest whose timed event ran out fails and gets its penalty event.
    void Update()
    {
        foreach (var quest in Quests)
            if (!quest.IsCompleted && !quest.IsFailed && Array.Exists(quest.TimedEventUIDs,
                uid => QuestEventManager.m_questEvents.TryGetValue(uid, out var e) && e.Duration > 0f && e.TimeLeft <= 0f))
            {
                quest.IsFailed = true;
                if (!string.IsNullOrEmpty(quest.PenaltyEventUID)) QuestEventManager.Instance.AddEvent(quest.PenaltyEventUID);
            }
    }
}
