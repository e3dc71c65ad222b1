/*
 * Runs the game's multiplayer session on Photon Bolt: it registers stream channels and token
 * classes at startup, admits or refuses logins, and tracks connects and disconnects on the server
 * and on the client. Large payloads such as the character, inventory, window configs, dungeons,
 * world chunks and world chat go through StreamBytes, which splits them into numbered chunks with
 * a header. ReceivedStreamChunk puts the chunks back together in a static dictionary and hands
 * each complete, checked message to StreamDataCombined, which routes it by channel. The many
 * OnEvent overloads connect Bolt events to the game's managers. Server-side handlers find the
 * sender's character through RaisedBy, while client-side handlers act on the local current player.
 * When control of the local player is gained, initPlayer subscribes to that player's events to
 * show announcements, and deinitPlayer removes those subscriptions when control is lost.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Bolt creates global behaviours carrying this attribute by itself, so this listener is active in
/// every Bolt session without being placed in a scene.
/// </summary>
[BoltGlobalBehaviour]
public class MultiplayerGameManager : Bolt.GlobalEventListener
{
    /// <summary>
    /// These IDs are the first byte of every GameData message; StreamDataCombined picks the decoder
    /// from it, so sender and receiver must use the same value for the same payload layout.
    /// </summary>
    public const byte GAMECHANNEL_ID_CHARACTER = 1;
    public const byte GAMECHANNEL_ID_INVENTORY = 2;
    public const byte GAMECHANNEL_ID_SHOPWINDOW = 3;
    public const byte GAMECHANNEL_ID_UPGRADEWINDOW = 4;
    public const byte GAMECHANNEL_ID_TALKINGWINDOW = 5;
    public const byte GAMECHANNEL_ID_CRAFTINGWINDOW = 6;
    public const byte GAMECHANNEL_ID_TELEPORTERSTONEWINDOW = 7;

    /// <summary>
    /// Static events that other systems subscribe to; each one is checked for null before it is
    /// raised, so having no subscriber is allowed.
    /// </summary>
    public static EventHandler OnControlGained;
    public static EventHandler OnControlLost;
    public static EventHandler OnClientsChanged;
    public static EventHandler<ClientConnectionEventArgs> OnClientConnected;
    public static EventHandler<ClientConnectionEventArgs> OnClientDisconnected;

    /// <summary>
    /// Set in BoltStartBegin and compared with Equals in StreamDataCombined to route a reassembled
    /// message, so they are only valid after Bolt has started.
    /// </summary>
    public static UdpChannelName GameDataChannel;
    public static UdpChannelName WorldChatChannel;
    public static UdpChannelName ChunkDataChannel;
    public static UdpChannelName DungeonDataChannel;
    /// <summary>
    /// Handle of the pending connection-timeout call in SGTimeManager; -1 means no timeout is
    /// registered.
    /// </summary>
    public int m_timedTest;
    /// <summary>
    /// Reassembly buffer for one chunked message: one slot per chunk, plus the total length from
    /// chunk 0 and the MD5 from the last chunk, which checkIsFullyLoaded uses to accept or reject
    /// the joined bytes.
    /// </summary>
    class MessageChunkData
    {
        public DateTime LastUpdate;
        byte[][] m_chunkData;
        public int PackageLength;
        public byte[] Checksum;
        System.IO.MemoryStream m_fullStream;

        /// <summary>
        /// The sender transmits the last chunk index rather than the count, so chunks + 1 slots are
        /// allocated; a header value of 2 gives slots 0, 1 and 2.
        /// </summary>
        public MessageChunkData(int chunks)
        {
            updateTime();
            m_chunkData = new byte[chunks + 1][];
        }

        /// <summary>
        /// An id outside the slot range is logged and dropped. A repeated id overwrites the earlier
        /// slot contents.
        /// </summary>
        public void setChunkData(int id, byte[] data)
        {
            if (id < 0 || id >= m_chunkData.Length)
            {
                Debug.LogWarning($"Received a chunk with higher id than maxchunks! ({id}/{m_chunkData.Length - 1})");
                return;
            }
            m_chunkData[id] = data;
        }

        /// <summary>
        /// Returns false while any slot is still empty. Once every slot is filled, it joins them
        /// into m_fullStream and accepts only when both the MD5 and the byte length match what the
        /// header stated. On a mismatch the caller keeps the entry and delivers nothing.
        /// </summary>
        public bool checkIsFullyLoaded()
        {
            updateTime();
            for (int i = 0; i < m_chunkData.Length; i++)
            {
                if (m_chunkData[i] == null)
                {
                    return false;
                }
            }
            // The joined stream has to exist before hashing, and getFullStream later returns this
            // same instance, so a false result still leaves a stream built here.
            createFullStream();
            bool hashOkay = CUtils.compareByteArray(Checksum, CUtils.CreateMD5FromStream(m_fullStream));
            bool lenOkay = m_fullStream.Length == PackageLength;
            if (!hashOkay)
            {
                Debug.LogWarning("Hash was incorrect :(");
            }
            if (!lenOkay)
            {
                Debug.LogWarning($"Len was incorrect :( ({m_fullStream.Length}/{PackageLength})");
            }
            return hashOkay && lenOkay;
        }

        /// <summary>
        /// Resets the position to 0 because hashing and length checks may have moved it, and the
        /// consumer reads from the start.
        /// </summary>
        public MemoryStream getFullStream()
        {
            m_fullStream.Position = 0;
            return m_fullStream;
        }

        void createFullStream()
        {
            m_fullStream = generateFullStream();
            m_fullStream.Position = 0;
        }

        MemoryStream generateFullStream()
        {
            // With a single chunk, the received array is wrapped directly and nothing is copied;
            // with more, the chunks are written one after another in slot order into a new stream.
            if (m_chunkData.Length == 1)
            {
                return new MemoryStream(m_chunkData[0]);
            }
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < m_chunkData.Length; i++)
            {
                if(m_chunkData[i] == null)
                {
                    continue;
                }
                CUtils.WriteToStream(ms, m_chunkData[i], 0, m_chunkData[i].Length);
            }
            return ms;
        }

        void updateTime()
        {
            LastUpdate = DateTime.Now;
        }
    }

    /// <summary>
    /// Cached root UI object that the F3 toggle in Update looks up by tag on first use.
    /// </summary>
    static GameObject UIMain = null;

    /// <summary>
    /// Bolt expects stream channels and protocol token classes to be registered while it starts,
    /// before any connection sends or receives them; the timeout handle is also reset here.
    /// </summary>
    public override void BoltStartBegin()
    {
        m_timedTest = -1;
        // All four channels are reliable, which is what the chunking relies on: every numbered
        // chunk must eventually arrive, or the message never completes.
        GameDataChannel = BoltNetwork.CreateStreamChannel("GameData", UdpChannelMode.Reliable, 1);
        DungeonDataChannel = BoltNetwork.CreateStreamChannel("DungeonData", UdpChannelMode.Reliable, 1);
        ChunkDataChannel = BoltNetwork.CreateStreamChannel("ChunkData", UdpChannelMode.Reliable, 1);
        WorldChatChannel = BoltNetwork.CreateStreamChannel("WorldChat", UdpChannelMode.Reliable, 1);
        // Each token type sent in connect requests, refusals, disconnects, control-gained data or
        // event payloads must be registered, or Bolt cannot deserialize it on the other side.
        BoltNetwork.RegisterTokenClass<RequestLoginToken>();
        BoltNetwork.RegisterTokenClass<ConnectionAcceptToken>();
        BoltNetwork.RegisterTokenClass<ConnectionRefuseToken>();
        BoltNetwork.RegisterTokenClass<ConnectionDisconnectToken>();

        BoltNetwork.RegisterTokenClass<CharacterCustomizationToken>();
        BoltNetwork.RegisterTokenClass<VisualEquipmentToken>();
        BoltNetwork.RegisterTokenClass<EquipmentNewItemToken>();
        BoltNetwork.RegisterTokenClass<ChunkListToken>();
        BoltNetwork.RegisterTokenClass<WorldBiomeToken>();
        BoltNetwork.RegisterTokenClass<BuffDataToken>();
        BoltNetwork.RegisterTokenClass<LngTextToken>();
    }
    /// <summary>
    /// The game session is started only after Bolt reports that startup is complete.
    /// </summary>
    public override void BoltStartDone()
    {
        GameVars.Session.StartSession();
    }
    public override void BoltShutdownBegin(Bolt.AddCallback registerDoneCallback)
    {
        Debug.Log("BoltShutdownBegin");
    }

    /// <summary>
    /// Starts a 10 second timeout for this attempt. If an earlier timeout is still registered, it
    /// is removed first so only one can fire.
    /// </summary>
    public override void ConnectAttempt(UdpEndPoint endpoint, Bolt.IProtocolToken token)
    {
        Debug.Log("ConnectAttempt [" + endpoint.ToString() + ";token]");
        if (m_timedTest >= 0)
        {
            BaseManager<SGTimeManager>.Instance.remTimedCall(m_timedTest);
        }
        // If none of Connected, Disconnected, ConnectFailed or ConnectRefused cancels it first,
        // OnConnectionTimeout_SafeWay returns the player to the main menu.
        m_timedTest = BaseManager<SGTimeManager>.Instance.addTimedCall(OnConnectionTimeout_SafeWay, 10f, true);
    }
    /// <summary>
    /// Clears the handle before leaving, so the connection callbacks no longer try to remove a
    /// timed call that has already fired.
    /// </summary>
    void OnConnectionTimeout_SafeWay()
    {
        m_timedTest = -1;
        GameVars.Session.BackToMainMenu(EErrorType.BoltConnectFailed_OwnTimeout);
    }

    /// <summary>
    /// Runs on both sides. Only the server or singleplayer host spawns the player, sends the
    /// character and announces the login; on a client this callback only stops the timeout and sets
    /// the bandwidth.
    /// </summary>
    public override void Connected(BoltConnection connection)
    {
        if (m_timedTest >= 0)
        {
            BaseManager<SGTimeManager>.Instance.remTimedCall(m_timedTest);
        }
        Debug.Log("Connected [connection]");
        // Raises the per-connection stream bandwidth so that chunked payloads such as the
        // character are sent at a usable rate.
        connection.SetStreamBandwidth(5120);
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            // The player must be spawned before getCharacter, because the character for this
            // connection is looked up right after.
            GameVars.Session.SpawnPlayer(connection);
            DBCharacter character = GameVars.Session.getCharacter(connection);
            // Builds the GAMECHANNEL_ID_CHARACTER message: one ID byte, then the serialized
            // character. The client decodes it in StreamDataCombined and starts its loading
            // screen.
            MemoryStream ms = new MemoryStream();
            CUtils.WriteToStream(ms, GAMECHANNEL_ID_CHARACTER);
            character.Serialize(ms);
            StreamBytes(connection, GameDataChannel, ms.ToArray());
            Debug.Log("Player connected [" + character.Customization.Name + "]");
            // Announces the login by key with the character name as its value; name colours are
            // refreshed because the set of players has changed.
            ChatManager.Instance.SendServerAnnouncement("PlayerLogin", true, character.Customization.Name);
            LivingHelper.RefreshNameColor();
            if (OnClientsChanged != null)
            {
                OnClientsChanged(this, null);
            }
            if (OnClientConnected != null)
            {
                OnClientConnected(this, new ClientConnectionEventArgs(connection));
            }
        }
    }
    /// <summary>
    /// On the server it saves the leaving character, removes its world entity and session entry,
    /// and raises the client events. On a client it maps the disconnect token to an error, returns
    /// to the main menu and logs the account out.
    /// </summary>
    public override void Disconnected(BoltConnection connection)
    {
        if (m_timedTest >= 0)
        {
            BaseManager<SGTimeManager>.Instance.remTimedCall(m_timedTest);
        }
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            DBCharacter character = GameVars.Session.getCharacter(connection);
            // A connection with no character, for example one that was refused or never spawned,
            // leaves without saving and without raising OnClientsChanged or OnClientDisconnected.
            if (character == null)
            {
                return;
            }
            // The character is saved before its entity is destroyed and before it is removed from
            // the session.
            GameVars.Session.SaveCharacter(character);
            if (character.MyBoltEntity != null)
            {
                WorldEntity living = character.MyBoltEntity.GetComponent<WorldEntity>();
                if (living != null)
                {
                    living.DestroyMe();
                }
                Debug.Log("Player disconnected [" + character.Customization.Name + "]");
                ChatManager.Instance.SendServerAnnouncement("PlayerLogout", true, character.Customization.Name);
                LivingHelper.RefreshNameColor();
            }
            // Removed from the session whether or not it had an entity, so the same ID can log in
            // again; ConnectRequest refuses IDs that checkCharacter still finds.
            GameVars.Session.remCharacter(connection);
            if (OnClientsChanged != null)
            {
                OnClientsChanged(this, null);
            }
            if (OnClientDisconnected != null)
            {
                OnClientDisconnected(this, new ClientConnectionEventArgs(connection));
            }
        }
        else
        {
            // Without a token, or with an unmatched reason, the error stays Unknown. The three
            // checks are independent ifs, but each tests a different reason, so at most one of
            // them applies.
            EErrorType eError = EErrorType.Unknown;
            if (connection.DisconnectToken != null)
            {
                ConnectionDisconnectToken disToken = (ConnectionDisconnectToken)connection.DisconnectToken;
                if (disToken.Reason == ConnectionDisconnectToken.EDisconnectReason.ServerShutdown)
                {
                    eError = EErrorType.ServerShutdown;
                }
                if (disToken.Reason == ConnectionDisconnectToken.EDisconnectReason.AuthTicketCanceled)
                {
                    eError = EErrorType.ServerTicketCanceled;
                }
                if (disToken.Reason == ConnectionDisconnectToken.EDisconnectReason.AuthTicketFailed)
                {
                    eError = EErrorType.ServerTicketInvalid;
                }
            }
            // Returns to the menu first and logs the account out afterwards.
            GameVars.Session.BackToMainMenu(eError);
            GameVars.Account.Logout();
        }
    }
    /// <summary>
    /// Server-side gate run before Bolt accepts a connection: it refuses any token that is not a
    /// RequestLoginToken, then a wrong password, then a character ID that is already logged in, in
    /// that order.
    /// </summary>
    public override void ConnectRequest(UdpEndPoint endpoint, Bolt.IProtocolToken token)
    {
        Debug.Log("ConnectRequest [endpoint;token]");
        if (token == null || !(token is RequestLoginToken))
        {
            BoltNetwork.Refuse(endpoint, new ConnectionRefuseToken(ConnectionRefuseToken.ERefuseReason.Unknown));
        }
        else
        {
            RequestLoginToken logintoken = (RequestLoginToken)token;
            // The password check gets the random auth token too, so the comparison happens inside
            // the session and not against the plain field.
            if (!GameVars.Session.isCorrectPW(logintoken.ServerPassword, logintoken.rndAuthToken))
            {
                BoltNetwork.Refuse(endpoint, new ConnectionRefuseToken(ConnectionRefuseToken.ERefuseReason.PasswordIncorrect));
                return;
            }
            // getID(false) produces the key used for the duplicate-login check; it must match the
            // form the session uses when it stores characters.
            String myID = logintoken.MyCharacter.getID(false);
            if (GameVars.Session.checkCharacter(myID))
            {
                BoltNetwork.Refuse(endpoint, new ConnectionRefuseToken(ConnectionRefuseToken.ERefuseReason.AlreadyLoggedIn));
                return;
            }

            // An accepted connection next goes through Connected, where the player is spawned and
            // the character is streamed.
            BoltNetwork.Accept(endpoint, new ConnectionAcceptToken());
        }
    }
    /// <summary>
    /// A failed connect stops the timeout and returns to the main menu with BoltConnectFailed.
    /// </summary>
    public override void ConnectFailed(UdpEndPoint endpoint, Bolt.IProtocolToken token)
    {
        if (m_timedTest >= 0)
        {
            BaseManager<SGTimeManager>.Instance.remTimedCall(m_timedTest);
        }
        Debug.Log("ConnectFailed [endpoint;token]");
        GameVars.Session.BackToMainMenu(EErrorType.BoltConnectFailed);
    }
    /// <summary>
    /// The refuse token is translated into a menu error. When its reason is Unknown or not handled,
    /// the default BoltConnectRefused_Unknown is used.
    /// </summary>
    public override void ConnectRefused(UdpEndPoint endpoint, Bolt.IProtocolToken token)
    {
        if (m_timedTest >= 0)
        {
            BaseManager<SGTimeManager>.Instance.remTimedCall(m_timedTest);
        }
        Debug.Log("ConnectRefused [endpoint;token]");
        EErrorType eReason = EErrorType.BoltConnectRefused_Unknown;
        ConnectionRefuseToken conRefToken = (ConnectionRefuseToken)token;
        if (conRefToken != null)
        {
            if (conRefToken.Reason == ConnectionRefuseToken.ERefuseReason.AlreadyLoggedIn)
            {
                eReason = EErrorType.BoltConnectRefused_AlreadyLoggedIn;
            }
            if (conRefToken.Reason == ConnectionRefuseToken.ERefuseReason.PasswordIncorrect)
            {
                eReason = EErrorType.BoltConnectRefused_IncorrectPW;
            }
        }
        GameVars.Session.BackToMainMenu(eReason);
    }
    public override void EntityAttached(BoltEntity entity)
    {
    }
    /// <summary>
    /// Runs where this peer takes control of its player entity. A client first sets up its biome,
    /// character and in-game state from the control token; both sides then hook up the local player
    /// and load the in-game menu.
    /// </summary>
    public override void ControlOfEntityGained(BoltEntity entity)
    {
        Debug.Log("ControlOfEntityGained [entity:" + entity.name + "]");
        if (GameVars.Session.IsClient)
        {
            // The server puts a WorldBiomeToken in controlGainedToken; the biome has to be set
            // before the player is initialised so area ambience and dungeon biomes can use it.
            TalDoriaWorldGen.setMainPlayerBiome(((WorldBiomeToken)entity.controlGainedToken).createBiome());
            GameVars.Session.MyCharacter.MyBoltEntity = entity;
            PlayerSpawner.Init(GameVars.Session.MyCharacter, entity.gameObject);
            GameVars.Session.IsIngame = true;
        }
        // initPlayer subscribes the announcement handlers; ControlOfEntityLost calls deinitPlayer
        // to undo them, and the two lists must stay paired.
        initPlayer();
        // Asks the server for developer rank; the server's EventGetDevAccess handler decides
        // whether to grant it.
        EventGetDevAccess.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered).Send();
        // Loaded additively so the game scene stays loaded underneath.
        SceneManager.LoadScene(CGlobals.SCENE_INGAME_MENU, LoadSceneMode.Additive);
        BaseManager<UIManager>.Instance.setCursorState(false);
        if (OnControlGained != null)
        {
            OnControlGained(GameVars.Session.MyCharacter.MyPlayer, null);
        }
    }
    /// <summary>
    /// Handlers are removed before OnControlLost is raised, so listeners to that event no longer
    /// get announcements from the old player.
    /// </summary>
    public override void ControlOfEntityLost(BoltEntity entity)
    {
        Debug.Log("ControlOfEntityLost [entity:" + entity.name + "]");
        deinitPlayer();
        if (OnControlLost != null)
        {
            OnControlLost(GameVars.Session.MyCharacter.MyPlayer, null);
        }
    }

    #region streamdata
    /// <summary>
    /// Every raw stream packet from Bolt is one chunk produced by StreamBytes; it is passed on for
    /// reassembly together with its channel.
    /// </summary>
    public override void StreamDataReceived(BoltConnection connection, UdpStreamData data)
    {
        ReceivedStreamChunk(connection, data.Channel, new MemoryStream(data.Data));
    }
    /// <summary>
    /// Handles a complete, checksum-verified message. It acts only on clients, since the server and
    /// singleplayer host hold the data themselves, and it routes by channel: GameData by its first
    /// byte, Dungeon by a type name, while Chunk and WorldChat data go to their managers.
    /// </summary>
    void StreamDataCombined(BoltConnection connection, UdpChannelName channel, MemoryStream ms)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            return;
        }
        if (channel.Equals(GameDataChannel))
        {
            // Reading this byte moves the stream past it, so each decoder below starts at its own
            // payload.
            byte ChannelID = CUtils.ReadFromStreamByte(ms);
            if (ChannelID == GAMECHANNEL_ID_CHARACTER)
            {
                // Replaces the session's character with the received one and shows the loading
                // screen; this is how a client gets its character after Connected on the server.
                DBCharacter character = new DBCharacter(ms);
                GameVars.Session.ChangeCharacter(character);
                Debug.Log("StreamDataReceived-MyCharacter [" + ms.Length + "]");
                IngameScreen.Instance.StartLoading();
            }
            else if (ChannelID == GAMECHANNEL_ID_INVENTORY)
            {
                // Equipment is read before backpack, matching the order
                // sendCharacterInventoryUpdate writes them.
                GameVars.Session.MyCharacter.MyPlayer.changeEquipment(new ItemEquipmentContainer(ms));
                GameVars.Session.MyCharacter.MyPlayer.changeBackpack(new ItemBackpackContainer(ms));
                Debug.Log("StreamDataReceived-Inventory [" + ms.Length + "]");
            }
            else if (ChannelID == GAMECHANNEL_ID_SHOPWINDOW)
            {
                Debug.Log("StreamDataReceived-ShopConfig [" + ms.Length + "]");
                ShopWindowManager.ShopConfig conf = new ShopWindowManager.ShopConfig(ms);
                BaseManager<ShopWindowManager>.Instance.OpenWindow(conf);
            }
            else if (ChannelID == GAMECHANNEL_ID_UPGRADEWINDOW)
            {
                Debug.Log("StreamDataReceived-UpgradeConfig [" + ms.Length + "]");
                UpgradeWindowManager.UpgradeConfig conf = new UpgradeWindowManager.UpgradeConfig(ms);
                BaseManager<UpgradeWindowManager>.Instance.OpenWindow(conf);
            }
            else if (ChannelID == GAMECHANNEL_ID_TALKINGWINDOW)
            {
                Debug.Log("StreamDataReceived-TalkingConfig [" + ms.Length + "]");
                TalkingWindowManager.TalkingConfig conf = new TalkingWindowManager.TalkingConfig(ms);
                BaseManager<TalkingWindowManager>.Instance.OpenWindow(conf);
            }
            else if (ChannelID == GAMECHANNEL_ID_CRAFTINGWINDOW)
            {
                Debug.Log("StreamDataReceived-CraftingConfig [" + ms.Length + "]");
                CraftingWindowManager.CraftingConfig conf = new CraftingWindowManager.CraftingConfig(ms);
                BaseManager<CraftingWindowManager>.Instance.OpenWindow(conf);
            }
            else if (ChannelID == GAMECHANNEL_ID_TELEPORTERSTONEWINDOW)
            {
                Debug.Log("StreamDataReceived-TeleporterConfig [" + ms.Length + "]");
                TeleporterStoneWindowManager.TeleporterConfig conf = new TeleporterStoneWindowManager.TeleporterConfig(ms);
                BaseManager<TeleporterStoneWindowManager>.Instance.OpenWindow(conf);
            }
            else
            {
                Debug.LogWarning("Invalid game data channel ID used [" + ChannelID + "]");
            }
        }

        else if (channel.Equals(DungeonDataChannel))
        {
            // A dungeon message begins with the generator's type name, followed by data that the
            // generator's own constructor reads.
            String dungeonTypeName = CUtils.ReadFromStreamString(ms);
            Type dungeonType = Type.GetType(dungeonTypeName);
            // The type is only instantiated if it resolves, is concrete and derives from
            // DungeonGeneratorBase; otherwise the message is logged and dropped.
            if (dungeonType == null || dungeonType.IsAbstract || !typeof(DungeonGeneratorBase).IsAssignableFrom(dungeonType))
            {
                Debug.LogWarning("Invalid dungeon generator type received [" + dungeonTypeName + "]");
                return;
            }
            // The chosen generator needs a constructor taking the stream and a bool, and the bool
            // is passed as true. The dungeon takes the main player biome, which
            // ControlOfEntityGained or EventChangeArea has set before.
            DungeonGeneratorBase genDungeon = (DungeonGeneratorBase)Activator.CreateInstance(dungeonType, new object[] { ms, true });
            genDungeon.MyBiome = TalDoriaWorldGen.getMainPlayerBiome();
            BaseManager<DungeonManager>.Instance.spawnDungeon(genDungeon);
            // Raises the local player's area-changed event so that OnAreaChanged refreshes
            // ambience and shows the area announcement for the dungeon.
            if (EntityManager.getCurrentPlayer().OnAreaChanged != null)
            {
                EntityManager.getCurrentPlayer().OnAreaChanged(EntityManager.getCurrentPlayer(), null);
            }
            Debug.Log("StreamDataReceived-Dungeon [" + ms.Length + "]");
            IngameScreen.Instance.StartLoading();
            LoadingScreen.Instance.ShowRandomHint();
        }
        else if (channel.Equals(ChunkDataChannel))
        {
            MultiplayerChunkManager.Instance.ReceivedChunkData(ms);
        }
        else if (channel.Equals(WorldChatChannel))
        {
            Debug.Log("StreamDataReceived-Chat [" + ms.Length + "]");
            ChatManager.Instance.ReceivedWorldChatData(ms);
        }
    }

    /// <summary>
    /// Server-only: streams the player's current character to its own connection under
    /// GAMECHANNEL_ID_CHARACTER. Nothing is sent when no connection maps to the player.
    /// </summary>
    public static void sendCharacterUpdate(Player p)
    {
        if (!GameVars.Session.IsServerOrSingleplayer)
        {
            return;
        }
        BoltConnection bc = GameVars.Session.getConnectionFromPlayer(p);
        if (bc == null)
        {
            return;
        }
        MemoryStream ms = new MemoryStream();
        CUtils.WriteToStream(ms, GAMECHANNEL_ID_CHARACTER);
        p.SerializeCharacter(ms);
        StreamBytes(bc, GameDataChannel, ms.ToArray());
    }

    /// <summary>
    /// Server-only full inventory resync. The inventory event handlers below call it whenever a
    /// client's requested change fails, so the client's view is put back to the server's state.
    /// </summary>
    public static void sendCharacterInventoryUpdate(Player p)
    {
        if (!GameVars.Session.IsServerOrSingleplayer)
        {
            return;
        }
        BoltConnection bc = GameVars.Session.getConnectionFromPlayer(p);
        if (bc == null)
        {
            return;
        }
        MemoryStream ms = new MemoryStream();
        CUtils.WriteToStream(ms, GAMECHANNEL_ID_INVENTORY);
        // Equipment first, then backpack; StreamDataCombined reads them back in this order.
        p.Equipment.Serialize(ms);
        p.Backpack.Serialize(ms);
        StreamBytes(bc, GameDataChannel, ms.ToArray());
    }
    #endregion

    #region events
    /// <summary>
    /// The effect rotation is built from the event's forward vector with LookRotation.
    /// </summary>
    public override void OnEvent(EventSpawnEffect evnt)
    {
        BaseManager<SGEffectManager>.Instance.SpawnEffectAt(evnt.Effect, evnt.Time, evnt.Position, Quaternion.LookRotation(evnt.Forward));
    }
    public override void OnEvent(EventCreateDrop evnt)
    {
        BaseManager<DropManager>.Instance.addPersonalDrop(evnt.PrefabName, evnt.ID, (EItemRarity)evnt.Rarity, evnt.Position, 0, null, target: evnt.Target, autoCollect: evnt.AutoCollect, IsItem: evnt.IsItem);
    }
    public override void OnEvent(EventCollectDrop evnt)
    {
        BaseManager<DropManager>.Instance.tryCollectPersonalDrop(evnt.RaisedBy, evnt.ID);
    }
    public override void OnEvent(EventDropReceiveAnswer evnt)
    {
        BaseManager<DropManager>.Instance.OnReceiveDropAnswer(evnt.ID, evnt.Reason);
    }
    /// <summary>
    /// Client-side area switch: sets the new biome, removes any dungeon when the new area is
    /// outside, or gives the current dungeon the new biome when inside, and then raises the local
    /// area-changed event.
    /// </summary>
    public override void OnEvent(EventChangeArea evnt)
    {
        Debug.Log("EventChangeArea [" + evnt.IsInterior + "]");
        WorldBiomeToken biome = evnt.Biome as WorldBiomeToken;
        WorldBiomeBase newBiome = biome.createBiome();
        TalDoriaWorldGen.setMainPlayerBiome(newBiome);
        if (!evnt.IsInterior)
        {
            BaseManager<DungeonManager>.Instance.removeDungeon();
        }
        else if (BaseManager<DungeonManager>.Instance.HasDungeon)
        {
            // Only reached for an interior change while a dungeon exists; an interior change with
            // no dungeon just sets the biome.
            BaseManager<DungeonManager>.Instance.GetMainDungeon.MyBiome = TalDoriaWorldGen.getMainPlayerBiome();
        }
        if (EntityManager.getCurrentPlayer().OnAreaChanged != null)
        {
            EntityManager.getCurrentPlayer().OnAreaChanged(EntityManager.getCurrentPlayer(), null);
        }
    }
    /// <summary>
    /// The wire values are cast back to the game's enums, so enum numbering must match on both
    /// sides.
    /// </summary>
    public override void OnEvent(EventPlayerGoldChange evnt)
    {
        EntityManager.getCurrentPlayer().ReceiveEvent(new ChangeGoldEvent(evnt.Change, (ECauseReason)evnt.Reason));
    }
    public override void OnEvent(EventPlayerXPReceived evnt)
    {
        EntityManager.getCurrentPlayer().ReceiveEvent(new ReceiveXPEvent((uint)evnt.Amount, (ECauseReason)evnt.Reason));
    }
    public override void OnEvent(EventChatServerMessage evnt)
    {
        ChatManager.Instance.ReceiveMessage(evnt.Name, (EServerRank)evnt.Rank, evnt.Text, evnt.TextIsKey, evnt.Item != null ? ((EquipmentNewItemToken)evnt.Item).CountedItem : null);
    }
    public override void OnEvent(EventHitNumber evnt)
    {
        CUtils.ShowHitNumber(evnt.Position, evnt.IsAttacker, evnt.Value, (CUtils.EHitNumberType)evnt.NumberType);
    }
    public override void OnEvent(EventPlayerDie evnt)
    {
        Player p = EntityManager.getCurrentPlayer();
        if (p.OnPlayerDie != null)
        {
            p.OnPlayerDie(p, null);
        }
    }
    public override void OnEvent(EventPlayerRespawn evnt)
    {
        Player p = EntityManager.getCurrentPlayer();
        if (p.OnPlayerRespawn != null)
        {
            p.OnPlayerRespawn(p, null);
        }
    }
    public override void OnEvent(EventPlayerTeleportation evnt)
    {
        Player p = EntityManager.getCurrentPlayer();
        if (p.OnTeleportation != null)
        {
            p.OnTeleportation(p, null);
        }
        CameraController.Instance.setRotationX(evnt.CameraRotation);
    }

    /// <summary>
    /// Creates the buff from its ID, fills in any extra token data and sets its duration and
    /// remaining time. An unknown ID is logged and ignored.
    /// </summary>
    public override void OnEvent(EventBuffReceive evnt)
    {
        Debug.Log("EventBuffReceive: #" + evnt.BuffID + "; Duration: " + evnt.Duration + "; RemTime: " + evnt.RemTime);
        Player p = EntityManager.getCurrentPlayer();
        BaseBuff buff = BuffFactory.Instance.createObject(evnt.BuffID);
        if (buff == null)
        {
            Debug.LogWarning("Tried to create an unknown buff with ID #" + evnt.BuffID);
            return;
        }
        if (evnt.Data != null)
        {
            buff.DeserializeBuffData((BuffDataToken)evnt.Data);
        }
        buff.setDuration(evnt.Duration, evnt.RemTime);
        // Buffs marked IsLocalBuff are built but not applied to the player here.
        if (!buff.IsLocalBuff)
        {
            BuffFactory.applyBuffTo(buff, p);
        }
    }
    /// <summary>
    /// Updates an existing buff when the player has one with this ID, and otherwise creates and
    /// applies it the same way as EventBuffReceive before setting data, duration and stacks.
    /// </summary>
    public override void OnEvent(EventBuffChangedStacks evnt)
    {
        Debug.Log("EventBuffChangedStacks: #" + evnt.BuffID + "; Duration: " + evnt.Duration + "; RemTime: " + evnt.RemTime + "; Stacks: " + evnt.Stacks);
        Player p = EntityManager.getCurrentPlayer();
        BaseBuff buff = p.findBuff(evnt.BuffID);
        if (buff == null)
        {
            buff = BuffFactory.Instance.createObject(evnt.BuffID);
            if (buff == null)
            {
                Debug.LogWarning("Tried to create an unknown buff with ID #" + evnt.BuffID);
                return;
            }
            if (!buff.IsLocalBuff)
            {
                BuffFactory.applyBuffTo(buff, p);
            }
        }

        if (evnt.Data != null)
        {
            buff.DeserializeBuffData((BuffDataToken)evnt.Data);
        }
        buff.setDuration(evnt.Duration, evnt.RemTime);
        // Stack counts are only set on stackable buffs; for any other buff the stack value is
        // ignored.
        BaseStackableBuff sBuff = buff as BaseStackableBuff;
        if (sBuff != null)
        {
            sBuff.setStacks(evnt.Stacks);
        }
    }

    /// <summary>
    /// Server side: the sender's player leaves loading mode once its client reports that loading
    /// has finished.
    /// </summary>
    public override void OnEvent(EventLoadingFinished evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        p.setLoadingMode(false);
    }
    public override void OnEvent(EventNewSkillLearned evnt)
    {
        Player p = EntityManager.getCurrentPlayer();
        p.learnSkill(evnt.SkillID);
    }
    public override void OnEvent(EventInventoryServerAdd evnt)
    {

        EquipmentNewItemToken item = (EquipmentNewItemToken)evnt.NewCountedItem;
        EntityManager.getCurrentPlayer().receiveItem(item.CountedItem, (ECauseReason)evnt.Reason);
    }
    public override void OnEvent(EventInventoryServerRemove evnt)
    {
        EntityManager.getCurrentPlayer().removeItem(evnt.SlotID, (ushort)evnt.Amount, (ECauseReason)evnt.Reason, true);
    }
    /// <summary>
    /// Client side: writes the server's durability value into the equipped item. It returns quietly
    /// when there is no equipment container or the slot is empty.
    /// </summary>
    public override void OnEvent(EventInventoryDurabilityUpdate evnt)
    {
        ItemEquipmentContainer equipment = EntityManager.getCurrentPlayer().Equipment;
        if (equipment == null)
        {
            return;
        }
        ItemEquipment eItem = equipment.getEquipment((EEquipmentSlot)evnt.Slot);
        if (eItem == null)
        {
            return;
        }
        eItem.Durability = (ushort)evnt.Durability;
    }
    /// <summary>
    /// The inventory handlers from here on run on the server for the sending player. Each applies
    /// the requested change, and on failure streams the full inventory back so the client drops its
    /// guess.
    /// </summary>
    public override void OnEvent(EventInventoryEquip evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        if (!p.equipItem(evnt.SlotID, evnt.Modifier))
        {
            Debug.LogWarning("EventInventoryEquip [" + evnt.SlotID + "] was not succesfull... sending update data!");
            sendCharacterInventoryUpdate(p);
        }
    }
    public override void OnEvent(EventInventoryUnEquip evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        if (!p.unequipItem((EEquipmentSlot)evnt.SlotID))
        {
            Debug.LogWarning("EventInventoryUnEquip [" + evnt.SlotID + "] was not succesfull...");
            sendCharacterInventoryUpdate(p);
        }
    }
    public override void OnEvent(EventInventoryMove evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        if (!p.swapItems((EInventoryType)evnt.Type1, evnt.SlotID1, (EInventoryType)evnt.Type2, evnt.SlotID2, evnt.ModALT))
        {
            Debug.LogWarning("EventInventoryMove [" + evnt.Type1 + "-" + evnt.SlotID1 + " to " + evnt.Type2 + "-" + evnt.SlotID2 + "]  was not succesfull...");
            sendCharacterInventoryUpdate(p);
        }
    }
    /// <summary>
    /// An empty slot and a failed use are treated the same: both trigger a resync. An item that is
    /// not a consumable reaches useConsumable as null.
    /// </summary>
    public override void OnEvent(EventInventoryUse evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        SlotItem si = p.Backpack.getItemFromSlot(evnt.SlotID);
        if (si == null || !p.useConsumable(si.Item as ItemConsumable))
        {
            Debug.LogWarning("EventInventoryUse [" + evnt.SlotID + "] was not succesfull...");
            sendCharacterInventoryUpdate(p);
        }
    }
    public override void OnEvent(EventInventoryRemove evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        if (!p.removeItem(evnt.SlotID, (ushort)evnt.Amount, (ECauseReason)evnt.Reason, true))
        {
            Debug.LogWarning("EventInventoryRemove[" + evnt.Reason + "] [" + evnt.SlotID + "] was not succesfull...");
            sendCharacterInventoryUpdate(p);
        }
    }
    public override void OnEvent(EventInventoryDrop evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        if (!p.dropItem(evnt.SlotID, (ushort)evnt.Amount))
        {
            Debug.LogWarning("EventInventoryDrop [" + evnt.SlotID + "] was not succesfull...");
            sendCharacterInventoryUpdate(p);
        }
    }
    public override void OnEvent(EventInventoryChangeStyle evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        if (!p.Equipment.setStyleID(evnt.SlotID, evnt.Style))
        {
            Debug.LogWarning("EventInventoryChangeStyle [" + evnt.SlotID + "] was not succesfull...");
            sendCharacterInventoryUpdate(p);
        }
    }

    /// <summary>
    /// Action bar data is stored as sent, with no success check and no resync.
    /// </summary>
    public override void OnEvent(EventChangeActionBar evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        p.setActionBarData(evnt.SlotID, evnt.Data);
    }

    /// <summary>
    /// The rank comes from the account layer for the sending connection, not from anything in the
    /// event.
    /// </summary>
    public override void OnEvent(EventChatMessage evnt)
    {
        Player p = GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer;
        ChatManager.Instance.SendServerMessage(p, evnt.RaisedBy, GameVars.Account.getRank(evnt.RaisedBy), evnt.Message, evnt.Item);
    }
    /// <summary>
    /// Screen announcements use the begin, set text, end sequence on ScreenAnnouncement; the other
    /// kind goes to the ReceiveAnnouncement list.
    /// </summary>
    public override void OnEvent(EventSendAnnouncement evnt)
    {
        if (evnt.Screen)
        {
            ScreenAnnouncement.Instance.beginAnnouncementCreation();
            ScreenAnnouncement.Instance.setAnnouncementText(evnt.TextToken as LngTextToken);
            ScreenAnnouncement.Instance.endAnnouncementCreation();
        }
        else
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(evnt.TextToken as LngTextToken);
        }
    }
    public override void OnEvent(EventRecipeLearned evnt)
    {
        Player p = EntityManager.getCurrentPlayer();
        p.learnRecipe(RecipeDatabase.Instance.getRecipe(evnt.RecipeID));
    }
    //Shop
    public override void OnEvent(EventShopClose evnt)
    {
        BaseManager<ShopWindowManager>.Instance.CloseWindow();
    }
    /// <summary>
    /// The Buy, Sell, Upgrade, Crafting, Talking and Teleporter requests act for the sender's
    /// player on the server; the Close and Answer events are handled by the client's window
    /// managers.
    /// </summary>
    public override void OnEvent(EventShopBuy evnt)
    {
        BaseManager<ShopWindowManager>.Instance.BuyItemFor(GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer, evnt.ID, (ushort)evnt.Amount);
    }
    public override void OnEvent(EventShopSell evnt)
    {
        BaseManager<ShopWindowManager>.Instance.SellItemFor(GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer, evnt.ID, (ushort)evnt.Amount);
    }
    public override void OnEvent(EventShopAnswer evnt)
    {
        BaseManager<ShopWindowManager>.Instance.OnShopAnswer(evnt.IsSell, evnt.IsSuccess);
    }
    //Upgrade
    public override void OnEvent(EventUpgradeClose evnt)
    {
        BaseManager<UpgradeWindowManager>.Instance.CloseWindow();
    }
    public override void OnEvent(EventUpgradeExecution evnt)
    {
        BaseManager<UpgradeWindowManager>.Instance.DoUpgradeFor(GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer);
    }
    public override void OnEvent(EventUpgradeAnswer evnt)
    {
        BaseManager<UpgradeWindowManager>.Instance.OnUpgradeAnswer(evnt.IsSuccess);
    }
    public override void OnEvent(EventInventorySlotIncrease evnt)
    {
        EntityManager.getCurrentPlayer().Backpack.increaseSlotAmount();
    }
    /// <summary>
    /// Creates the item from its ID and adds it to the player only when it is an ItemUpgrade; any
    /// other item type is logged and skipped.
    /// </summary>
    public override void OnEvent(EventUpgradeAdd evnt)
    {
        ItemUpgrade upg = ItemDatabase.Instance.CreateItem(evnt.UpgradeID) as ItemUpgrade;
        if (upg == null)
        {
            Debug.LogWarning("EventUpgradeAdd [" + evnt.UpgradeID + "] is not an upgrade-item!");
            return;
        }
        EntityManager.getCurrentPlayer().addUpgrade(upg);
    }
    //Crafting
    public override void OnEvent(EventCraftingClose evnt)
    {
        BaseManager<CraftingWindowManager>.Instance.CloseWindow();
    }
    public override void OnEvent(EventCraftingStart evnt)
    {
        BaseManager<CraftingWindowManager>.Instance.CraftRecipeFor(GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer, evnt.RecipeID);
    }
    public override void OnEvent(EventCraftingAnswer evnt)
    {
        BaseManager<CraftingWindowManager>.Instance.OnCraftingAnswer(evnt.IsSuccess, evnt.CraftingProcess, evnt.Time);
    }
    public override void OnEvent(EventCraftingCancel evnt)
    {
        BaseManager<CraftingWindowManager>.Instance.CancelCrafting(GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer);
    }
    // Talking
    public override void OnEvent(EventTalkingClose evnt)
    {
        BaseManager<TalkingWindowManager>.Instance.CloseWindow();
    }
    public override void OnEvent(EventTalkingAnswer evnt)
    {
        BaseManager<TalkingWindowManager>.Instance.DoAnswerFor(GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer, evnt.Answer);
    }
    // Teleporter Stone
    public override void OnEvent(EventTeleporterStoneClose evnt)
    {
        BaseManager<TeleporterStoneWindowManager>.Instance.CloseWindow();
    }
    public override void OnEvent(EventTeleporterStoneExecution evnt)
    {
        BaseManager<TeleporterStoneWindowManager>.Instance.DoTeleportFor(GameVars.Session.getCharacter(evnt.RaisedBy).MyPlayer, evnt.ID);
    }
    public override void OnEvent(EventTeleporterStoneAnswer evnt)
    {
        BaseManager<TeleporterStoneWindowManager>.Instance.OnTeleportAnswer(evnt.IsSuccess);
    }
    // DevRoom
    public override void OnEvent(EventGetDevAccess evnt)
    {
        // Only the server's own player can take the developer rank; a client's character name is its own choice.
        DBCharacter character = GameVars.Session.getCharacter(evnt.RaisedBy);
        if (evnt.RaisedBy != null || character == null || character.MyPlayer == null || character.MyPlayer.PlayerName != "DevPlayer")
        {
            return;
        }
        GameVars.Account.setDevRank(evnt.RaisedBy);
    }
    #endregion
    /// <summary>
    /// F3 toggles whether the main UI canvas is shown. The tagged object is found once and kept in
    /// the static field.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F3))
        {
            Player p = GameVars.Session.MyCharacter.MyPlayer;
            if (UIMain == null)
            {
                UIMain = GameObject.FindGameObjectWithTag("UIMain");
            }
            Canvas c = UIMain.GetComponent<Canvas>();
            c.enabled = !c.enabled;
        }
    }
    /// <summary>
    /// Takes over the camera, hides the local player's own health bar and name, and subscribes the
    /// announcement handlers to the local player's events.
    /// </summary>
    void initPlayer()
    {
        Player p = EntityManager.getCurrentPlayer();
        p.SetCameraToMe();
        p.AlwaysHideHealthBar = true;
        p.GetComponent<PlayerCustomization>().SetShowName(false);
        p.OnTeleportation += MyPlayerTeleportated;
        p.OnAreaChanged += OnAreaChanged;
        p.OnGoldChanged += MyPlayerGoldChanged;
        p.OnXPChanged += MyPlayerXPChanged;
        p.OnSkillListChanged += MyPlayerSkillListChanged;
        p.OnLevelChanged += MyPlayerLevelChanged;
        p.OnPlayerDie += MyPlayerDied;
        p.OnPlayerRespawn += MyPlayerRespawned;
        p.OnLoadingModeChanged += MyPlayerLoadingModeChanged;
        p.OnItemChanged += MyPlayerItemChanged;
        p.OnRecipeLearned += MyPlayerRecipeLearned;
        LivingHelper.RefreshNameColor();
    }
    /// <summary>
    /// Undoes initPlayer, except for the camera. Every handler added there must be removed here, or
    /// control changes would stack duplicate subscriptions and show announcements twice.
    /// </summary>
    void deinitPlayer()
    {
        Player p = EntityManager.getCurrentPlayer();
        p.AlwaysHideHealthBar = false;
        p.GetComponent<PlayerCustomization>().SetShowName(true);
        p.OnTeleportation -= MyPlayerTeleportated;
        p.OnAreaChanged -= OnAreaChanged;
        p.OnGoldChanged -= MyPlayerGoldChanged;
        p.OnXPChanged -= MyPlayerXPChanged;
        p.OnSkillListChanged -= MyPlayerSkillListChanged;
        p.OnLevelChanged -= MyPlayerLevelChanged;
        p.OnPlayerDie -= MyPlayerDied;
        p.OnPlayerRespawn -= MyPlayerRespawned;
        p.OnLoadingModeChanged -= MyPlayerLoadingModeChanged;
        p.OnItemChanged -= MyPlayerItemChanged;
        p.OnRecipeLearned -= MyPlayerRecipeLearned;
    }

    /// <summary>
    /// A teleport puts the local player into loading mode, which MyPlayerLoadingModeChanged then
    /// turns into the loading screen.
    /// </summary>
    void MyPlayerTeleportated(object sender, EventArgs args)
    {
        EntityManager.getCurrentPlayer().setLoadingMode(true);
    }
    /// <summary>
    /// Refreshes ambience for the player's position and, when an area is returned, replaces pending
    /// screen announcements with an entering-area message showing the area name, difficulty and
    /// colour.
    /// </summary>
    void OnAreaChanged(object sender, EventArgs args)
    {
        ICalledArea area = TalDoriaWorldGen.RefreshCurrentAmbient(EntityManager.getCurrentPlayer());
        if (ScreenAnnouncement.Instance != null && area != null)
        {
            if (area != null)
            {
                ScreenAnnouncement.Instance.skipAllAnnouncements();
                ScreenAnnouncement.Instance.beginAnnouncementCreation();
                // Difficulty shows as one number when min and max are equal, and as a range
                // otherwise: min 3 and max 5 give "3 - 5", while 5 and 5 give "5".
                String dif = area.MaxAreaDifficulty + "";
                if(area.MaxAreaDifficulty != area.MinAreaDifficulty)
                {
                    dif = area.MinAreaDifficulty + " - " + area.MaxAreaDifficulty;
                }
                ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("SAMessage.EnteringArea")
                    .addValue(area.AreaNameKey, LngTextToken.EKeyType.Interface).addValue(dif)
                    .addValue("#" + CUtils.ColorToHex((Color32)area.AreaColor)));
                ScreenAnnouncement.Instance.endAnnouncementCreation();
            }
        }
    }
    /// <summary>
    /// Announces a gold change only when it is non-zero and its reason is Collected, Quest, Sell or
    /// Buy; other reasons are silent.
    /// </summary>
    void MyPlayerGoldChanged(object sender, GoldChangeEventArgs e)
    {
        if (e.Difference != 0)
        {
            if (e.Reason == ECauseReason.Collected)
            {
                ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.CollectedGold").addValue(e.Difference));
            }
            else if (e.Reason == ECauseReason.Quest || e.Reason == ECauseReason.Sell)
            {
                ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.ReceivedGold").addValue(e.Difference));
            }
            else if (e.Reason == ECauseReason.Buy)
            {
                // For purchases the difference is negative, so it is negated before display: a
                // change of -50 is shown as 50 paid.
                ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.PayedGold").addValue(-e.Difference));
            }
        }
    }
    /// <summary>
    /// Only gains are announced; zero or negative XP changes show nothing.
    /// </summary>
    void MyPlayerXPChanged(object sender, XPChangeEventArgs e)
    {
        if (e.Difference > 0)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.ReceivedXP").addValue(e.Difference));
        }
    }
    /// <summary>
    /// Name colours are refreshed on every level change. A rise shows one screen announcement for
    /// the new level and one list entry for each level gained.
    /// </summary>
    void MyPlayerLevelChanged(object sender, LevelChangeEventArgs e)
    {
        LivingHelper.RefreshNameColor();
        if (e != null && e.Difference > 0)
        {
            if (ScreenAnnouncement.Instance != null)
            {
                ScreenAnnouncement.Instance.beginAnnouncementCreation();
                ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("SAMessage.LevelUp").addValue(EntityManager.getCurrentPlayer().Level));
                ScreenAnnouncement.Instance.endAnnouncementCreation();
            }
            // The loop lists each intermediate level: at level 7 with a difference of 3, i = 1..3
            // gives 7 - 3 + i = 5, 6 and 7.
            for (int i = 1; i <= e.Difference; i++)
            {
                ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.LevelUp").addValue(EntityManager.getCurrentPlayer().Level - e.Difference + i));
            }
        }
    }
    void MyPlayerSkillListChanged(object sender, SkillChangedEventArgs e)
    {
        // Only newly learned skills with a non-empty ID are announced; the skill name key is the
        // skill ID plus ".Name".
        if (e != null && e.IsNew == true && !String.IsNullOrEmpty(e.SkillID))
        {
            Debug.Log("SkillListChanged: " + e.SkillID);
            if (ScreenAnnouncement.Instance != null)
            {
                ScreenAnnouncement.Instance.beginAnnouncementCreation();
                ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("BAMessage.NewSkill").addValue(e.SkillID + ".Name", LngTextToken.EKeyType.Skills));
                ScreenAnnouncement.Instance.endAnnouncementCreation();
                ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("BAMessage.NewSkill").addValue(e.SkillID + ".Name", LngTextToken.EKeyType.Skills));
            }
        }
    }
    /// <summary>
    /// Clears queued announcements and shows a pulsing death message with no time limit, which
    /// stays until something such as MyPlayerRespawned skips it, and then switches the camera to
    /// its dead profile.
    /// </summary>
    void MyPlayerDied(object sender, EventArgs e)
    {
        if (ScreenAnnouncement.Instance != null)
        {
            ScreenAnnouncement.Instance.skipAllAnnouncements();
            ScreenAnnouncement.Instance.beginAnnouncementCreation();
            ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("SAMessage.PlayerDied").addValue(Mathf.Round(10)).addValue(KeyCode.F));
            ScreenAnnouncement.Instance.setAnnouncementToUnlimitedTime();
            ScreenAnnouncement.Instance.setAnnouncementToPulsing();
            ScreenAnnouncement.Instance.endAnnouncementCreation();
        }
        CameraController.Instance.setCameraProfileToDead(true);
    }
    /// <summary>
    /// Restores the normal camera and clears the death message that MyPlayerDied left on screen.
    /// </summary>
    void MyPlayerRespawned(object sender, EventArgs e)
    {
        CameraController.Instance.setCameraProfileToDead(false);
        if (ScreenAnnouncement.Instance != null)
        {
            ScreenAnnouncement.Instance.skipAllAnnouncements();
        }
    }
    /// <summary>
    /// Reacts only when loading mode is turned on; turning it off does nothing here. The server or
    /// singleplayer host also loads biomes around players at that moment.
    /// </summary>
    void MyPlayerLoadingModeChanged(object sender, EventArgs e)
    {
        if (EntityManager.getCurrentPlayer().IsLoading)
        {
            IngameScreen.Instance.StartLoading();
            LoadingScreen.Instance.ShowRandomHint();
            if (GameVars.Session.IsServerOrSingleplayer)
            {
                TalDoriaWorldGen.LoadBiomesAroundPlayersAsync();
            }
        }
    }
    /// <summary>
    /// Builds a received-item message whose key depends on the reason; the "NB" suffix picks the
    /// wording for counts above 1. The values are the rarity colour, the item name key and the
    /// count.
    /// </summary>
    void MyPlayerItemChanged(object sender, ItemChangedEventArgs e)
    {
        String nameID = e.Item.Item.getNameID();
        String hex = RarityHelper.getHexFromRarity(e.Item.Item.Rarity);

        if (e.Reason == ECauseReason.Collected)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.CollectedItem" + (e.Item.Count > 1 ? "NB" : String.Empty)).addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item).addValue(e.Item.Count));
        }
        else if (e.Reason == ECauseReason.Buy)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.BoughtItem" + (e.Item.Count > 1 ? "NB" : String.Empty)).addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item).addValue(e.Item.Count));
        }
        else if (e.Reason == ECauseReason.Crafting)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.CraftedItem" + (e.Item.Count > 1 ? "NB" : String.Empty)).addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item).addValue(e.Item.Count));
        }
        else if (e.Reason == ECauseReason.Dropping)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.DroppedItem" + (e.Item.Count > 1 ? "NB" : String.Empty)).addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item).addValue(e.Item.Count));
        }
        else if (e.Reason == ECauseReason.Destroy)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.DestroyedItem" + (e.Item.Count > 1 ? "NB" : String.Empty)).addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item).addValue(e.Item.Count));
        }
        else if (e.Reason == ECauseReason.Sell)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.SoldItem" + (e.Item.Count > 1 ? "NB" : String.Empty)).addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item).addValue(e.Item.Count));
        }
        else if (e.Reason == ECauseReason.Use)
        {
            ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.UsedItem" + (e.Item.Count > 1 ? "NB" : String.Empty)).addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item).addValue(e.Item.Count));
        }
    }

    /// <summary>
    /// Announces a learned recipe using the name and rarity colour of the item it produces.
    /// </summary>
    void MyPlayerRecipeLearned(object sender, RecipeLearnedEventArgs e)
    {
        ItemBase result = e.Recipe.getResultPreview().Item;
        String nameID = result.getNameID();
        String hex = RarityHelper.getHexFromRarity(result.Rarity);
        ReceiveAnnouncement.Instance.AddAnnouncement(new LngTextToken("RAMessage.RecipeLearned").addValue(hex).addValue(nameID, LngTextToken.EKeyType.Item));
    }

    #region streamtools
    /// <summary>
    /// Message ID shared by all chunks of one StreamBytes call; it is static, so every connection
    /// and channel draws from the same counter.
    /// </summary>
    static uint m_dataChunkUniqueID;

    /// <summary>
    /// Splits data into chunks of CGlobals.NETWORK_STREAMCHUNKING bytes. Each chunk carries the
    /// message ID, its own index and the last index; chunk 0 adds the total length, the last chunk
    /// adds the MD5 of all the data, and ReceivedStreamChunk reads these fields in the same order.
    /// Empty data or no connection sends nothing.
    /// </summary>
    public static void StreamBytes(BoltConnection bc, UdpChannelName channel, byte[] data)
    {
        if (data.Length == 0 || bc == null)
        {
            return;
        }
        const int c_maxlen = CGlobals.NETWORK_STREAMCHUNKING;
        // Ceiling division: with a chunk size of 1000, 2500 bytes give 2 + 1 = 3 chunks, indexes
        // 0..2.
        int maxChunks = (data.Length / c_maxlen) + (data.Length % c_maxlen > 0 ? 1 : 0);
        // The index fields are ushort, so more chunks than UInt16.MaxValue are refused with an
        // error, and nothing is sent.
        if (maxChunks > UInt16.MaxValue)
        {
            Debug.LogError("Much too big data tried to be sent at once! :o [" + maxChunks + "]");
            return;
        }
        for (int chunkid = 0; chunkid < maxChunks; chunkid++)
        {
            MemoryStream ms = new MemoryStream();
            CUtils.WriteToStream(ms, m_dataChunkUniqueID);
            CUtils.WriteToStream(ms, (ushort)chunkid);
            // The last index is sent, not the count; the receiver allocates that value plus one
            // slots.
            CUtils.WriteToStream(ms, (ushort)(maxChunks - 1));
            // With a single chunk, index 0 is both first and last, so that chunk carries both the
            // length and the checksum.
            if (chunkid == 0)
            {
                CUtils.WriteToStream(ms, data.Length);
            }
            // The final slice can be shorter than the chunk size; for the 2500-byte case, chunk 2
            // covers offsets 2000 to 2499.
            byte[] partOfData = CUtils.GetByteArrayPart(data, chunkid * c_maxlen, c_maxlen);
            CUtils.WriteToStream(ms, partOfData);
            if (chunkid == maxChunks - 1)
            {
                CUtils.WriteToStream(ms, CUtils.CreateMD5FromStream(data));
            }
            bc.StreamBytes(channel, ms.ToArray());
        }
        // The ID advances once per message, after all its chunks are sent, and wraps from
        // UInt32.MaxValue back to 0.
        if (m_dataChunkUniqueID == UInt32.MaxValue)
        {
            m_dataChunkUniqueID = 0;
        }
        else
        {
            m_dataChunkUniqueID++;
        }
    }
    /// <summary>
    /// Partly received messages, keyed by message ID alone; created on first use and an entry is
    /// removed only once its message completes and passes the checks.
    /// </summary>
    static Dictionary<uint, MessageChunkData> m_lastReceivedData;

    /// <summary>
    /// Parses one chunk header in the order StreamBytes wrote it, stores the payload in the buffer
    /// for its message ID, and forwards the joined stream once checkIsFullyLoaded accepts it. The
    /// channel and connection passed on are those of the chunk that completed the message.
    /// </summary>
    public void ReceivedStreamChunk(BoltConnection bc, UdpChannelName channel, MemoryStream ms)
    {
        if (m_lastReceivedData == null)
        {
            m_lastReceivedData = new Dictionary<uint, MessageChunkData>();
        }
        uint uniqueid = CUtils.ReadFromStreamUInt(ms);
        ushort chunkid = CUtils.ReadFromStreamUShort(ms);
        ushort maxchunks = CUtils.ReadFromStreamUShort(ms);
        int length = 0;
        // Only chunk 0 carries the total length; for every other chunk it stays 0 and the stored
        // length is left unchanged.
        if (chunkid == 0)
        {
            length = CUtils.ReadFromStreamInt(ms);
        }
        byte[] data = CUtils.ReadFromStreamByteArray(ms);
        MessageChunkData storedPackage;
        // The first chunk that arrives for an ID, whatever its index, creates the buffer, sized
        // from the last-index field.
        if (!m_lastReceivedData.TryGetValue(uniqueid, out storedPackage))
        {
            storedPackage = new MessageChunkData(maxchunks);
            m_lastReceivedData[uniqueid] = storedPackage;
        }
        if (length > 0)
        {
            storedPackage.PackageLength = length;
        }
        // The checksum comes after the payload, and only in the chunk whose index equals the last
        // index.
        if (chunkid == maxchunks)
        {
            storedPackage.Checksum = CUtils.ReadFromStreamByteArray(ms);
        }
        storedPackage.setChunkData(chunkid, data);
        // The completeness check runs on every chunk, so a message finishes on whichever chunk
        // fills its last empty slot.
        if (storedPackage.checkIsFullyLoaded())
        {
            MemoryStream fullStream = storedPackage.getFullStream();
            // The entry is removed before dispatch, so handling the message cannot find its own
            // half-finished buffer again.
            m_lastReceivedData.Remove(uniqueid);
            StreamDataCombined(bc, channel, fullStream);
        }
    }
    #endregion streamtools
}
