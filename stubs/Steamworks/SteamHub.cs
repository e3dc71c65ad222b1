// Stand-in for Bolt's Steam lobby helpers (SteamHub, SteamHubLobby): lobbies live in this process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Steamworks;

/// <summary>
/// Lobby records sit in one static dictionary keyed by ID and shared by every SteamHubLobby handle.
/// Each handle looks its record up again on every call, so once the last member has left, reads
/// give defaults and writes do nothing. Create, join, list refresh and chat delivery queue their
/// work with SteamAPI.Post, so the registered Lobby_Callbacks fire on a later callback run rather
/// than inside the call. Offline settings turn create and join into their failure callbacks and
/// make the refreshed list empty.
/// </summary>
public static class SteamHub
{
    public class Lobby_Callbacks
    {
        public Action<SteamHubLobby> LobbyCreated;
        public Action LobbyCreatedFailed;
        public Action<SteamHubLobby> LobbyEntered;
        public Action LobbyEnteredFailed;
        public Action LobbyListUpdated;
        public Action<LobbyChatMsg_t> LobbyChatMessage;
    }

    internal class Lobby
    {
        public CSteamID Id, Owner, Server;
        public int MaxMembers;
        public readonly List<CSteamID> Members = new List<CSteamID>();
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        public readonly List<KeyValuePair<CSteamID, byte[]>> Chat = new List<KeyValuePair<CSteamID, byte[]>>();
    }

    static readonly Dictionary<CSteamID, Lobby> lobbies = new Dictionary<CSteamID, Lobby>();
    static ulong lastLobby = 0x0186000000000000UL;
    static Lobby_Callbacks callbacks;

    public static SteamHubLobby LobbyActive { get; private set; }
    public static List<SteamHubLobby> LobbyList { get; private set; } = new List<SteamHubLobby>();

    internal static Lobby Find(CSteamID id) { lobbies.TryGetValue(id, out var l); return l; }
    static CSteamID Me { get { return SteamUser.GetSteamID(); } }

    public static void LobbyManager_Start(Lobby_Callbacks cb) { callbacks = cb; }
    public static void LobbyManager_Shutdown() { callbacks = null; }

    public static void Lobby_Create(bool friendsOnly, int maxMembers)
    {
        SteamAPI.Post(() =>
        {
            if (SteamSettings.Offline) { callbacks?.LobbyCreatedFailed?.Invoke(); return; }
            Lobby_LeaveActive();
            Lobby l = NewLobby(Me, maxMembers);
            LobbyActive = new SteamHubLobby { LobbyId = l.Id };
            callbacks?.LobbyCreated?.Invoke(LobbyActive);
        });
    }

    public static void Lobby_Join(SteamHubLobby lobby)
    {
        CSteamID id = lobby.LobbyId;
        SteamAPI.Post(() =>
        {
            Lobby l = Find(id);
            if (SteamSettings.Offline || l == null || l.Members.Count >= l.MaxMembers) { callbacks?.LobbyEnteredFailed?.Invoke(); return; }
            Lobby_LeaveActive();
            l.Members.Add(Me);
            LobbyActive = new SteamHubLobby { LobbyId = id };
            callbacks?.LobbyEntered?.Invoke(LobbyActive);
        });
    }

    // Leaving hands the lobby to the next member; the last one out closes it.
    public static void Lobby_LeaveActive()
    {
        if (LobbyActive == null) return;
        Lobby l = Find(LobbyActive.LobbyId);
        LobbyActive = null;
        if (l == null) return;
        l.Members.Remove(Me);
        if (l.Members.Count == 0) lobbies.Remove(l.Id);
        else if (l.Owner == Me) l.Owner = l.Members[0];
    }

    public static void Lobby_RefreshList()
    {
        SteamAPI.Post(() =>
        {
            var list = new List<SteamHubLobby>();
            if (!SteamSettings.Offline)
                foreach (CSteamID id in lobbies.Keys) list.Add(new SteamHubLobby { LobbyId = id });
            LobbyList = list;
            callbacks?.LobbyListUpdated?.Invoke();
        });
    }

    public static MemoryStream GetLobbyChatMessageData(LobbyChatMsg_t msg, out CSteamID sender)
    {
        Lobby l = Find(new CSteamID(msg.m_ulSteamIDLobby));
        if (l == null || msg.m_iChatID >= l.Chat.Count) { sender = CSteamID.Nil; return new MemoryStream(); }
        var e = l.Chat[(int)msg.m_iChatID];
        sender = e.Key;
        return new MemoryStream(e.Value);
    }

    // A chat message goes to every member; this process hears it when the local user is one of them.
    internal static bool SendChat(CSteamID lobby, CSteamID user, byte[] data)
    {
        Lobby l = Find(lobby);
        if (l == null) return false;
        var msg = new LobbyChatMsg_t { m_ulSteamIDLobby = lobby.m_SteamID, m_ulSteamIDUser = user.m_SteamID,
            m_eChatEntryType = (byte)EChatEntryType.k_EChatEntryTypeChatMsg, m_iChatID = (uint)l.Chat.Count };
        l.Chat.Add(new KeyValuePair<CSteamID, byte[]>(user, (byte[])data.Clone()));
        if (l.Members.Contains(Me))
            SteamAPI.Post(() => callbacks?.LobbyChatMessage?.Invoke(msg));
        return true;
    }

    static Lobby NewLobby(CSteamID owner, int maxMembers)
    {
        var l = new Lobby { Id = new CSteamID(++lastLobby), Owner = owner, MaxMembers = maxMembers };
        l.Members.Add(owner);
        lobbies[l.Id] = l;
        return l;
    }

    internal static void Reset()
    {
        lobbies.Clear(); callbacks = null; LobbyActive = null; LobbyList = new List<SteamHubLobby>();
    }

    // For tests and the host: what other Steam users do.
    public static SteamHubLobby SimulateLobby(CSteamID owner, int maxMembers) { return new SteamHubLobby { LobbyId = NewLobby(owner, maxMembers).Id }; }
    public static void SimulateJoinRequest(CSteamID lobby, CSteamID friend)
    {
        SteamAPI.Post(() => Callback<GameLobbyJoinRequested_t>.Raise(new GameLobbyJoinRequested_t { m_steamIDLobby = lobby, m_steamIDFriend = friend }));
    }
    public static bool SimulateChatMessage(CSteamID lobby, CSteamID user, byte[] data) { return SendChat(lobby, user, data); }
    public static List<KeyValuePair<CSteamID, byte[]>> GetLobbyChatLog(CSteamID lobby)
    {
        Lobby l = Find(lobby);
        return l == null ? new List<KeyValuePair<CSteamID, byte[]>>() : new List<KeyValuePair<CSteamID, byte[]>>(l.Chat);
    }
}

public class SteamHubLobby
{
    public CSteamID LobbyId { get; set; }

    SteamHub.Lobby Record { get { return SteamHub.Find(LobbyId); } }

    public bool IsOwner { get { var l = Record; return l != null && l.Owner == SteamUser.GetSteamID(); } }

    public CSteamID ServerId
    {
        get { var l = Record; return l == null ? CSteamID.Nil : l.Server; }
        set { var l = Record; if (l != null) l.Server = value; }
    }

    // Lobby data is kept as text, as Steam keeps it.
    public void SetData<T>(string key, T value)
    {
        var l = Record;
        if (l != null) l.Data[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public T GetData<T>(string key)
    {
        var l = Record;
        string s = l != null && l.Data.TryGetValue(key, out var v) ? v : "";
        if (typeof(T) == typeof(string)) return (T)(object)s;
        return s == "" ? default(T) : (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
    }

    public bool sendChatMessage(byte[] data)
    {
        var l = Record;
        return l != null && l.Members.Contains(SteamUser.GetSteamID()) && SteamHub.SendChat(LobbyId, SteamUser.GetSteamID(), data);
    }
}
