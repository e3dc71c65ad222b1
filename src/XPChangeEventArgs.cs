/*
 * Event args carrying an XP difference plus the ReceiveXPEvent behind it.
 */
using System;

public class XPChangeEventArgs : EventArgs {
	public int Difference;
	public ReceiveXPEvent ReceiveEvent;

	public XPChangeEventArgs(int diff, ReceiveXPEvent receiveEvent) {
		Difference = diff;
		ReceiveEvent = receiveEvent;
	}
}
