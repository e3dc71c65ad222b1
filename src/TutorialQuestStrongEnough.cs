/// <summary>
/// A hidden, unsaved tutorial quest that completes once the player reaches level 3 or higher. The
/// level is checked on each level-change event while the quest is initialized. On reward, tutorial
/// mode is switched on for two chained message windows and switched off only when the second window
/// is closed.
/// </summary>
[Quest("TutorialStrongEnough", true)]
public class TutorialQuestStrongEnough : BaseQuest
{
    public override bool SaveData { get { return false; } }

    public override bool HideInQuestLog
    {
        get { return true; }
    }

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
        if (myPlayer.Level >= 3) {
            setFinished();
        }
    }

    protected override void OnReward()
    {
        myPlayer.TutorialMode = true;
        WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.StrongEnough0"), o => {
            WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.StrongEnough1"), p => {
                myPlayer.TutorialMode = false;
            }, null);
        }, null);
    }
}
