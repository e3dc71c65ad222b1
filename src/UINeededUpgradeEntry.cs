/*
 * Shows one recipe requirement in a slot: either an upgrade the player must own or a crafting
 * table the player must stand near. Both setters put a single item in the slot and check the
 * current player. They show the not-available marker when the requirement is unmet. They also set
 * a tooltip whose text key is a Have or Need prefix plus the requirement name.
 */
using UnityEngine;

public class UINeededUpgradeEntry : MonoBehaviour {

    public UISlotInterface UpgradeSlot;
    public GameObject GONA;
    public UITooltipDisplay Tooltip;

    private string m_upgrade;

	private ECraftingTable m_craftingTable;

	private void OnDestroy() {
        Tooltip.OnTooltip(false);
    }

	void setTooltip(string header, string text)
	{
		// Both flags are cleared because header and text arrive already localized, not as keys.
		Tooltip.HeaderIsKey = false;
		Tooltip.Header = header;
		Tooltip.TextIsKey = false;
		Tooltip.Text = text;
	}

	public void SetUpgrade(string upgrade) {
        m_upgrade = upgrade;

        UISlotObject so = UISlotObject.createSlotObject();
        so.setItem(new CountedItem(ItemDatabase.Instance.CreateItem(m_upgrade), 1));
        UpgradeSlot.Assign(so);

        Player p = EntityManager.getCurrentPlayer();
        bool has = p.UpgradeContainer.hasUpgrade(m_upgrade);

        GONA.SetActive(!has);
        if(has)
		{
			setTooltip(UIManager.GetLngInterface( "CraftingWindow.Recipe.Requirements" ), UIManager.GetLngInterface( "CraftingWindow.Upgrades.Have" + m_upgrade.ToString() ));
		}
		else{
			setTooltip(UIManager.GetLngInterface( "CraftingWindow.Recipe.Requirements" ), UIManager.GetLngInterface( "CraftingWindow.Upgrades.Need" + m_upgrade.ToString() ));
		}
    }

	public void NeedCraftingTable(ECraftingTable table)
	{
		m_craftingTable = table;

		UISlotObject so = UISlotObject.createSlotObject();
		// The table's enum name is used as the item ID, so each table value needs an item of that
		// name in the database.
		so.setItem(new CountedItem(ItemDatabase.Instance.CreateItem(m_craftingTable.ToString()), 1));
		UpgradeSlot.Assign(so);

		Player p = EntityManager.getCurrentPlayer();
		bool has = p.isCloseToCraftingTable(m_craftingTable);

		GONA.SetActive(!has);
		if(has)
		{
			setTooltip(UIManager.GetLngInterface( "CraftingWindow.Recipe.Requirements" ), UIManager.GetLngInterface( "CraftingWindow.Requirements.Have" + m_craftingTable.ToString() ));
		}
		else{
			setTooltip(UIManager.GetLngInterface( "CraftingWindow.Recipe.Requirements" ), UIManager.GetLngInterface( "CraftingWindow.Requirements.Need" + m_craftingTable.ToString()) );
		}
	}

    public static UINeededUpgradeEntry create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("NeededUpgradeEntry"));
        return go.GetComponent<UINeededUpgradeEntry>();
    }

}
