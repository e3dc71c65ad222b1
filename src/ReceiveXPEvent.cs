/// <summary>
/// Carries an XP amount together with its cause; Reason can only be set inside the class.
/// </summary>
public class ReceiveXPEvent : BaseEvent
{
  public uint XPAmount;

  public ReceiveXPEvent(uint xpamount, ECauseReason reason)
  {
    this.XPAmount = xpamount;
    this.Reason = reason;
  }

  public ECauseReason Reason { get; private set; }
}
