/*
 * Event args wrapping a ChangeGoldEvent; a null event reads as 0 gold with Bonus as the reason.
 */
using System;

public class GoldChangeEventArgs : EventArgs
{
	private ChangeGoldEvent m_event;

	public GoldChangeEventArgs(ChangeGoldEvent receiveEvent)
	{
		m_event = receiveEvent;
	}

	public int Difference {
		get
		{
			return m_event != null ? m_event.GoldChange : 0;
		}
	}

	public ECauseReason Reason {
		get
		{
			return m_event != null ? m_event.Reason : ECauseReason.Bonus;
		}
	}
}
