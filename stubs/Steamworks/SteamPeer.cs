// Stand-in for Bolt's Steam peer helpers (SteamPeer, SteamPlatform, CSteamID.ToEndPoint): the Steam side of hosting and joining.
using System;
using Steamworks;
using UdpKit;

public class SteamPeer
{
    public class Settings
    {
        public int Host_Address;
        public int Host_GamePort;
        public string Product_Name;
        public string Product_Description;
        public string Product_Version;
    }

    public class Callbacks
    {
        public Action<CSteamID> Host_Connected;
        public Action Host_Disconnected;
        public Action Host_Failed;
        public Action Client_ConnectFailed;
    }

    static SteamPeer instance;
    Settings m_settings;
    Callbacks m_callbacks;
    bool m_isHost;

    public static bool hasInstance { get { return instance != null; } }

    // The host's server is this process's user: Host_Connected brings its ID on the next callback run.
    public static void StartHost(Settings settings, Callbacks callbacks)
    {
        var p = instance = new SteamPeer { m_settings = settings, m_callbacks = callbacks, m_isHost = true };
        SteamAPI.Post(() =>
        {
            if (instance != p) return;
            if (SteamSettings.Offline) p.m_callbacks.Host_Failed?.Invoke();
            else p.m_callbacks.Host_Connected?.Invoke(SteamUser.GetSteamID());
        });
    }

    public static void StartClient(Settings settings, Callbacks callbacks)
    {
        instance = new SteamPeer { m_settings = settings, m_callbacks = callbacks };
    }

    public static void Shutdown() { instance = null; }

    // For tests and the host: the Steam connection drops (Host_Disconnected on a host, Client_ConnectFailed on a client).
    public static void SimulateConnectionLost()
    {
        var p = instance;
        if (p == null) return;
        SteamAPI.Post(() =>
        {
            if (instance != p) return;
            if (p.m_isHost) p.m_callbacks.Host_Disconnected?.Invoke();
            else p.m_callbacks.Client_ConnectFailed?.Invoke();
        });
    }
}

// Bolt's transport over Steam: endpoints are Steam IDs (see ToEndPoint).
public class SteamPlatform : UdpPlatform
{
}

public static class SteamPlatformExtensions
{
    // A Steam ID as an endpoint: its low 32 bits as the address, the next 16 as the port.
    public static UdpEndPoint ToEndPoint(this CSteamID id)
    {
        return new UdpEndPoint(new UdpIPv4Address((uint)id.m_SteamID), (ushort)(id.m_SteamID >> 32));
    }
}
