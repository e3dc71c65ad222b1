/// <summary>
/// A tutorial quest that finishes when the player's level changes to 2 or higher. It hooks the
/// player's OnLevelChanged event between OnInit and OnDeInit.
/// </summary>
[Quest("TutorialLevelUp", true)]
public class TutorialQuestLevelUp : BaseQuest
{
	public override bool SaveData => false;
	public override bool HideInQuestLog => true;

	protected override void OnInit()
	{
		myPlayer.OnLevelChanged += OnLevelChanged;
	}

	protected override void OnDeInit()
	{
		myPlayer.OnLevelChanged -= OnLevelChanged;
	}

	private void OnLevelChanged(object sender, LevelChangeEventArgs e)
	{
		// This reads the player's current level rather than the event data, so any level change
		// that ends at 2 or above finishes the quest.
		if (myPlayer.Level >= 2)
		{
			setFinished();
		}
	}

	protected override void OnReward()
	{
		myPlayer.TutorialMode = true;
		WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.LevelUp"),
			delegate
			{
				myPlayer.TutorialMode = false;
			});
	}
}
