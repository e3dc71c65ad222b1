/*
 * Carries no data: Read and Write are empty, so the token adds nothing to the packet.
 */
using UdpKit;
using Bolt;

public class ConnectionAcceptToken : IProtocolToken
{
    public ConnectionAcceptToken()
    {
    }

    public void Read(UdpPacket packet)
    {
    }

    public void Write(UdpPacket packet)
    {
    }
}
