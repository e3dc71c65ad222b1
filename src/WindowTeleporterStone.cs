/*
 * Lists teleporter destinations: setItemList replaces all rows with one per definition, with its
 * name localized, and Show opens the window with its scrollbar reset to 1. Success and failure
 * sounds are taken from IngameMenuScreen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class WindowTeleporterStone : MonoBehaviour
{
    public static WindowTeleporterStone Instance;

    public Transform ItemListParent;
    public Scrollbar VerticalScrollbar;

    private UIWindow m_window;

    public bool IsShowing { get { return m_window.IsOpen; } }

    void Awake()
    {
        Instance = this;
        m_window = GetComponent<UIWindow>();
    }

    public void Show()
    {
        m_window.Show();
        VerticalScrollbar.value = 1;
    }

    public void Hide()
    {
        m_window.Hide();
    }

    public void setItemList(List<TeleporterStoneWindowManager.TeleporterDefinition> teleporterList)
    {
        resetItemList();

        foreach (var def in teleporterList)
        {
            var newEntry = UITeleportTargetEntry.create();
            newEntry.SetItem(def.ID, UIManager.GetLngInterface(def.Name), def.BiomeCoord, def.Price);
            // Passing false keeps the entry's local layout values when it is attached to the list.
            newEntry.transform.SetParent(ItemListParent, false);
        }
    }

    void resetItemList()
    {
        while (ItemListParent.childCount > 0)
        {
            var child = ItemListParent.GetChild(0);
            // Detached first because Destroy takes effect only at the end of the frame; otherwise
            // childCount would not drop and the loop would not end.
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    public void PlaySound_TeleportSuccess()
    {
        // A successful teleport plays the sell success sound.
        IngameMenuScreen.Instance.PlaySound_SellSuccess();
    }

    public void PlaySound_TeleportFail()
    {
        IngameMenuScreen.Instance.PlaySound_Fail();
    }
}
