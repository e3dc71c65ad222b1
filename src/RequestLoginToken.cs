/*
 * Carries a login request: the password cut to 32 characters, a random auth token, the character's
 * random ID, its ID ticket and its customization, in that order. Read takes the same fields back
 * in the same order and rebuilds a DBCharacter from them, passing false.
 */
using UdpKit;
using Bolt;

public class RequestLoginToken : IProtocolToken
{
    public RequestLoginToken()
    {
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteString(ServerPassword.Substring(0, 32));
        packet.WriteInt(rndAuthToken);
        packet.WriteInt(MyCharacter.RandomID);
        MyCharacter.MyIDTicket.Write(packet);
        MyCharacter.Customization.Write(packet);
    }

    public void Read(UdpPacket packet)
    {
        ServerPassword = packet.ReadString();
        rndAuthToken = packet.ReadInt();
        int rnd = packet.ReadInt();
        IDTicket ticket = new IDTicket(packet);
        CharacterCustomizationToken cct = new CharacterCustomizationToken(packet);
        MyCharacter = new DBCharacter(rnd, ticket, cct, false);
    }

    public DBCharacter MyCharacter;
    public int rndAuthToken;
    public string ServerPassword;
}
