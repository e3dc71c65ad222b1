/*
 * One teleport destination row showing a name with its biome coordinates and a cost. The button is
 * enabled by the player's gold at SetItem time. A click rechecks the gold and asks for
 * confirmation, and on yes the teleporter window manager teleports to the stored ID.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITeleportTargetEntry : MonoBehaviour {

    public UIButtonExtended Button;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Cost;

    protected TeleporterRegistry.TeleporterRegister myTeleportRegister;

    private string m_ID;
    

    private uint m_Price;

    public void SetItem(string id, string name, Index2D biomeCoord, uint cost) {
        m_ID = id;

        // For example, a name at coordinates 3, -2 is shown as "Name (3 / -2)".
        Name.text = name + " (" + biomeCoord.X + " / " + biomeCoord.Y + ")";

        m_Price = cost;

        Cost.text = m_Price.ToString();

        Button.interactable = enoughMoney();
    }

    private bool enoughMoney() {
        Player p = EntityManager.getCurrentPlayer();
        return p.Gold >= m_Price;
    }

    public void OnClick() {
        // Gold can change after SetItem, so the button's enabled state alone is not relied on.
        if (!enoughMoney()) {
            return;
        }

        WindowDialog.Instance.OpenConfirmation(CUtils.Format(
                   UIManager.GetLngInterface("Confirmation.Teleportation"),
                   Name.text, m_Price), OnDialogClick, null);
    }

    private void OnDialogClick(bool b, object value) {
        if (!b) {
            return;
        }

        BaseManager<TeleporterStoneWindowManager>.Instance.DoTeleport(m_ID);
    }

    public static UITeleportTargetEntry create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("TeleportTargetEntry"));
        return go.GetComponent<UITeleportTargetEntry>();
    }

}
