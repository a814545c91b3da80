// Stand-in for the game's quick slots, their keyboard input and the keyboard settings (the game is not available here).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using static System.Runtime.CompilerServices.MethodImplOptions;

public partial class Character
{
    public CharacterQuickSlotManager QuickSlotMngr => GetComponent<CharacterQuickSlotManager>();
}

public partial class QuickSlot : MonoBehaviour
{
    public Item ActiveItem;
    public void SetQuickSlot(Item _item) => ActiveItem = _item;
    public void Activate() { if (ActiveItem) ActiveItem.QuickSlotUse(); }
}

// The game's eight slots, children of m_quickslotTrans.
public partial class CharacterQuickSlotManager : MonoBehaviour
{
    public Transform m_quickslotTrans;
    public QuickSlot[] m_quickSlots;
    public int QuickSlotCount => m_quickSlots.Length;

    [MethodImpl(NoInlining)]
    void Awake()
    {
        m_quickslotTrans = new GameObject("QuickSlots").transform;
        m_quickslotTrans.SetParent(transform, false);
        for (int i = 1; i <= 8; i++) new GameObject("QuickSlot" + i, typeof(QuickSlot)).transform.SetParent(m_quickslotTrans, false);
        m_quickSlots = m_quickslotTrans.GetComponentsInChildren<QuickSlot>(true);
    }

    public QuickSlot GetQuickSlot(int _index) => m_quickSlots[_index];
    public void QuickSlotInput(int _index) { if (_index < QuickSlotCount) m_quickSlots[_index].Activate(); }
}

public partial class LocalCharacterControl : MonoBehaviour
{
    public Character Character => GetComponent<Character>();
    void Update() => UpdateQuickSlots();

    [MethodImpl(NoInlining)]
    public void UpdateQuickSlots()
    {
        for (int i = 0; i < 8; i++)
            if (Input.GetKeyDown(KeyboardSettings.Find("QuickSlot" + (i + 1)).Key)) Character.QuickSlotMngr.QuickSlotInput(i);
    }
}

// The actions the controls menu lists, by category, each with the key the player bound.
public static partial class KeyboardSettings
{
    public partial class Binding { public string Name, Category; public KeyCode Key; }
    public static readonly List<Binding> Bindings = Enumerable.Range(1, 8)
        .Select(i => new Binding { Name = "QuickSlot" + i, Category = "Quick Slots", Key = KeyCode.Alpha0 + i }).ToList();
    public static Binding Find(string _name) => Bindings.Find(b => b.Name == _name);
}
