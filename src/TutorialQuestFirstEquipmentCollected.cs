/// <summary>
/// A tutorial quest that finishes when an inventory change involves equipment. It listens to
/// inventory events between OnInit and OnDeInit, and its reward shows a message while TutorialMode
/// is set.
/// </summary>
[Quest("TutorialFirstEquipmentCollected", true)]
public class TutorialQuestFirstEquipmentCollected : BaseQuest
{
	public override bool SaveData => false;
	public override bool HideInQuestLog => true;

	protected override void OnInit()
	{
		EventManager.Instance.addListener(myPlayer, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, OnInventoryChange);
	}

	protected override void OnDeInit()
	{
		EventManager.Instance.remListener(myPlayer, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, OnInventoryChange);
	}

	private void OnInventoryChange(WorldEntity entity, BaseEvent be)
	{
		InventoryChangedEvent ice = be as InventoryChangedEvent;
		if (ice == null) return;
		// Either an auto-equip or an attached equipment item counts, so the first picked-up gear
		// finishes the quest.
		if (ice.AutoEquip || ice.ItemEquipment != null)
		{
			setFinished();
		}
	}

	protected override void OnReward()
	{
		myPlayer.TutorialMode = true;
		WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.FirstEquipmentCollected"),
			delegate
			{
				myPlayer.TutorialMode = false;
			});
	}
}
