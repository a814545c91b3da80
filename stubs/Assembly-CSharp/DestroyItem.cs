// Stand-in for the game's item context menu and message box (the game is not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using static System.Runtime.CompilerServices.MethodImplOptions;

public partial class CharacterUI
{
    public MessageBoxPanel MessageBox;
}

// Opened on an item in the inventory; lists its entries and runs the one the player chooses.
public partial class ItemContextMenu : MonoBehaviour
{
    public Item RefItem;
    public List<string> Entries = new List<string>();

    [MethodImpl(NoInlining)]
    public void Show(Item _item)
    {
        RefItem = _item;
        Entries.Clear();
        Entries.Add("Use");
        gameObject.SetActive(true);
    }

    public void Hide() => gameObject.SetActive(false);

    [MethodImpl(NoInlining)]
    public void OnEntryChosen(string _entry)
    {
        Hide();
        if (_entry == "Use") RefItem.OnUse(RefItem.OwnerCharacter);
    }
}

public partial class MessageBoxPanel : MonoBehaviour
{
    public string Message;
    UnityAction m_onYes, m_onNo;

    public void Show(string _message, UnityAction _onYes, UnityAction _onNo)
    {
        Message = _message;
        m_onYes = _onYes;
        m_onNo = _onNo;
        gameObject.SetActive(true);
    }

    public void Answer(bool _yes)
    {
        gameObject.SetActive(false);
        (_yes ? m_onYes : m_onNo)?.Invoke();
    }
}
