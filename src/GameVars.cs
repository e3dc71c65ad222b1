/*
 * Static session state for a networked game: hosting, joining, starting, saving, and returning to
 * the main menu. A server is started either directly over UDP, or through a Steam chain: lobby
 * creation, then a SteamPeer host, then a Bolt server on the Steam platform. Most Steam steps
 * report back through single-slot static callbacks that are cleared once they fire. Only the
 * server or singleplayer keeps the list of remote characters and checks their Steam auth. Clients
 * prove the password with a salted MD5 in their login token. The nested Account class holds the
 * local Steam ticket and works out the rank of a connection.
 */
using System;
using System.IO;
using UnityEngine;
using Bolt;
using UdpKit;
using Steamworks;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

#region GameVars

public static class GameVars
{
    public static class Session
    {
        static private EErrorType m_lastError;
        /// <summary>
        /// Read-once: returns the last stored reason and resets it to Unknown, so a second call
        /// without a new BackToMainMenu returns Unknown.
        /// </summary>
        static public EErrorType retrieveError()
        {
            EErrorType r = m_lastError;
            m_lastError = EErrorType.Unknown;
            return r;
        }

        /// <summary>
        /// Return true, if you are a server or singleplayer
        /// </summary>
        public static bool IsServerOrSingleplayer
        {
            get
            {
                // When Bolt is not running at all, the game counts as singleplayer and gets server
                // authority.
                return BoltNetwork.isServer || !BoltNetwork.isRunning;
            }
        }
        /// <summary>
        /// Return true, if you are a server
        /// </summary>
        public static bool IsServer
        {
            get
            {
                return BoltNetwork.isServer;
            }
        }
        /// <summary>
        /// Return true, if you are a client
        /// </summary>
        public static bool IsClient
        {
            get
            {
                return BoltNetwork.isClient;
            }
        }

        static private bool m_batchMode = false;
        /// <summary>
        /// TRUE, if you are running as headless server
        /// </summary>
        public static bool IsBatchmode
        {
            get { return m_batchMode; }
            set 
            {
                m_batchMode = value;
            }
        }
        static private bool m_secureServer = false;
        /// <summary>
        /// TRUE, if the Steamlogin will be checked
        /// </summary>
        public static bool SecureServer
        {
            get { return m_secureServer; }
            set 
            {
                m_secureServer = value;
                // Persists to PlayerPrefs under "SecureMode", which both host methods read back.
                // OnLobbyEntered writes the field directly, so a client's lobby-provided value is
                // never persisted.
                PlayerPrefs.SetInt("SecureMode", m_secureServer ? 1 : 0);
            }
        }
        /// <summary>
        /// Stays null until OnLobbyCreated generates a code for a hosted Steam lobby.
        /// </summary>
        static private string m_inviteCode = null;
        /// <summary>
        /// Return the current game invite code.
        /// </summary>
        public static string InviteCode
        {
            get { return m_inviteCode; }
        }

        public static bool IsIngame
        {
            get;
            set;
        }
        /// <summary>
        /// Hostname, IP or File
        /// </summary>
        public static string WorldName
        {
            get;
            private set;
        }

        public static string Password
        {
            get;
            private set;
        }

        public static CSteamID TargetSteamID
        {
            get;
            private set;
        }

        /// <summary>
        /// Handle returned by SGTimeManager.addTimedCall; -1 means no save timer was ever
        /// registered.
        /// </summary>
        static private int m_saveTimer = -1;
        /// <summary>
        /// Holds remote players only, keyed by their connection; the local player lives in
        /// MyCharacter. It is created by HostSession and HostSessionSteam, so it stays null on a
        /// client that never hosted.
        /// </summary>
        static private Dictionary<BoltConnection, DBCharacter> CharacterList;
        public static DBCharacter getCharacter(BoltConnection connection)
        {
            // A null connection stands for the local player.
            if (connection == null)
            {
                return MyCharacter;
            }
            DBCharacter character;
            // Needs CharacterList to exist, so this is only valid on a host when the connection is
            // non-null.
            if (CharacterList.TryGetValue(connection, out character))
            {
                return character;
            }
            return null;
        }

        public static BoltConnection getConnectionFromPlayer(Player p)
        {
            if (CharacterList == null)
            {
                return null;
            }
            // Linear scan that returns the first connection whose character owns the player, or
            // null if none does.
            foreach (KeyValuePair<BoltConnection, DBCharacter> kp in CharacterList)
            {
                if (kp.Value.MyPlayer == p)
                {
                    return kp.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Check if a character with the identifier is connected
        /// </summary>
        public static bool checkCharacter(string searchID)
        {
            // Compares getID(false) against every remote character; the local MyCharacter is not
            // checked.
            foreach (DBCharacter c in CharacterList.Values)
            {
                if (c.getID(false) == searchID)
                    return true;
            }
            return false;
        }

        public static bool isMe(NetworkId id)
        {
            if (MyCharacter == null) { return false; }
            // A detached entity has no usable network id, so the method answers false instead of
            // comparing.
            if (!MyCharacter.MyBoltEntity.isAttached) { return false; }
            return MyCharacter.MyBoltEntity.networkId == id;
        }

        /// <summary>
        /// Current char, if you need them
        /// </summary>
        public static DBCharacter MyCharacter
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts a new server
        /// </summary>
        static public void HostSession(DBCharacter character, string worldName, string password, ushort port)
        {
            // An absent "SecureMode" key reads as 0, so the server is not secure by default.
            m_secureServer = PlayerPrefs.GetInt("SecureMode", 0) == 1;
            WorldName = worldName;
            Password = password;
            Uniblocks.Engine.SetWorldName(worldName);
            Uniblocks.Engine.GetSeed();
            // A new dictionary drops any remote characters left from an earlier session.
            CharacterList = new Dictionary<BoltConnection, DBCharacter>();
            if (character != null)
            {
                // With no character, MyCharacter keeps whatever value it had before.
                MyCharacter = CharacterDatabase.Instance.LoadWorldCharacter(character);
            }

            // Listens on every local IPv4 address at the given port.
            BoltLauncher.StartServer(new UdpEndPoint(UdpIPv4Address.Any, port));
        }

        /// <summary>
        /// Starts a new server via Steam
        /// </summary>
        static public void HostSessionSteam(DBCharacter character, string worldName, string password)
        {
            // Returns silently when Steam is not in use, without setting an error or leaving the
            // menu.
            if (!GameVars.Account.UsingSteamAccount)
            {
                return;
            }
            m_secureServer = PlayerPrefs.GetInt("SecureMode", 0) == 1;
            WorldName = worldName;
            Password = password;
            Uniblocks.Engine.SetWorldName(worldName);
            Uniblocks.Engine.GetSeed();
            CharacterList = new Dictionary<BoltConnection, DBCharacter>();
            if (character != null)
            {
                MyCharacter = CharacterDatabase.Instance.LoadWorldCharacter(character);
            }

            // Order matters: the lobby must exist before the SteamPeer host starts, and Bolt
            // starts only once OnHostConnected reports success. A failure at either step leaves
            // through BackToMainMenu with its own error type.
            initLobbyManager();
            startLobby((bool b) =>
                {
                    if (b)
                    {
                        createHost((bool b2) =>
                            {
                                if (b2)
                                {
                                    BoltLauncher.SetUdpPlatform(new SteamPlatform());
                                    BoltLauncher.StartServer();
                                }
                                else
                                {
                                    BackToMainMenu(EErrorType.HostCreationFailed);
                                }
                            });
                    }
                    else
                    {
                        BackToMainMenu(EErrorType.LobbyCreationFailed);
                    }
                });
        }

        static public void HostDebugSession(DBCharacter character, string worldName, string password)
        {
            // Identical to hosting through Steam; no debug-specific setup happens here.
            HostSessionSteam(character, worldName, password);
        }

        /// <summary>
        /// Start a new client
        /// </summary>
        /// <param name="serverAddress"></param>
        static public void JoinSession(DBCharacter character, string serverAddress, string password)
        {
            MyCharacter = character;
            WorldName = serverAddress;
            // Clearing the Steam target makes StartSession connect by the given address.
            TargetSteamID = CSteamID.Nil;
            Password = password;
            BoltLauncher.StartClient();
        }

        /// <summary>
        /// Start a new client
        /// </summary>
        static public void JoinSessionSteam(Action<bool> result)
        {
            // The lobby comes from m_friendJoinRequestID, which is set by the command line or a
            // Steam join request. If it is Nil, joinLobby answers false at once.
            MyCharacter = null;
            WorldName = null;
            Password = string.Empty;
            initLobbyManager();
            joinLobby(m_friendJoinRequestID, (bool b) =>
                {
                    if (result != null)
                    {
                        result(b);
                    }
                });
        }
        static public void JoinSessionSteam(string invitecode, Action<bool> result)
        {
            Debug.LogWarning("Join a game via code [" + invitecode + "]");
            MyCharacter = null;
            WorldName = null;
            Password = string.Empty;
            initLobbyManager();
            // The handler is appended with +=. OnLobbyListUpdated clears cb_LobbyUpdate after one
            // call, so it only reacts to the next list refresh.
            cb_LobbyUpdate += () =>
            {
                Debug.Log("Lobby list refreshed");
                foreach(SteamHubLobby lobby in SteamHub.LobbyList)
                {
                    string lobbycode = lobby.GetData<string>("invitecode");
                    if(lobbycode == invitecode)
                    {
                        joinLobby(lobby.LobbyId, (bool b) =>
                        {
                            if (result != null)
                            {
                                result(b);
                            }
                        });
                        // Stops at the first lobby whose "invitecode" lobby data matches.
                        return;
                    }
                }
                // Reached when no listed lobby carries the code.
                result(false);
            };
            refreshLobbyList();
        }

        static public void JoinSteamGameServer(DBCharacter character)
        {
            // Uses the ServerId stored on the active lobby, which OnHostConnected sets on the
            // hosting side.
            TargetSteamID = SteamHub.LobbyActive.ServerId;
            MyCharacter = character;
            // startClient shuts down any running SteamPeer before starting a client peer.
            startClient();

            BoltLauncher.SetUdpPlatform(new SteamPlatform());
            BoltLauncher.StartClient();
        }

        static public void StartSession()
        {
            TalDoriaWorldGen.Init();
            // Saves every 300 seconds. SaveGame re-arms this same handle with its own interval
            // each time it runs.
            m_saveTimer = SGTimeManager.Instance.addTimedCall(SaveGame, 60 * 5.0f, true);
            if (IsServerOrSingleplayer)
            {
                IngameScreen.Instance.Init();
                // A headless server spawns no local player and counts as in game immediately.
                // Otherwise, loading begins and the local character spawns before nearby biomes
                // load.
                if (!IsBatchmode)
                {
                    IngameScreen.Instance.StartLoading();
                    SpawnPlayer();
                    TalDoriaWorldGen.LoadBiomesAroundPlayersAsync();
                }
                else
                {
                    IsIngame = true;
                }
            }
            else
            {
                // The client connects only after its Steam auth session ticket has loaded.
                Account.MyIDTicket.loadSteamAuthSessionTicket(() =>
                    {
                        RequestLoginToken token = new RequestLoginToken();
                        token.MyCharacter = MyCharacter;
                        // The random value salts the password hash. For example, Password "abc"
                        // with token 42 sends MD5("abc42"), and the server checks it with
                        // isCorrectPW using the same token from the login token.
                        token.rndAuthToken = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                        token.ServerPassword = getEncryptedPW(token.rndAuthToken);

                        // A non-empty address takes priority over a Steam ID. If neither is set,
                        // no connection is attempted.
                        if (!string.IsNullOrEmpty(WorldName))
                        {
                            BoltNetwork.Connect(UdpEndPoint.Parse(WorldName), token);
                        }
                        else if (TargetSteamID != CSteamID.Nil)
                        {
                            BoltNetwork.Connect(TargetSteamID.ToEndPoint(), token);
                        }
                    });
            }
        }

        static public void SpawnPlayer()
        {
            SpawnPlayer(null);
        }
        static public void SpawnPlayer(BoltConnection connection)
        {
            // Only a server or singleplayer may spawn; clients are refused with an error log.
            if (!IsServerOrSingleplayer)
            {
                Debug.LogError("Player spawning is only allowed on the server.");
                return;
            }

            if (connection == null)
            {
                //Local Player
                IsIngame = true;
                // Needs MyCharacter to be set, as done by the host methods when given a character.
                MyCharacter.SpawnPlayer();
                MyCharacter.MyBoltEntity.TakeControl();
            }
            else
            {
                //Remote Player
                RequestLoginToken token = (RequestLoginToken)connection.ConnectToken;
                DBCharacter character = CharacterDatabase.Instance.LoadWorldCharacter(token.MyCharacter);
                Debug.Log("IDTicket from client " + token.MyCharacter.Customization.Name + ": " + token.MyCharacter.MyIDTicket.getSpecialIdentifier(false));
                // Registering the character also starts its Steam auth session. A failed result
                // later disconnects the connection through the handlers below.
                addCharacter(connection, character);
                character.SpawnPlayer();
                // Control is handed over together with a protocol token for the biome at the
                // character's last saved position.
                character.MyBoltEntity.AssignControl(connection, TalDoriaWorldGen.getBiomeFromPosition(character.LastPosition).GetProtocolToken());
            }
        }

        static public void ChangeCharacter(DBCharacter newcharacter)
        {
            // Copies the new values into the existing MyCharacter object, so references to it held
            // elsewhere stay valid.
            MyCharacter.setValuesTo(newcharacter);
        }

        static public void addCharacter(BoltConnection bc, DBCharacter character)
        {
            // Dictionary.Add throws on a duplicate connection. The handlers and BoltConnection are
            // set before beginAuthSession, so a failing auth can disconnect the right peer.
            CharacterList.Add(bc, character);
            character.MyIDTicket.OnAuthResultChanged += OnAuthResultChanged;
            character.MyIDTicket.OnAuthResponseChanged += OnAuthResponseChanged;
            character.MyIDTicket.BoltConnection = bc;
            character.MyIDTicket.beginAuthSession();
        }

        static public void remCharacter(BoltConnection bc)
        {
            if (bc == null) { return; }
            DBCharacter character = getCharacter(bc);
            if (character == null) { return; }
            // Unsubscribing and clearing BoltConnection before ending the session means late auth
            // events cannot disconnect anything.
            character.MyIDTicket.OnAuthResultChanged -= OnAuthResultChanged;
            character.MyIDTicket.OnAuthResponseChanged -= OnAuthResponseChanged;
            character.MyIDTicket.BoltConnection = null;
            character.MyIDTicket.endAuthSession();
            CharacterList.Remove(bc);
        }
        static void OnAuthResultChanged(object sender, EventArgs args)
        {
            IDTicket authTicket = sender as IDTicket;
            if (authTicket == null) { return; }
            // Any result other than OK disconnects the player with AuthTicketFailed.
            if (authTicket.AuthResult != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
            {
                Debug.LogWarning("ticket.AuthResult = " + authTicket.AuthResult);
                if (authTicket.BoltConnection != null)
                {
                    authTicket.BoltConnection.Disconnect(new ConnectionDisconnectToken(ConnectionDisconnectToken.EDisconnectReason.AuthTicketFailed));
                }
            }
        }
        static void OnAuthResponseChanged(object sender, EventArgs args)
        {
            IDTicket authTicket = sender as IDTicket;
            if (authTicket == null) { return; }
            // Any response other than OK disconnects the player with AuthTicketCanceled.
            if (authTicket.AuthResponse != EAuthSessionResponse.k_EAuthSessionResponseOK)
            {
                Debug.LogWarning("ticket.AuthResponse = " + authTicket.AuthResponse);
                if (authTicket.BoltConnection != null)
                {
                    authTicket.BoltConnection.Disconnect(new ConnectionDisconnectToken(ConnectionDisconnectToken.EDisconnectReason.AuthTicketCanceled));
                }
            }
        }

        static public bool isCorrectPW(string pw, int rndAuthToken)
        {
            // Both sides must hold the same Password. Steam joins set it to empty, so they only
            // pass against a server hosted with an empty password.
            return (pw == getEncryptedPW(rndAuthToken));
        }

        static string getEncryptedPW(int rndAuthToken)
        {
            return CUtils.ConvertMD5ToString(CUtils.CreateMD5(Password + rndAuthToken.ToString()));
        }

        /// <summary>
        /// Reset the state, because we are returning to the main menu
        /// </summary>
        static public void ResetGameState()
        {
            // Clearing IsIngame first makes any later SaveGame call a no-op.
            IsIngame = false;

            if (IsClient)
            {
                // Only a client reloads the character database.
                CharacterDatabase.Instance.Reload();
            }
            
            TalDoriaWorldGen.DeInit();
            EntityManager.Instance.destroyAllEntities();
            DropManager.Instance.Reset();
            DungeonManager.Instance.Reset();
            ObjectPoolingManager.Instance.Reset();

            UIPositionSaver.Reset();            
            shutdownHostAndClient();
            deinitLobbyManager();
            // The save timer is only removed if one was registered.
            if (m_saveTimer >= 0)
                SGTimeManager.Instance.remTimedCall(m_saveTimer);     
        }

        static public void BackToMainMenu(EErrorType backToMainMenuReason)
        {
            // Stored for retrieveError to report once the main menu is shown.
            m_lastError = backToMainMenuReason;

            // Must run before ResetGameState, because SaveGame does nothing once IsIngame is
            // false.
            SaveGame(true);

            ResetGameState();
            UIManager.Instance.setCursorState(true);
            if (BoltNetwork.isRunning)
            {
                //shutting everything down, first disconnect all in network
                if (IsServer)
                {
                    // On a server, every connected client gets a ServerShutdown disconnect before
                    // Bolt stops.
                    foreach (BoltConnection bc in BoltNetwork.connections)
                    {
                        if (bc != null)
                            bc.Disconnect(new ConnectionDisconnectToken(ConnectionDisconnectToken.EDisconnectReason.ServerShutdown));
                    }
                }
                //wait a little until the disconnect packages are really sent
                SGTimeManager.Instance.addTimedCall(() =>
                    { 
                        Debug.Log("BoltLauncher.Shutdown"); 
                        BoltLauncher.Shutdown();
                    }, 0.6f, true);
            }
            
            //unload world infos hud from this scene otherwise it will stay
            LoadingScreen.WaitForLoading = true;

            Scene scene = SceneManager.GetSceneByName(CGlobals.SCENE_INGAME_MENU);
            // Only a valid, loaded in-game menu scene is unloaded.
            if (scene.IsValid() && scene.isLoaded)//need to wait until scene is loaded
            {
                SceneManager.UnloadSceneAsync(scene);
            }

            LoadingScreen.Instance.ChangeScene(CGlobals.SCENE_MENU_MAIN, false, () =>
            {

            });
        }

        static public void SaveGame()
        {
            SaveGame(false);
        }

        static public void SaveGame(bool instant)
        {
            // PlayerPrefs are flushed even when not in game.
            PlayerPrefs.Save();
            //not ingame, nothing to save
            if (!IsIngame)
                return;
            // Re-arms the timer: 300 s on a server or singleplayer, 60 s on a client. A client
            // saves nothing else.
            SGTimeManager.Instance.setTimedCall(m_saveTimer, IsServerOrSingleplayer ? 60 * 5.0f : 60 * 1.0f);

            if (IsServerOrSingleplayer)
            {
                CharacterDatabase.Instance.SaveWorldCharacter(MyCharacter);
                // Every remote character is saved as well as the local one.
                foreach (DBCharacter c in CharacterList.Values)
                {
                    CharacterDatabase.Instance.SaveWorldCharacter(c);
                }
                if (instant)
                {
                    Uniblocks.Engine.SaveWorldInstant();
                }
                else
                {
                    Uniblocks.Engine.SaveWorld();
                }
                TalDoriaWorldGen.SaveChangedBiomes();
                TalDoriaWorldGen.SaveWorldVars();

                // Writes MyCharacter back into the character database at the slot stored under
                // "CharacterListLastID", which PlayerPrefs reads as 0 when the key is absent.
                int index = PlayerPrefs.GetInt("CharacterListLastID");
                CharacterDatabase.Instance.setCharacter(index, MyCharacter);
                CharacterDatabase.Instance.Save();
            }
        }

        static public void SaveCharacter(DBCharacter character)
        {
            // Does nothing on a client; only a server or singleplayer saves characters.
            if (IsClient)
                return;
            CharacterDatabase.Instance.SaveWorldCharacter(character);
        }

        static private SteamHub.Lobby_Callbacks lobbyCallbacks;
        /// <summary>
        /// Builds a new callback set on every call and hands it to SteamHub. The host path and both
        /// join paths call this first.
        /// </summary>
        static void initLobbyManager()
        {            
            lobbyCallbacks = new SteamHub.Lobby_Callbacks();
            lobbyCallbacks.LobbyCreated += OnLobbyCreated;
            lobbyCallbacks.LobbyCreatedFailed += OnLobbyCreatedFailed;
            lobbyCallbacks.LobbyEntered += OnLobbyEntered;
            lobbyCallbacks.LobbyEnteredFailed += OnLobbyEnteredFailed;
            lobbyCallbacks.LobbyListUpdated += OnLobbyListUpdated;
            lobbyCallbacks.LobbyChatMessage += OnLobbyChatMessage;
            SteamHub.LobbyManager_Start(lobbyCallbacks);
        }

        static void deinitLobbyManager()
        {
            // leaveLobby clears a pending join request and any temporary levels before the manager
            // stops.
            leaveLobby();
            SteamHub.LobbyManager_Shutdown();
            
        }

        static void startLobby(Action<bool> answer)
        {
            // Single slot: a second call before the answer replaces the first callback.
            cb_StartLobby = answer;
            SteamHub.Lobby_Create(false, CGlobals.NETWORK_MAX_PLAYERS);
        }

        static Action<bool> cb_StartLobby = null;
        static void OnLobbyCreated(SteamHubLobby lobby)
        {
            // Publishes a fresh invite code, a display name made from the persona name plus "s
            // Game", and the secure flag as lobby data. JoinSessionSteam with a code matches on
            // the "invitecode" key.
            m_inviteCode = CUtils.CreateRandomInviteCode(CGlobals.NETWORK_INVITE_CODE_LENGTH);
            lobby.SetData<string>("name", SteamFriends.GetPersonaName() + "s Game");
            lobby.SetData<bool>("secure", SecureServer);
            lobby.SetData<string>("invitecode", m_inviteCode);

            if (cb_StartLobby != null)
            {
                cb_StartLobby(true);
            }
            cb_StartLobby = null;
        }
        static void OnLobbyCreatedFailed()
        {
            if (cb_StartLobby != null)
            {
                cb_StartLobby(false);
            }
            cb_StartLobby = null;
        }

        static void refreshLobbyList()
        {
            SteamHub.Lobby_RefreshList();
        }

        static Action<bool> cb_LobbyJoined = null;
        static Action<bool> cb_LevelRetrieved = null;
        static Action cb_LobbyUpdate = null;
        static void joinLobby(CSteamID lobbyID, Action<bool> answer)
        {
            Debug.LogWarning("joinLobby [" + lobbyID + "]");
            // A Nil lobby is answered synchronously with false. Otherwise the answer comes later
            // from OnLobbyEntered or OnLobbyEnteredFailed.
            if (lobbyID == CSteamID.Nil)
            {
                Debug.LogError("Invalid Lobby ID");
                answer(false);
                return;
            }
            cb_LobbyJoined = answer;
            SteamHub.Lobby_Join(new SteamHubLobby { LobbyId = lobbyID });
        }
        static void OnLobbyEntered(SteamHubLobby lobby)
        {
            Debug.Log("OnLobbyEntered");
            // The joining client adopts the host's secure flag from lobby data.
            m_secureServer = lobby.GetData<bool>("secure");
            if (cb_LobbyJoined != null)
            {
                cb_LobbyJoined(true);
            }
            cb_LobbyJoined = null;
        }
        static void OnLobbyEnteredFailed()
        {
            Debug.LogWarning("OnLobbyEnteredFailed");
            if (cb_LobbyJoined != null)
            {
                cb_LobbyJoined(false);
            }
            cb_LobbyJoined = null;
        }

        static void OnLobbyListUpdated()
        {
            Debug.Log("OnLobbyListUpdated");
            if (cb_LobbyUpdate != null)
            {
                cb_LobbyUpdate();
            }
            cb_LobbyUpdate = null;
        }

        /// <summary>
        /// Request format: byte 1, then this client's ID list. The owner replies with byte 2, the
        /// requester's Steam ID as a ulong, and the levels. If sending fails, the callback gets
        /// false at once; otherwise it waits for that reply.
        /// </summary>
        public static void RetrieveLevelList(Action<bool> callback)
        {
            Debug.Log("RetrieveLevelList");
            MemoryStream ms = new MemoryStream();
            ms.WriteToStream((byte)1);
            CharacterDatabase.Instance.getIDListForServer(ms);

            cb_LevelRetrieved = callback;
            bool b = SteamHub.LobbyActive.sendChatMessage(ms.ToArray());
            if (!b)
            {
                if (cb_LevelRetrieved != null)
                {
                    cb_LevelRetrieved(false);
                }
                cb_LevelRetrieved = null;
            }
        }

        static void OnLobbyChatMessage(LobbyChatMsg_t obj)
        {
            // Only plain chat entries carry these messages.
            if (obj.m_eChatEntryType == (byte)EChatEntryType.k_EChatEntryTypeChatMsg)
            {
                CSteamID sender;
                MemoryStream ms = SteamHub.GetLobbyChatMessageData(obj, out sender);
                // Messages this user sent are skipped.
                if (new CSteamID(obj.m_ulSteamIDUser).m_SteamID == Account.getSteamID())
                {
                    return;
                }
                byte id = ms.ReadFromStreamByte();
                Debug.Log("OnLobbyChatMessage [" + id + "]");
                // Only the lobby owner answers type 1 requests, and only non-owners accept type 2
                // replies.
                if (id == 1 && SteamHub.LobbyActive.IsOwner)
                {
                    MemoryStream result = new MemoryStream();
                    result.WriteToStream((byte)2);
                    Debug.Log(obj.m_ulSteamIDUser + " ?= " + sender);
                    // The requester's ID goes into the reply because it reaches the whole lobby.
                    // The receiver compares it with its own Steam ID to keep only replies meant
                    // for it.
                    result.WriteToStream(obj.m_ulSteamIDUser);
                    CharacterDatabase.Instance.getLevelFromIDList(ms, result);
                    SteamHub.LobbyActive.sendChatMessage(result.ToArray());
                }
                else if (id == 2 && !SteamHub.LobbyActive.IsOwner)
                {
                    ulong target = ms.ReadFromStreamULong();
                    if (target != Account.getSteamID())
                    {
                        return;
                    }
                    CharacterDatabase.Instance.setTemporaryLevels(ms);

                    if (cb_LevelRetrieved != null)
                    {
                        cb_LevelRetrieved(true);
                    }
                    cb_LevelRetrieved = null;
                }
            }
        }

        static void leaveLobby()
        {
            m_friendJoinRequestID = CSteamID.Nil;
            SteamHub.Lobby_LeaveActive();
            // Passing null clears the temporary levels received through RetrieveLevelList.
            CharacterDatabase.Instance.setTemporaryLevels(null);
        }

        static void createHost(Action<bool> answer)
        {
            // Answered later by OnHostConnected or OnHostFailed.
            cb_CreateHost = answer;
            
            // Any existing peer is stopped first, so only one SteamPeer runs at a time.
            shutdownHostAndClient();
            SteamPeer.StartHost(getSettings(true), getCallbacks());
        }

        static void startClient()
        {
            shutdownHostAndClient();
            SteamPeer.StartClient(getSettings(false), getCallbacks());
        }

        static void shutdownHostAndClient()
        {
            if (SteamPeer.hasInstance)
            {
                SteamPeer.Shutdown();
            }
        }

        static SteamPeer.Callbacks getCallbacks()
        {
            SteamPeer.Callbacks cb = new SteamPeer.Callbacks();

            cb.Host_Connected += OnHostConnected;
            cb.Host_Disconnected += OnHostDisconnected;
            cb.Host_Failed += OnHostFailed;
            cb.Client_ConnectFailed += OnConnectClientFailed;

            return cb;
        }

        static SteamPeer.Settings getSettings(bool isServer)
        {
            SteamPeer.Settings s = new SteamPeer.Settings();

            s.Host_Address = 0;

            if (isServer)
            {
                s.Product_Name = CGlobals.GAME_NAME;
                s.Product_Description = CGlobals.GAME_DESCRIPTION;
                s.Product_Version = CGlobals.GAME_VERSION;
                // Only the host sets product info and fixed game port 27272; a client's settings
                // keep just Host_Address 0.
                s.Host_GamePort = 27272;
            }

            return s;
        }

        static Action<bool> cb_CreateHost = null;
        static void OnHostConnected(CSteamID steamid)
        {
            Debug.Log("OnHostConnected [" + steamid.m_SteamID + "]");
            // The host's Steam ID is stored on the active lobby, where JoinSteamGameServer reads
            // it as the connection target.
            SteamHub.LobbyActive.ServerId = steamid;
            if (cb_CreateHost != null)
            {
                cb_CreateHost(true);
            }
            cb_CreateHost = null;
        }
        /// <summary>
        /// Public hook; OnHostDisconnected does nothing but call it.
        /// </summary>
        public static Action OnHostDisconnectedWhilePlaying = null;
        static void OnHostDisconnected()
        {
            Debug.Log("OnHostDisconnected");
            if (OnHostDisconnectedWhilePlaying != null)
            {
                OnHostDisconnectedWhilePlaying();
            }
        }
        static void OnHostFailed()
        {
            Debug.Log("OnHostFailed");
            if (cb_CreateHost != null)
            {
                cb_CreateHost(false);
            }
            cb_CreateHost = null;
        }
        static void OnConnectClientFailed()
        {
            Debug.Log("OnConnectClientFailed");
            // A client peer failure returns to the main menu with PeerConnectFailed.
            BackToMainMenu(EErrorType.PeerConnectFailed);
        }

        static private CSteamID m_friendJoinRequestID = CSteamID.Nil;
        static public bool HasFriendJoinRequest
        {
            // True while a lobby is waiting to be joined, whether from the command line or from a
            // Steam invite.
            get { return m_friendJoinRequestID != CSteamID.Nil; }
        }
        static public Action OnFriendJoinRequest = null;
        static public Callback<GameLobbyJoinRequested_t> OnGameLobbyJoinRequested = null;
        static public void InitSteamJoinRequest()
        {
            m_friendJoinRequestID = CSteamID.Nil;
            // Registers the Steam invite callback. It also checks the launch arguments: for
            // example, "+connect_lobby 123" sets the lobby to 123, while a missing or non-numeric
            // value leaves it Nil.
            OnGameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(GameLobbyJoinRequested);
            string[] args = Environment.GetCommandLineArgs();
            int index = Array.IndexOf(args, "+connect_lobby");
            ulong lobbyID;
            if (index >= 0 && args.Length > index + 1 && ulong.TryParse(args[index + 1], out lobbyID))
            {
                m_friendJoinRequestID = new CSteamID(lobbyID);
            }
        }
        static private void GameLobbyJoinRequested(GameLobbyJoinRequested_t param)
        {
            Debug.Log("GameLobbyJoinRequested [" + param.m_steamIDFriend + ";" + param.m_steamIDLobby + "]");

            // Leaving the game runs leaveLobby, which resets m_friendJoinRequestID. The new lobby
            // ID is therefore stored only afterwards, so it survives.
            if (IsIngame)
            {
                Debug.Log("Need to go to main menu!");
                BackToMainMenu(EErrorType.NoError);
            }
            m_friendJoinRequestID = param.m_steamIDLobby;
            if (OnFriendJoinRequest != null)
            {
                OnFriendJoinRequest();
            }
        }

        static public void OpenFriendWindow()
        {
            // Opens the Steam overlay invite dialog for the current lobby.
            SteamFriends.ActivateGameOverlayInviteDialog(SteamHub.LobbyActive.LobbyId);
        }        
    }

    #region Account
    public static class Account
    {
        static private bool m_usingSteamAccount = false;
        public static bool UsingSteamAccount
        {
            // True only when the flag is set and Steam has initialised.
            get { return m_usingSteamAccount && SteamManager.Initialized; }
            // dont read from other parts, only write and read in session!
            set { m_usingSteamAccount = value; }
        }
        static private IDTicket m_myIDTicket = null;
        /// <summary>
        /// Return my steam ticket
        /// </summary>
        public static IDTicket MyIDTicket
        {
            get
            {
                // Created lazily. The Steam ID is filled in on the first access where Steam is
                // available, so a ticket made earlier still gets its ID later.
                if (m_myIDTicket == null)
                {
                    m_myIDTicket = new IDTicket();
                }
                if (UsingSteamAccount && !m_myIDTicket.hasSteamID)
                {
                    m_myIDTicket.setSteamID(SteamUser.GetSteamID());
                }
                return m_myIDTicket;
            }
        }

        /// <summary>
        /// A function for getting my steam id
        /// </summary>
        public static ulong getSteamID()
        {
            if (!UsingSteamAccount)
            {
                // Returns 0 without Steam, and OnLobbyChatMessage compares sender and target IDs
                // against this value.
                return 0;
            }
            return MyIDTicket.SteamID.m_SteamID;
        }

        /// <summary>
        /// function for getting my steam name
        /// </summary>
        public static string getSteamName()
        {
            if (!UsingSteamAccount)
                return "unknown";
            return SteamFriends.GetPersonaName();
        }

        /// <summary>
        /// A logout function which cancels the steam auth session ticket.
        /// </summary>
        public static void Logout()
        {
            if (MyIDTicket.hasSteamTicket)
            {
                MyIDTicket.cancelSteamAuthSessionTicket();
            }
        }

        static private bool m_devSet = false;
        static private BoltConnection m_curDeveloper;
        /// <summary>
        /// Only one developer connection is remembered; a later call replaces it.
        /// </summary>
        public static void setDevRank(BoltConnection conn)
        {
            m_curDeveloper = conn;
            m_devSet = true;
        }

        /// <summary>
        /// Receive the rank of a player
        /// </summary>
        public static EServerRank getRank(Player p)
        {
            return getRank(GameVars.Session.getConnectionFromPlayer(p));
        }

        /// <summary>
        /// Receive the rank of a connection
        /// </summary>
        public static EServerRank getRank(BoltConnection connection)
        {
            // The developer check runs before the null check, so setDevRank(null) makes the local
            // player Developer rather than Owner.
            if (m_devSet && m_curDeveloper == connection)
            {
                return EServerRank.Developer;
            }
            if (connection == null)
            {
                // A null connection stands for the local side, which is ranked Owner.
                return EServerRank.Owner;
            }

            return EServerRank.User;
        }
    }
    #endregion
}
#endregion
