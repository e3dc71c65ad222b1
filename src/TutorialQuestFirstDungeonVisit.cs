/// <summary>
/// A tutorial quest that finishes once the player has teleported into a dungeon and loading has
/// ended. It polls the loading state every second through SGTimeManager, and its reward shows a
/// message while TutorialMode is set.
/// </summary>
[Quest("TutorialFirstDungeonVisit", true)]
public class TutorialQuestFirstDungeonVisit : BaseQuest
{
	public override bool SaveData => false;
	public override bool HideInQuestLog => true;

	protected override void OnInit()
	{
		EventManager.Instance.addListener(myPlayer, EventManager.EConditionType.Post,
			EventManager.EEventType.Teleport, OnTeleport);
	}

	protected override void OnDeInit()
	{
		EventManager.Instance.remListener(myPlayer, EventManager.EConditionType.Post,
			EventManager.EEventType.Teleport, OnTeleport);
	}

	private void OnTeleport(WorldEntity entity, BaseEvent be)
	{
		TeleportEvent te = be as TeleportEvent;
		if (te == null) return;
		// Teleports without a dungeon ID do not start the wait.
		if (!string.IsNullOrEmpty(te.DungeonID))
		{
			m_timeID = SGTimeManager.Instance.addTimedCall(WaitForLoadingFinished, 1.0f, false);
		}
	}

	/// <summary>
	/// -1 means no wait is pending.
	/// </summary>
	int m_timeID = -1;

	void WaitForLoadingFinished()
	{
		if (m_timeID < 0) return;
		if (myPlayer.IsLoading)
		{
			// While the player is still loading, the same timed call is rescheduled to run again
			// one second later.
			SGTimeManager.Instance.setTimedCall(m_timeID, 1.0f);
		}
		else
		{
			m_timeID = -1;
			setFinished();
		}
	}

	protected override void OnReward()
	{
		myPlayer.TutorialMode = true;
		WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.FirstDungeonVisit"),
			delegate
			{
				myPlayer.TutorialMode = false;
			});
	}
}
