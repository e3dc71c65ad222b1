using System;
using System.Collections.Generic;

/// <summary>
/// A tutorial quest that finishes once at least two players are present and the local player has
/// finished loading. It then waits until no window has the cursor enabled, and its reward message
/// depends on whether this session is the server or a client.
/// </summary>
[Quest("TutorialMultiplayer", true)]
public class TutorialQuestMultiplayer : BaseQuest
{
	public override bool SaveData => false;
	public override bool HideInQuestLog => true;

	private List<BaseQuest> m_loadedQuestList;

	protected override void OnInit()
	{
        MultiplayerGameManager.OnClientsChanged += OnCheckFinish;
        myPlayer.OnLoadingModeChanged += OnCheckFinish;
	}

	protected override void OnDeInit()
	{
		MultiplayerGameManager.OnClientsChanged -= OnCheckFinish;
		myPlayer.OnLoadingModeChanged -= OnCheckFinish;
	}

	private void OnCheckFinish(object sender, EventArgs e)
	{
		// The check reruns whenever the client list or the loading mode changes, and returns early
		// until all three conditions hold.
		if (EntityManager.Instance.CountPlayers < 2 || myPlayer == null || myPlayer.IsLoading) return;
		m_timeID = SGTimeManager.Instance.addTimedCall(WaitForNoOpenedWindows, 1.0f, false);
	}

	int m_timeID;

	void WaitForNoOpenedWindows()
	{
		// An enabled cursor delays completion, and the call is checked again every second.
		if (UIManager.Instance.isCursorEnabled())
		{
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
		// The message key gets the suffix "Server" or "Client" depending on the session role.
		WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Tutorial"), UIManager.GetLngInterface("Tutorial.Multiplayer" + (GameVars.Session.IsServer ? "Server" : "Client")),
			delegate
			{
				myPlayer.TutorialMode = false;
			});
	}
}
