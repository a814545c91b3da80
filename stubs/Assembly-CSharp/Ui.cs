// Stand-in for the game's menus, panels and item displays (the game is not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static System.Runtime.CompilerServices.MethodImplOptions;

public static partial class ControlsInput
{
    public static bool GamepadUnstuckCheat(int _playerID) => false;
}

public partial class CharacterUI : MonoBehaviour
{
    public string LastNotification;
    /// <summary>
    /// Only stores the text in LastNotification for tests to read; the game's version shows the
    /// notification to the player.
    /// </summary>
    public void ShowInfoNotification(string _text) => LastNotification = _text;
}

public partial class PauseMenu : MonoBehaviour
{
    public bool m_hideWanted, IsDisplayed, m_suicide;
    public float m_lastToggleTime, MinActiveTime = 0.2f;
    public int m_displayTarget, PlayerID;
    public Character LocalCharacter;
    public Button m_btnSplit, m_btnDie, m_btnChat, m_btnToggleNetwork;
    public Queue<UnityAction> m_actionQueue = new Queue<UnityAction>();
    public RoomCreationPanel m_gameNamingWindow;

    void Update()
    {
        if (m_hideWanted && IsDisplayed && Time.time - m_lastToggleTime >= MinActiveTime) OnHide();
        if (m_displayTarget != 0) UpdateShowHide();
        while (m_actionQueue.Count > 0) m_actionQueue.Dequeue()?.Invoke();
    }

    [MethodImpl(NoInlining)]
    public void Show()
    {
        IsDisplayed = true;
        m_hideWanted = false;
        m_lastToggleTime = Time.time;
    }

    public void OnHide() => IsDisplayed = m_hideWanted = false;

    // m_displayTarget: 1 show, -1 hide.
    public void UpdateShowHide()
    {
        if (m_displayTarget > 0) Show(); else OnHide();
        m_displayTarget = 0;
    }

    [MethodImpl(NoInlining)] public void OnToggleNetwork() => PhotonNetwork.offlineMode = !PhotonNetwork.offlineMode;

    public void OnConfirmRoomCreation(string _roomName)
    {
        PhotonNetwork.offlineMode = false;
        PhotonNetwork.CreateRoom(_roomName, new RoomOptions { MaxPlayers = 4 }, null);
    }
}

public partial class RoomCreationPanel : MonoBehaviour
{
    public InputField m_txtRoomName;
    public string m_title;
    public UnityAction<string> m_onConfirm;
    public UnityAction m_onCancel;

    [MethodImpl(NoInlining)]
    public void Show(string _title, UnityAction<string> _onConfirm, UnityAction _onCancel = null)
    {
        m_title = _title;
        m_onConfirm = _onConfirm;
        m_onCancel = _onCancel;
        gameObject.SetActive(true);
    }
}

// One cursor per other player of a four-player game, cloned from the template.
public partial class RestingMenu : MonoBehaviour
{
    public Slider m_sldOtherPlayerCursorTemplate;
    public Slider[] m_sldOtherPlayerCursors = new Slider[0];

    void Start() => StartInit();

    [MethodImpl(NoInlining)]
    public void StartInit()
    {
        if (!m_sldOtherPlayerCursorTemplate) return;
        m_sldOtherPlayerCursors = new Slider[3];
        for (int i = 0; i < m_sldOtherPlayerCursors.Length; i++)
        {
            m_sldOtherPlayerCursors[i] = Instantiate(m_sldOtherPlayerCursorTemplate);
            m_sldOtherPlayerCursors[i].transform.SetParent(m_sldOtherPlayerCursorTemplate.transform.parent);
        }
        m_sldOtherPlayerCursorTemplate.gameObject.SetActive(false);
        ResetMenu();
    }

    public void ResetMenu()
    {
        foreach (var cursor in m_sldOtherPlayerCursors) if (cursor) cursor.value = 0f;
    }
}

public partial class QuickSlotDisplay : MonoBehaviour { }

public partial class QuickSlotPanel : MonoBehaviour
{
    QuickSlotDisplay[] m_quickSlotDisplays;
    void Start() => m_quickSlotDisplays = GetComponentsInChildren<QuickSlotDisplay>(true);
}

public partial class KeyboardQuickSlotPanel : QuickSlotPanel { }

public partial class ItemDisplay : MonoBehaviour { public Item RefItem; }

public partial class ItemDetailsDisplay : MonoBehaviour
{
    public ItemDisplay itemDisplay;
    Text m_lblItemDesc;
    Item m_lastItem;

    // The text is rewritten only when the shown item changes.
    [MethodImpl(NoInlining)]
    public void RefreshDetails()
    {
        if (m_lblItemDesc && itemDisplay && itemDisplay.RefItem && itemDisplay.RefItem != m_lastItem) m_lblItemDesc.text = (m_lastItem = itemDisplay.RefItem).Description;
    }
}
