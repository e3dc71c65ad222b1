/*
 * A hidden, unsaved tutorial quest. It waits until the player has finished loading, then polls
 * once per second until the UI cursor is no longer enabled, and then finishes. Its reward shows
 * two chained tutorial message windows, with tutorial mode on until the second one is closed.
 */
using System.Collections.Generic;

[Quest("TutorialStartup", true)]
public class TutorialQuestStartup : BaseQuest
{
    private List<BaseQuest> m_loadedQuestList;
    private int m_timeID;

    public override bool SaveData { get { return false; } }

    public override bool HideInQuestLog
    {
        get { return true; }
    }

    protected override void OnInit()
    {
        // A player already loaded gets the check started immediately. Otherwise the check starts
        // when the loading mode changes.
        if (myPlayer.IsLoading) {
            myPlayer.OnLoadingModeChanged += LoadingFinished;
        } else {
            LoadingFinished(myPlayer, null);
        }
    }

    protected override void OnDeInit()
    {
        myPlayer.OnLoadingModeChanged -= LoadingFinished;
    }


    void LoadingFinished(object sender, System.EventArgs e)
    {
        m_timeID = BaseManager <SGTimeManager>.Instance.addTimedCall(WaitForNoOpenedWindows, 1f, false);
    }

    void WaitForNoOpenedWindows()
    {
        if (BaseManager <UIManager>.Instance.isCursorEnabled()) {
            // Reschedules the same timed call by its stored ID instead of adding a new one. This
            // keeps a single pending poll.
            BaseManager <SGTimeManager>.Instance.setTimedCall(m_timeID, 1f);
        } else {
            m_timeID = -1;
            setFinished();
        }
    }


    protected override void OnReward()
    {
        myPlayer.TutorialMode = true;
        WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.Startup0"), o => {
            WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.Startup1"), p => {
                myPlayer.TutorialMode = false;
            }, null);
        }, null);
    }
}
