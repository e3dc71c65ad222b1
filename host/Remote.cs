// The other machine, played by typed `remote ...` lines through the stand-ins' hooks (one process stays one peer): a friend
// hosting a game that this process joins, clients on other machines joining this process's server, a lost Steam connection.
// What this process sends to the other machine (events, streams, entities put in its scope) is logged each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using UdpKit;
using UnityEngine;

namespace Host
{
    public static class Remote
    {
        const ulong FriendId = 76561190000000042UL; // the friend who hosts; joining clients are the next Steam users
        static readonly Dictionary<string, BoltConnection> clients = new Dictionary<string, BoltConnection>();
        static readonly List<string> users = new List<string>(); // a client's Steam user: FriendId + its place here
        static readonly Dictionary<BoltConnection, (string name, int sent, HashSet<BoltEntity> scope, bool on)> watched = new Dictionary<BoltConnection, (string, int, HashSet<BoltEntity>, bool)>();
        static readonly Dictionary<BoltConnection, HashSet<Uniblocks.Index>> asked = new Dictionary<BoltConnection, HashSet<Uniblocks.Index>>(); // a client's chunks asked for
        static float requestTime;
        static SteamHubLobby lobby;
        static int lobbyRead;
        static RequestLoginToken login;
        static BoltConnection given;
        static SessionObjectEntity session;
        static int requestsRead;

        public static void Reset()
        {
            clients.Clear(); watched.Clear(); users.Clear(); asked.Clear();
            lobby = null; login = null; given = null; session = null; lobbyRead = requestsRead = 0; requestTime = 0f;
        }

        public static int Execute(string line)
        {
            string[] a = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string name = a.Length > 1 ? a[1] : "";
            switch (a.Length > 0 ? a[0] : "")
            {
                case "lobby": FriendHosts(a.Length > 1 ? a[1] : "QX7K2M"); return 1;
                case "invite":
                    if (lobby == null) Debug.LogWarning("No friend's lobby: remote lobby first");
                    else SteamHub.SimulateJoinRequest(lobby.LobbyId, new CSteamID(FriendId));
                    return 1;
                case "join": Join(name, a.Length > 2 ? a[2] : "", false); return 1;
                case "forge": Join(name, a.Length > 2 ? a[2] : "", true); return 1;
                case "say": Client(name)?.ReceiveEvent(new EventChatMessage { Message = a.Length > 2 ? a[2] : "" }); return 1;
                case "leave": Client(name)?.Disconnect(); return 1;
                case "lost": SteamPeer.SimulateConnectionLost(); return 1;
                default: Debug.LogWarning("Unknown remote line: " + line); return 0;
            }
        }

        static BoltConnection Client(string name)
        {
            if (clients.TryGetValue(name, out BoltConnection c)) return c;
            Debug.LogWarning("No remote client named " + name);
            return null;
        }

        // A friend's game: its lobby (with invite code and server) and the server that lets this process's client in.
        static void FriendHosts(string code)
        {
            lobby = SteamHub.SimulateLobby(new CSteamID(FriendId), 4);
            lobby.ServerId = new CSteamID(FriendId);
            lobby.SetData("name", "Friends Game");
            lobby.SetData("invitecode", code);
            lobbyRead = 0;
            BoltNetwork.RemoteServer = (endpoint, token) =>
            {
                // Its game has no password: it checks the login token's hash of "" as the game's isCorrectPW does.
                login = token as RequestLoginToken;
                bool ok = login != null && login.ServerPassword == CUtils.ConvertMD5ToString(CUtils.CreateMD5("" + login.rndAuthToken));
                Debug.Log("[remote Friend] " + (ok ? "lets " + login.MyCharacter.Customization.Name + " in" : "refuses the login"));
                return (ok, ok ? new ConnectionAcceptToken() : new ConnectionRefuseToken(ConnectionRefuseToken.ERefuseReason.PasswordIncorrect));
            };
            Debug.Log("[remote Friend] hosts lobby " + lobby.LobbyId + " with invite code " + code);
        }

        // A client on another machine (the next Steam user) logs in with its character, the server password and its own
        // Steam ticket, or a ticket Steam made for someone else.
        static void Join(string name, string password, bool forged)
        {
            if (!BoltNetwork.isServer) { Debug.LogWarning("No server here to join"); return; }
            if (!users.Contains(name)) users.Add(name);
            ulong me = SteamSettings.UserId, id = FriendId + 1 + (ulong)users.IndexOf(name);
            var ticket = new IDTicket();
            ticket.setSteamID(new CSteamID(id));
            SteamSettings.UserId = forged ? id + 1000 : id;
            ticket.loadSteamAuthSessionTicket(null);
            SteamSettings.UserId = me;
            var custom = new CharacterCustomizationToken(name, ESpeciesGender.Female, Color.white, Color.white, Color.white, Color.white, 0,
                EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin);
            int rnd = new System.Random().Next(); // its own machine's roll, not this game's seeded one
            BoltConnection c = BoltNetwork.ConnectRemoteClient(new RequestLoginToken { MyCharacter = new DBCharacter((int)id, ticket, custom, false),
                rndAuthToken = rnd, ServerPassword = CUtils.ConvertMD5ToString(CUtils.CreateMD5(password + rnd)) });
            if (c.Refused) { Debug.Log("[remote " + name + "] refused " + Describe(c.RefuseToken)); return; }
            Debug.Log("[remote " + name + "] connected");
            clients[name] = c;
            watched[c] = (name, 0, new HashSet<BoltEntity>(), true);
            c.ReceiveEvent(new EventGetDevAccess()); // the client's game asks for developer access; the server keeps it for its own player
        }

        /// <summary>Each frame: the friend's game answers and hands out what its server gives, the clients ask for chunks; what was sent is logged.</summary>
        public static void Frame()
        {
            if (lobby != null) FriendAnswers();
            if ((requestTime -= Time.deltaTime) < 0f) { requestTime = CGlobals.NETWORK_REQUEST_TIME; ClientsAskForChunks(); }
            foreach (BoltConnection c in watched.Keys.ToArray())
            {
                var (name, sent, scope, on) = watched[c];
                string who = "[remote " + name + "] ";
                if (c.IsConnected != on) Debug.Log(who + (c.IsConnected ? "connected" : "disconnected " + (c.DisconnectToken == null ? "" : Describe(c.DisconnectToken))).TrimEnd());
                if (sent > c.Outbox.Count) sent = 0;
                foreach (object o in c.Outbox.Skip(sent).Where(o => !(o is Bolt.Command))) Debug.Log(who + "gets " + Describe(o));
                foreach (BoltEntity e in c.ScopedEntities.Except(scope)) Debug.Log(who + "gets " + e.name + " " + e.networkId + " in scope");
                foreach (BoltEntity e in scope.Except(c.ScopedEntities)) Debug.Log(who + "loses " + (e != null ? e.name : "an entity") + " from scope");
                watched[c] = (name, c.Outbox.Count, new HashSet<BoltEntity>(c.ScopedEntities), c.IsConnected);
            }
        }

        // Each joined client's game (its MultiplayerChunkManager's client half) asks for at most 25 chunks every 0.2 s: those
        // around its player within its spawn distance and height range, nearest first, each once.
        static void ClientsAskForChunks()
        {
            int d = Uniblocks.Engine.ChunkSpawnDistance, h = Uniblocks.Engine.HeightRange;
            foreach (BoltConnection c in clients.Values.Where(c => c.IsConnected))
            {
                global::Player player = GameVars.Session.getCharacter(c)?.MyPlayer;
                if (player == null) continue;
                if (!asked.TryGetValue(c, out HashSet<Uniblocks.Index> done)) asked[c] = done = new HashSet<Uniblocks.Index>();
                Uniblocks.Index at = player.ChunkPosition;
                Uniblocks.Index[] next = (from x in Enumerable.Range(-d, 2 * d + 1) from z in Enumerable.Range(-d, 2 * d + 1) from y in Enumerable.Range(-h, 2 * h + 1)
                                          where x * x + z * z <= d * d && at.y + y >= 0 orderby x * x + z * z, Math.Abs(y)
                                          select new Uniblocks.Index(at.x + x, at.y + y, at.z + z)).Where(i => !done.Contains(i)).Take(CGlobals.NETWORK_MAX_CHUNKS_PER_REQUEST).ToArray();
                if (next.Length == 0) continue;
                done.UnionWith(next);
                c.ReceiveEvent(new EventReceiveChunk { ChunkPositions = new ChunkListToken { ChunkList = next } });
            }
        }

        // The friend's game: it answers the level request (lobby message 1) with the levels its world keeps of the listed
        // characters (none yet); once its server has let this client in, it gives the client its player (control, biome),
        // streams the character it keeps, puts its session object in scope and writes that object's state.
        static void FriendAnswers()
        {
            var chat = SteamHub.GetLobbyChatLog(lobby.LobbyId);
            for (; lobbyRead < chat.Count; lobbyRead++)
            {
                var (from, data) = (chat[lobbyRead].Key, chat[lobbyRead].Value);
                if (from.m_SteamID == FriendId || data.Length == 0 || data[0] != 1) continue;
                var answer = new MemoryStream();
                answer.WriteToStream((byte)2);
                answer.WriteToStream(from.m_SteamID);
                answer.WriteToStream(0);
                SteamHub.SimulateChatMessage(lobby.LobbyId, new CSteamID(FriendId), answer.ToArray());
                Debug.Log("[remote Friend] answers the level request");
            }
            BoltConnection server = BoltNetwork.server;
            if (server != null && server != given && login != null)
            {
                given = server;
                requestsRead = server.Outbox.Count;
                watched[server] = ("Friend", server.Outbox.Count, new HashSet<BoltEntity>(), true);
                DBCharacter character = login.MyCharacter;
                BoltEntity player = server.ReceiveEntity(BoltPrefabs.Human, character.LastPosition, Quaternion.identity, true,
                    new WorldBiomeToken { BiomeType = typeof(WorldBiomeMiddleagesFarm).ToString(), BiomeCoord = new Index2D(0, 0), Level = 1 }); // where a world starts
                player.GetComponent<MultiplayerPlayerEntity>().state.Customization = character.Customization;
                player.GetComponent<MultiplayerPlayerEntity>().state.Name = character.Customization.Name;
                var data = new MemoryStream();
                CUtils.WriteToStream(data, MultiplayerGameManager.GAMECHANNEL_ID_CHARACTER);
                character.Serialize(data);
                Arrive(server, MultiplayerGameManager.GameDataChannel, data.ToArray());
                session = server.ReceiveEntity(BoltPrefabs.SessionObject, Vector3.zero, Quaternion.identity).GetComponent<SessionObjectEntity>();
            }
            // Chunk requests: the friend's world is not on this machine, so its server's answer is each chunk empty (the game's
            // chunk format: version 0, biome, top chunk, empty, no objects of either kind), split as its game splits a stream.
            if (server != null && server == given)
            {
                if (requestsRead > server.Outbox.Count) requestsRead = 0;
                foreach (EventReceiveChunk e in server.Outbox.Skip(requestsRead).OfType<EventReceiveChunk>().ToList())
                    foreach (Uniblocks.Index index in ((ChunkListToken)e.ChunkPositions).ChunkList)
                    {
                        var chunk = new MemoryStream();
                        chunk.WriteToStream(index);
                        chunk.WriteToStream(15);
                        chunk.WriteToStream((byte)0);
                        chunk.WriteToStream((int)EBiomes.Middleages);
                        chunk.WriteToStream(false);
                        chunk.WriteToStream(true);
                        chunk.WriteToStream(0); // no objects
                        chunk.WriteToStream(0);
                        Arrive(server, MultiplayerGameManager.ChunkDataChannel, chunk.ToArray());
                    }
                requestsRead = server.Outbox.Count;
            }
            // The session object's state as the friend's server writes it: its clock, its players (the friend and this client).
            if (session != null && session.entity != null && session.entity.isAttached)
            {
                session.state.Time = 10f;
                session.state.PlayerCount = 2;
            }
        }

        // A stream from the friend's server: split as its game splits it; the parts arrive, they are not sent from here.
        static void Arrive(BoltConnection server, UdpChannelName channel, byte[] data)
        {
            int n = server.Outbox.Count;
            MultiplayerGameManager.StreamBytes(server, channel, data);
            foreach (UdpStreamData part in server.Outbox.Skip(n).Cast<UdpStreamData>()) server.ReceiveStream(part.Channel, part.Data);
            server.Outbox.RemoveRange(n, server.Outbox.Count - n);
        }

        // An event with its fields, a token with its values, a stream part with its channel and size.
        static string Describe(object o)
        {
            if (o is UdpStreamData d) return "stream " + d.Channel.Name + " (" + d.Data.Length + " bytes)";
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            var values = o.GetType().GetFields(flags).Select(f => (f.Name, f.GetValue(o)))
                .Concat(o.GetType().GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0).Select(p => (p.Name, p.GetValue(o))));
            return o.GetType().Name + " {" + string.Join(", ", values.Select(v => v.Item1 + "=" + (v.Item2 switch {
                Bolt.IProtocolToken t => Describe(t), Array a => "[" + a.Length + "]", System.Collections.ICollection c => "[" + c.Count + "]", var x => x }))) + "}";
        }
    }
}
