/// <summary>
/// A tutorial quest that finishes on the first kill credited to this player, using kill events it
/// listens to between OnInit and OnDeInit. Its reward shows a message while TutorialMode is set.
/// </summary>
[Quest("TutorialFirstEnemyKilled", true)]
public class TutorialQuestFirstEnemyKilled : BaseQuest
{
	public override bool SaveData => false;
	public override bool HideInQuestLog => true;

	protected override void OnInit()
	{
		EventManager.Instance.addListener(myPlayer, EventManager.EConditionType.Post,
			EventManager.EEventType.KillEvent, OnKill);
	}

	protected override void OnDeInit()
	{
		EventManager.Instance.remListener(myPlayer, EventManager.EConditionType.Post,
			EventManager.EEventType.KillEvent, OnKill);
	}

	private void OnKill(WorldEntity entity, BaseEvent be)
	{
		KillEvent ke = be as KillEvent;
		if (ke == null) return;
		// Kills by any other entity are ignored.
		if (ke.Who == myPlayer)
		{
			setFinished();
		}
	}

	protected override void OnReward()
	{
		myPlayer.TutorialMode = true;
		WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.FirstEnemyKilled"),
			delegate
			{
				myPlayer.TutorialMode = false;
			});
	}
}
