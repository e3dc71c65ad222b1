// Stand-in for Photon Bolt's runtime (global namespace): BoltNetwork, BoltLauncher, BoltConnection, BoltEntity. One process is one peer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using UdpKit;
using UnityEngine;
using Object = UnityEngine.Object;

public class BoltConnection
{
    public readonly UdpEndPoint RemoteEndPoint;
    public IProtocolToken ConnectToken { get; internal set; }
    public IProtocolToken AcceptToken { get; internal set; }
    public IProtocolToken RefuseToken { get; internal set; }
    public IProtocolToken DisconnectToken { get; internal set; }
    public bool IsConnected { get; internal set; }
    public bool Refused { get; internal set; }
    // What this peer sent to the remote: events (as the remote reads them), UdpStreamData, commands.
    public readonly List<object> Outbox = new List<object>();
    public readonly HashSet<BoltEntity> ScopedEntities = new HashSet<BoltEntity>();
    public int StreamBandwidth;
    /// <summary>
    /// Both pings are fixed at zero here, unlike Bolt, which reports the measured round-trip time
    /// of the connection.
    /// </summary>
    public float PingNetwork => 0f;
    public float PingAliased => 0f;
    /// <summary>
    /// Always zero in this stub, where Bolt reports the measured incoming and outgoing traffic
    /// rates.
    /// </summary>
    public int BitsPerSecondIn => 0;
    public int BitsPerSecondOut => 0;

    internal BoltConnection(UdpEndPoint endpoint) { RemoteEndPoint = endpoint; }
    /// <summary>
    /// The bandwidth is only stored and limits nothing here, unlike Bolt, which paces streamed data
    /// by it.
    /// </summary>
    public void SetStreamBandwidth(int bytesPerSecond) => StreamBandwidth = bytesPerSecond;
    public void StreamBytes(UdpChannelName channel, byte[] data) => Outbox.Add(new UdpStreamData { Channel = channel, Data = (byte[])data.Clone() });
    public void Disconnect() => Disconnect(null);
    public void Disconnect(IProtocolToken token)
    {
        if (!IsConnected) return;
        DisconnectToken = BoltNetwork.CrossToken(token);
        BoltNetwork.Later(() => BoltNetwork.Drop(this));
    }

    // Host/tests: what the remote peer sends to this one (handled in the next frame's poll).
    public void ReceiveEvent(Bolt.Event evnt) { Bolt.Event e = evnt.CrossCopy(this); BoltNetwork.Later(() => BoltNetwork.Raise(e)); }
    public void ReceiveStream(UdpChannelName channel, byte[] data) =>
        BoltNetwork.Later(() => BoltNetwork.EachGlobal(l => l.StreamDataReceived(this, new UdpStreamData { Channel = channel, Data = (byte[])data.Clone() })));
    // Host/tests on a client: the server puts one of its entities in scope here, optionally giving this peer control.
    public BoltEntity ReceiveEntity(PrefabId prefabId, Vector3 position, Quaternion rotation, bool control = false, IProtocolToken controlToken = null)
    {
        BoltEntity en = BoltNetwork.Attach(BoltNetwork.Make(prefabId, position, rotation), false);
        if (control) en.GainControl(BoltNetwork.CrossToken(controlToken));
        return en;
    }
    public override string ToString() => "[BoltConnection " + RemoteEndPoint + "]";
}

public class BoltEntitySettingsModifier
{
    readonly BoltEntity entity;
    internal BoltEntitySettingsModifier(BoltEntity e) { entity = e; }
    public PrefabId prefabId { get => entity.prefabId; set => entity.prefabId = value; }
}

public class BoltEntity : MonoBehaviour
{
    public PrefabId prefabId;
    bool attached, owner, control, frozen;
    internal NetworkState State;
    internal readonly Queue<Command> commands = new Queue<Command>();
    internal readonly HashSet<BoltConnection> idleFor = new HashSet<BoltConnection>();

    public bool isAttached => attached;
    public bool isOwner => owner;
    public bool hasControl => control;
    public bool isControllerOrOwner => owner || control;
    public bool isFrozen => frozen;
    public NetworkId networkId { get; private set; }
    public BoltConnection controller { get; private set; }
    public IProtocolToken controlGainedToken { get; private set; }

    internal void SetAttached(bool isAttached, bool isOwner, NetworkId id) { attached = isAttached; owner = isOwner; networkId = id; }
    public BoltEntitySettingsModifier ModifySettings() => new BoltEntitySettingsModifier(this);
    public void SetScope(BoltConnection connection, bool inScope) { if (inScope) connection.ScopedEntities.Add(this); else connection.ScopedEntities.Remove(this); }
    public void Idle(BoltConnection connection, bool idle) { if (idle) idleFor.Add(connection); else idleFor.Remove(connection); }
    public void Freeze(bool pause) => frozen = pause;
    public void TakeControl() => GainControl(null);
    /// <summary>
    /// Only records the controller and a copy of the token; in Bolt the remote peer is also told it
    /// gained control.
    /// </summary>
    public void AssignControl(BoltConnection connection, IProtocolToken token) { controller = connection; controlGainedToken = BoltNetwork.CrossToken(token); }
    internal void GainControl(IProtocolToken token)
    {
        control = true;
        controlGainedToken = token;
        BoltNetwork.EachGlobal(l => l.ControlOfEntityGained(this));
        BoltNetwork.EachBehaviour(this, b => b.ControlGained());
    }
    public void QueueInput(ICommandInput input)
    {
        Command cmd = ((ICommandSource)input).Command;
        commands.Enqueue(cmd);
        if (!owner && BoltNetwork.server != null) BoltNetwork.server.Outbox.Add(cmd);
    }
    void OnDestroy() { if (attached) BoltNetwork.Detach(this); }
    public static implicit operator GameObject(BoltEntity entity) => entity?.gameObject;
}

public static class BoltLauncher
{
    public static UdpPlatform Platform { get; private set; }
    /// <summary>
    /// The platform is only stored; no socket is ever made from it, as Bolt does.
    /// </summary>
    public static void SetUdpPlatform(UdpPlatform platform) => Platform = platform;
    public static void StartServer() => BoltNetwork.Start(true);
    /// <summary>
    /// The endpoint is ignored and no socket is bound, unlike Bolt, which listens on it.
    /// </summary>
    public static void StartServer(UdpEndPoint endpoint) => BoltNetwork.Start(true);
    public static void StartClient() => BoltNetwork.Start(false);
    public static void Shutdown() => BoltNetwork.Shutdown();
}

public static class BoltNetwork
{
    static readonly Dictionary<Type, int> tokenIds = new Dictionary<Type, int>();
    static readonly List<Type> tokenTypes = new List<Type>();
    static readonly Dictionary<PrefabId, GameObject> prefabs = new Dictionary<PrefabId, GameObject>();
    static readonly List<BoltConnection> conns = new List<BoltConnection>(), pending = new List<BoltConnection>();
    static readonly List<BoltEntity> entities = new List<BoltEntity>();
    static readonly List<Action> queue = new List<Action>();
    static List<Action> shutdownCallbacks;
    static GameObject root;
    static int frame, channels;
    static uint remotes;
    static ulong nextId;
    static bool startDone, shuttingDown, inRequest;

    public static bool isRunning { get; private set; }
    public static bool isServer { get; private set; }
    public static bool isClient { get; private set; }
    public static BoltConnection server { get; private set; }
    public static IEnumerable<BoltConnection> connections => conns.ToArray();
    /// <summary>
    /// Counts this peer's own ticks; on a Bolt client serverFrame follows the server's frame
    /// instead.
    /// </summary>
    public static int serverFrame => frame;

    // Host/tests: the server a client's Connect reaches: (endpoint, connect token as sent) -> (accept, accept/refuse token), null = no answer.
    public static Func<UdpEndPoint, IProtocolToken, (bool accept, IProtocolToken token)?> RemoteServer;

    // Host/tests: the prefab BoltNetwork.Instantiate copies for an id.
    public static void RegisterPrefab(PrefabId prefabId, GameObject prefab)
    {
        prefabs[prefabId] = prefab;
        (prefab.GetComponent<BoltEntity>() ?? prefab.AddComponent<BoltEntity>()).prefabId = prefabId;
    }

    // Host/tests: a remote client asks a running server to connect; ConnectRequest runs now, Connected once accepted.
    public static BoltConnection ConnectRemoteClient(IProtocolToken connectToken)
    {
        var c = new BoltConnection(new UdpEndPoint(new UdpIPv4Address(0x0A000000u + ++remotes), 27000)) { ConnectToken = CrossToken(connectToken) };
        pending.Add(c);
        inRequest = true;
        try { EachGlobal(l => l.ConnectRequest(c.RemoteEndPoint, c.ConnectToken)); }
        finally { inRequest = false; }
        if (c.IsConnected) EachGlobal(l => l.Connected(c));
        return c;
    }

    // Tests: forget every peer, entity, prefab and token class; entities still attached are detached, as a shutdown does.
    public static void Reset()
    {
        foreach (BoltEntity en in entities.ToArray()) Detach(en);
        isRunning = isServer = isClient = startDone = shuttingDown = false;
        server = null; root = null; RemoteServer = null; frame = 0;
        conns.Clear(); pending.Clear(); entities.Clear(); queue.Clear(); prefabs.Clear(); tokenIds.Clear(); tokenTypes.Clear();
    }

    public static void RegisterTokenClass<T>() where T : class, IProtocolToken, new()
    {
        if (tokenIds.ContainsKey(typeof(T))) return;
        tokenIds[typeof(T)] = tokenTypes.Count;
        tokenTypes.Add(typeof(T));
    }

    // A token crossing a connection: written to a packet, read back into a new object of its registered class.
    internal static IProtocolToken CrossToken(IProtocolToken token)
    {
        if (token == null) return null;
        if (!tokenIds.TryGetValue(token.GetType(), out int id)) throw new InvalidOperationException("Bolt: token class " + token.GetType().Name + " is not registered");
        var packet = new UdpPacket();
        packet.WriteInt(id);
        token.Write(packet);
        var copy = (IProtocolToken)Activator.CreateInstance(tokenTypes[packet.ReadInt()]);
        copy.Read(packet);
        return copy;
    }

    /// <summary>
    /// Mode and priority are ignored in this stub; Bolt uses them to choose reliable or unreliable
    /// delivery and to rank channels.
    /// </summary>
    public static UdpChannelName CreateStreamChannel(string name, UdpChannelMode mode, int priority) => new UdpChannelName(++channels, name);

    public static void Connect(UdpEndPoint endpoint, IProtocolToken token)
    {
        EachGlobal(l => l.ConnectAttempt(endpoint, token));
        var remote = RemoteServer;
        // With no host set, or a null answer below, the attempt stays open forever: this stub
        // never raises ConnectFailed, which Bolt raises once its connect attempts time out.
        if (remote == null) return;
        IProtocolToken sent = CrossToken(token);
        Later(() =>
        {
            var answer = remote(endpoint, sent);
            if (answer == null) return;
            if (!answer.Value.accept) { EachGlobal(l => l.ConnectRefused(endpoint, CrossToken(answer.Value.token))); return; }
            var c = new BoltConnection(endpoint) { ConnectToken = token, AcceptToken = CrossToken(answer.Value.token), IsConnected = true };
            server = c;
            conns.Add(c);
            EachGlobal(l => l.Connected(c));
        });
    }

    public static void Accept(UdpEndPoint endpoint, IProtocolToken acceptToken)
    {
        BoltConnection c = pending.Find(p => p.RemoteEndPoint.Equals(endpoint));
        if (c == null) return;
        pending.Remove(c);
        c.AcceptToken = CrossToken(acceptToken);
        c.IsConnected = true;
        conns.Add(c);
        if (!inRequest) EachGlobal(l => l.Connected(c));
    }

    public static void Refuse(UdpEndPoint endpoint, IProtocolToken refuseToken)
    {
        BoltConnection c = pending.Find(p => p.RemoteEndPoint.Equals(endpoint));
        if (c == null) return;
        pending.Remove(c);
        c.Refused = true;
        c.RefuseToken = CrossToken(refuseToken);
    }

    internal static void Drop(BoltConnection c)
    {
        if (!conns.Remove(c)) return;
        c.IsConnected = false;
        EachGlobal(l => l.Disconnected(c));
        if (server == c) server = null;
    }

    public static BoltEntity Instantiate(PrefabId prefabId) => Instantiate(prefabId, Vector3.zero, Quaternion.identity);
    public static BoltEntity Instantiate(PrefabId prefabId, Vector3 position, Quaternion rotation) => Attach(Make(prefabId, position, rotation), true);

    internal static BoltEntity Make(PrefabId id, Vector3 position, Quaternion rotation)
    {
        GameObject go;
        if (prefabs.TryGetValue(id, out GameObject prefab)) go = Object.Instantiate(prefab, position, rotation);
        else { go = new GameObject(BoltPrefabs.NameOf(id)); go.transform.position = position; go.transform.rotation = rotation; }
        BoltEntity en = go.GetComponent<BoltEntity>() ?? go.AddComponent<BoltEntity>();
        en.prefabId = id;
        return en;
    }

    internal static BoltEntity Attach(BoltEntity en, bool owner)
    {
        en.SetAttached(true, owner, new NetworkId(++nextId));
        en.State = CreateState(en);
        entities.Add(en);
        EachBehaviour(en, b => b.Attached());
        EachGlobal(l => l.EntityAttached(en));
        return en;
    }

    // The state class generated for the I*State an entity's listener is written for.
    static NetworkState CreateState(BoltEntity en)
    {
        foreach (EntityBehaviour b in en.GetComponents<EntityBehaviour>())
            for (Type t = b.GetType(); t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EntityEventListener<>))
                    return (NetworkState)Activator.CreateInstance(typeof(BoltNetwork).Assembly.GetType(t.GetGenericArguments()[0].Name.Substring(1)));
        return null;
    }

    internal static void Detach(BoltEntity en)
    {
        en.SetAttached(false, en.isOwner, en.networkId);
        entities.Remove(en);
        foreach (BoltConnection c in conns) c.ScopedEntities.Remove(en);
        EachBehaviour(en, b => b.Detached());
    }

    public static void Destroy(BoltEntity entity) => Destroy(entity.gameObject);
    public static void Destroy(GameObject gameObject)
    {
        BoltEntity en = gameObject.GetComponent<BoltEntity>();
        if (en != null && en.isAttached) Detach(en);
        Object.Destroy(gameObject);
    }

    internal static void Send(Bolt.Event e)
    {
        if (!isRunning) return;
        bool local = false;
        IEnumerable<BoltConnection> remote = Array.Empty<BoltConnection>();
        BoltConnection[] toServer = server != null ? new[] { server } : Array.Empty<BoltConnection>();
        BoltEntity en = e.entity;
        switch (e.kind)
        {
            case Bolt.Event.Kind.Global:
                if (e.globalTargets == GlobalTargets.Everyone) { local = true; remote = conns.ToArray(); }
                else if (e.globalTargets == GlobalTargets.OnlyServer) { local = isServer; remote = toServer; }
                else { local = isClient; remote = conns.ToArray(); }
                break;
            case Bolt.Event.Kind.Connection:
                if (e.connection != null) remote = new[] { e.connection };
                break;
            default:
                BoltConnection[] scoped = isServer ? conns.Where(c => c.ScopedEntities.Contains(en) || en.controller == c).ToArray() : toServer;
                if (e.entityTargets == EntityTargets.Everyone) { local = true; remote = scoped; }
                else if (e.entityTargets == EntityTargets.OnlyOwner) { local = en.isOwner; remote = en.isOwner ? Array.Empty<BoltConnection>() : toServer; }
                else { local = !en.isOwner && !en.hasControl; remote = isServer ? scoped.Where(c => c != en.controller) : Array.Empty<BoltConnection>(); }
                break;
        }
        foreach (BoltConnection c in remote) c.Outbox.Add(e.CrossCopy(null));
        if (!local) return;
        e.RaisedBy = null;
        e.FromSelf = true;
        Later(() => Raise(e));
    }

    internal static void Raise(Bolt.Event e)
    {
        IEnumerable<MonoBehaviour> listeners = e.kind == Bolt.Event.Kind.Entity
            ? (e.entity == null ? Array.Empty<MonoBehaviour>() : e.entity.GetComponents<EntityEventListener>())
            : GlobalListeners();
        foreach (MonoBehaviour l in listeners)
        {
            MethodInfo m = l.GetType().GetMethod("OnEvent", new[] { e.GetType() });
            if (m != null) Guard(() => m.Invoke(l, BindingFlags.DoNotWrapExceptions, null, new object[] { e }, null));
        }
    }

    static GlobalEventListener[] GlobalListeners() => Object.FindObjectsOfType<GlobalEventListener>().Where(l => l.enabled).ToArray();
    internal static void EachGlobal(Action<GlobalEventListener> call) { foreach (GlobalEventListener l in GlobalListeners()) Guard(() => call(l)); }
    internal static void EachBehaviour(BoltEntity en, Action<EntityBehaviour> call) { foreach (EntityBehaviour b in en.GetComponents<EntityBehaviour>()) Guard(() => call(b)); }
    internal static void Guard(Action call) { try { call(); } catch (Exception x) { Debug.LogException(x); } }
    internal static void Later(Action a) => queue.Add(a);

    internal static void Start(bool asServer)
    {
        if (isRunning) return;
        isRunning = true; isServer = asServer; isClient = !asServer;
        frame = 0; startDone = shuttingDown = false;
        root = new GameObject("BoltBehaviours");
        Object.DontDestroyOnLoad(root);
        root.AddComponent<BoltPoll>();
        foreach (Type t in AppDomain.CurrentDomain.GetAssemblies()
                     .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == "Bolt"))
                     .SelectMany(a => a.GetTypes())
                     .Where(t => t.IsDefined(typeof(BoltGlobalBehaviourAttribute), false) && typeof(MonoBehaviour).IsAssignableFrom(t))
                     .OrderBy(t => t.FullName))
            root.AddComponent(t);
        EachGlobal(l => l.BoltStartBegin());
    }

    internal static void Shutdown()
    {
        if (!isRunning || shuttingDown) return;
        shuttingDown = true;
        var callbacks = shutdownCallbacks = new List<Action>();
        EachGlobal(l => l.BoltShutdownBegin(cb => callbacks.Add(cb)));
    }

    // Once a frame: what arrived or was raised, then a pending shutdown completes.
    internal static void Poll()
    {
        if (!isRunning) return;
        Action[] due = queue.ToArray();
        queue.Clear();
        foreach (Action a in due) Guard(a);
        if (!shuttingDown) return;
        foreach (BoltConnection c in conns) c.IsConnected = false; // dropped without Disconnected: Bolt clears its listeners first
        conns.Clear(); server = null;
        foreach (BoltEntity en in entities.ToArray()) Destroy(en.gameObject);
        isRunning = isServer = isClient = false;
        pending.Clear(); queue.Clear();
        Object.Destroy(root);
        root = null;
        foreach (Action cb in shutdownCallbacks) Guard(cb);
    }

    // Each simulation tick (FixedUpdate, where Bolt polls its socket): the first one after the start frame raises BoltStartDone,
    // so what it spawns gets Start before the frame's Update; later ones SimulateOwner, SimulateController, then the queued commands reach ExecuteCommand.
    internal static void Tick()
    {
        if (!isRunning || shuttingDown) return;
        if (!startDone) { startDone = true; EachGlobal(l => l.BoltStartDone()); return; }
        frame++;
        foreach (BoltEntity en in entities.ToArray())
        {
            if (!en.isAttached || en.isFrozen) continue;
            if (en.isOwner) EachBehaviour(en, b => b.SimulateOwner());
            if (en.hasControl) EachBehaviour(en, b => b.SimulateController());
            while (en.commands.Count > 0)
            {
                Command cmd = en.commands.Dequeue();
                // resetState is always false here: this stub never replays commands after a
                // correction, as Bolt does with resetState true.
                EachBehaviour(en, b => b.ExecuteCommand(cmd, false));
            }
        }
    }
}

internal sealed class BoltPoll : MonoBehaviour
{
    void Update() => BoltNetwork.Poll();
    void FixedUpdate() => BoltNetwork.Tick();
}
