/// <summary>
/// Requires implementers to expose a read-only Photon Hashtable of custom room properties.
/// </summary>
public interface IBoltPhotonCloudRoomProperties
{

    ExitGames.Client.Photon.Hashtable CustomRoomProperties
    {
        get;
    }

}
