using UdpKit;
using Bolt;

/// <summary>
/// Represents a DisconnectReason you send to a player, when he gets disconnected.
/// </summary>
public class ConnectionDisconnectToken : IProtocolToken
{
    /// <summary>
    /// Sent as an int. Unknown is 0, which is what a token built with the empty constructor
    /// carries.
    /// </summary>
    public enum EDisconnectReason
    {
        Unknown,
        AuthTicketFailed,
        AuthTicketCanceled,
        ServerShutdown
    }

    public ConnectionDisconnectToken()
    {
    }

    public ConnectionDisconnectToken(EDisconnectReason reason)
    {
        Reason = reason;
    }

    public EDisconnectReason Reason { get; private set; }

    public void Read(UdpPacket packet)
    {
        // The int is cast without range checks, so values outside the enum survive as raw numbers.
        Reason = (EDisconnectReason)packet.ReadInt();
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteInt((int)Reason);
    }

}
