/*
 * A tutorial quest that finishes the first time the player's backpack window is shown, listening
 * to interface toggle events between OnInit and OnDeInit. Its reward sets TutorialMode while a
 * localized message is open, and the dialog callback clears it.
 */
using UnityEngine.UI;

[Quest("TutorialBackpackWindow", true)]
public class TutorialQuestBackpackWindow : BaseQuest
{

	/// <summary>
	/// Progress is kept through BaseQuest's PlayerPrefs flag rather than in saved quest data.
	/// </summary>
	public override bool SaveData => false;
	public override bool HideInQuestLog => true;

	protected override void OnInit()
	{
		EventManager.Instance.addListener(myPlayer, EventManager.EConditionType.Post,
			EventManager.EEventType.InterfaceToggleEvent, OnInterfaceToggle);
	}

	protected override void OnDeInit()
	{
		EventManager.Instance.remListener(myPlayer, EventManager.EConditionType.Post,
			EventManager.EEventType.InterfaceToggleEvent, OnInterfaceToggle);
	}

	private void OnInterfaceToggle(WorldEntity entity, BaseEvent be)
	{
		InterfaceToggleEvent ite = be as InterfaceToggleEvent;
		if (ite == null) return;
		// Closing events and other windows are ignored.
		if (ite.IsShowing && ite.WindowID == UIWindowID.Backpack)
		{
			setFinished();
		}
	}

	protected override void OnReward()
	{
		myPlayer.TutorialMode = true;
		WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.OpenedBackpack"),
			delegate
			{
				myPlayer.TutorialMode = false;
			});
	}
}
