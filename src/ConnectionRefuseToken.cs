using UdpKit;
using Bolt;

/// <summary>
/// Represents a RefuseReason you send to a connecting player, when he gets refused.
/// </summary>
public class ConnectionRefuseToken : IProtocolToken
{
    /// <summary>
    /// Sent as an int. Unknown is 0, the value of a token built with the empty constructor.
    /// </summary>
    public enum ERefuseReason
    {
        Unknown,
        PasswordIncorrect,
        AlreadyLoggedIn
    }

    public ConnectionRefuseToken()
    {
    }

    public ConnectionRefuseToken(ERefuseReason reason)
    {
        Reason = reason;
    }

    public ERefuseReason Reason { get; private set; }

    public void Read(UdpPacket packet)
    {
        // The int is cast without range checks, so undefined reasons pass through as numbers.
        Reason = (ERefuseReason)packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteInt((int)Reason);
    }

}
