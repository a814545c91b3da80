// Stand-in for the game's character stash and stash panel, and Photon's view owner and master client (the game is not available here).
using UnityEngine;

public partial class ItemContainer : MonoBehaviour
{
    public Item[] GetContainedItems() => GetComponentsInChildren<Item>(true);
    public void AddItem(Item _item) => _item.ChangeParent(transform, transform.position);
}

public partial class CharacterInventory
{
    ItemContainer m_stash;
    // Each character's stash, made on first use.
    public ItemContainer Stash
    {
        get
        {
            if (m_stash) return m_stash;
            m_stash = new GameObject("Stash").AddComponent<ItemContainer>();
            m_stash.transform.SetParent(transform);
            return m_stash;
        }
    }
}

// Shows one stash; an item the player puts there goes into it.
public partial class StashPanel : MonoBehaviour
{
    public ItemContainer m_stash;
    public bool IsDisplayed;
    public void Show(ItemContainer _stash) { m_stash = _stash; IsDisplayed = true; }
    public void Hide() => IsDisplayed = false;
    public void PutItem(Item _item) => m_stash.AddItem(_item);
}

public partial class CharacterUI { public StashPanel StashPanel; }
public partial class PhotonView { public int ownerId; }
public static partial class PhotonNetwork { public static PhotonPlayer masterClient; }
