/// <summary>
/// A tutorial quest that finishes when an inventory change carries the item with ID "Potato". Its
/// reward shows two messages in sequence.
/// </summary>
[Quest("TutorialFirstIngredientCollected", true)]
public class TutorialQuestFirstIngredientCollected : BaseQuest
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
		// Events that have no counted item or no item are skipped before the ID is read.
		if (ice == null || ice.CountedItem == null || ice.CountedItem.Item == null) return;
		if (ice.CountedItem.Item.ID == "Potato")
		{
			setFinished();
		}
	}

	protected override void OnReward()
	{
		myPlayer.TutorialMode = true;
		WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.FirstIngredientCollected0"),
			delegate
			{
				// The second message opens from the first message's callback, so the two appear in
				// order. TutorialMode stays on until the second one is closed.
				WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.FirstIngredientCollected1"),
					delegate
					{
						myPlayer.TutorialMode = false;
					});
			});
	}
}
