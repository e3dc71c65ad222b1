// Stand-in for Photon Bolt (namespace Bolt): tokens, targets, ids, events, entity states and the listener base classes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UdpKit;
using UnityEngine;

namespace Bolt
{
    public interface IProtocolToken
    {
        void Read(UdpPacket packet);
        void Write(UdpPacket packet);
    }

    public enum GlobalTargets { Everyone, OnlyServer, AllClients }
    public enum EntityTargets { Everyone, OnlyOwner, EveryoneExceptOwnerAndController }
    /// <summary>
    /// Bolt also offers Unreliable delivery; this stub has only ReliableOrdered, so every event
    /// here counts as reliable and ordered.
    /// </summary>
    public enum ReliabilityModes { ReliableOrdered }

    public delegate void AddCallback(Action callback);
    public delegate void PropertyCallbackSimple();

    public struct PrefabId
    {
        public int Value;
        public PrefabId(int value) { Value = value; }
        public override string ToString() => "[PrefabId:" + Value + "]";
    }

    public struct NetworkId : IEquatable<NetworkId>
    {
        public ulong PackedValue;
        public NetworkId(ulong value) { PackedValue = value; }
        public bool Equals(NetworkId other) => PackedValue == other.PackedValue;
        public override bool Equals(object obj) => obj is NetworkId n && Equals(n);
        public override int GetHashCode() => PackedValue.GetHashCode();
        public static bool operator ==(NetworkId a, NetworkId b) => a.PackedValue == b.PackedValue;
        public static bool operator !=(NetworkId a, NetworkId b) => a.PackedValue != b.PackedValue;
        public override string ToString() => "[NetworkId:" + PackedValue + "]";
    }

    public abstract class Command { }
    public interface ICommandInput { }
    internal interface ICommandSource { Command Command { get; } }

    // One generated event: where it goes (targets, a connection or an entity) and who raised it.
    public abstract class Event
    {
        internal enum Kind { Global, Connection, Entity }
        internal Kind kind;
        internal GlobalTargets globalTargets;
        internal EntityTargets entityTargets;
        internal BoltConnection connection;
        internal BoltEntity entity;
        internal ReliabilityModes reliability;

        public BoltConnection RaisedBy { get; internal set; }
        public bool FromSelf { get; internal set; }
        public void Send() => BoltNetwork.Send(this);

        // The copy another peer gets: tokens written to a packet and read back.
        internal Event CrossCopy(BoltConnection raisedBy)
        {
            var e = (Event)MemberwiseClone();
            foreach (FieldInfo f in GetType().GetFields())
                if (f.FieldType == typeof(IProtocolToken)) f.SetValue(e, BoltNetwork.CrossToken((IProtocolToken)f.GetValue(this)));
            e.RaisedBy = raisedBy;
            e.FromSelf = false;
            return e;
        }
    }

    public abstract class Event<T> : Event where T : Event<T>, new()
    {
        static T Make(Kind k, ReliabilityModes r) => new T { kind = k, reliability = r };
        public static T Create() => Create(GlobalTargets.Everyone);
        public static T Create(ReliabilityModes r) => Create(GlobalTargets.Everyone, r);
        public static T Create(GlobalTargets targets) => Create(targets, ReliabilityModes.ReliableOrdered);
        public static T Create(GlobalTargets targets, ReliabilityModes r) { T e = Make(Kind.Global, r); e.globalTargets = targets; return e; }
        public static T Create(BoltConnection connection) => Create(connection, ReliabilityModes.ReliableOrdered);
        public static T Create(BoltConnection connection, ReliabilityModes r) { T e = Make(Kind.Connection, r); e.connection = connection; return e; }
        public static T Create(BoltEntity entity) => Create(entity, EntityTargets.Everyone);
        public static T Create(BoltEntity entity, EntityTargets targets) { T e = Make(Kind.Entity, ReliabilityModes.ReliableOrdered); e.entity = entity; e.entityTargets = targets; return e; }
    }

    public class NetworkTransform
    {
        public Transform Simulate, Render;
    }

    public interface IState
    {
        NetworkTransform Transform { get; }
        void AddCallback(string path, PropertyCallbackSimple callback);
        void RemoveCallback(string path, PropertyCallbackSimple callback);
        void RemoveAllCallbacks();
        void SetTransforms(NetworkTransform transform, Transform simulate, Transform render = null);
        void SetAnimator(Animator animator);
    }

    // Base of the generated state classes: property callbacks run when a property's value changes.
    public abstract class NetworkState : IState
    {
        readonly Dictionary<string, List<PropertyCallbackSimple>> callbacks = new Dictionary<string, List<PropertyCallbackSimple>>();
        public NetworkTransform Transform { get; } = new NetworkTransform();
        public Animator Animator;

        public void AddCallback(string path, PropertyCallbackSimple callback)
        {
            if (!callbacks.TryGetValue(path, out var list)) callbacks[path] = list = new List<PropertyCallbackSimple>();
            list.Add(callback);
        }
        public void RemoveCallback(string path, PropertyCallbackSimple callback) { if (callbacks.TryGetValue(path, out var list)) list.Remove(callback); }
        public void RemoveAllCallbacks() => callbacks.Clear();
        public void SetTransforms(NetworkTransform transform, Transform simulate, Transform render = null) { transform.Simulate = simulate; transform.Render = render; }
        public void SetAnimator(Animator animator) => Animator = animator;

        protected void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            // Only bool values reach the Animator in this stub; Bolt also drives mecanim-bound
            // float, integer and trigger parameters.
            if (Animator != null && value is bool on) Animator.SetBool(name, on); // mecanim-bound parameter
            if (callbacks.TryGetValue(name, out var list))
                foreach (PropertyCallbackSimple cb in list.ToArray()) BoltNetwork.Guard(() => cb());
        }
    }

    public abstract class EntityBehaviour : MonoBehaviour
    {
        public BoltEntity entity => GetComponent<BoltEntity>();
        public virtual void Attached() { }
        public virtual void Detached() { }
        public virtual void SimulateOwner() { }
        public virtual void SimulateController() { }
        public virtual void ControlGained() { }
        public virtual void ControlLost() { }
        public virtual void ExecuteCommand(Command command, bool resetState) { }
    }

    public abstract class EntityEventListener : EntityBehaviour
    {
        public virtual void OnEvent(EventCastSkill evnt) { }
        public virtual void OnEvent(EventGotHit evnt) { }
        public virtual void OnEvent(EventPlayerTryRespawn evnt) { }
        public virtual void OnEvent(EventSpawnEffect evnt) { }
    }

    public abstract class EntityEventListener<TState> : EntityEventListener where TState : IState
    {
        public TState state { get { BoltEntity e = entity; return e == null ? default : (TState)(object)e.State; } }
    }

    public abstract class GlobalEventListener : MonoBehaviour
    {
        public virtual void BoltStartBegin() { }
        public virtual void BoltStartDone() { }
        public virtual void BoltShutdownBegin(AddCallback registerDoneCallback) { }
        public virtual void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void Connected(BoltConnection connection) { }
        public virtual void Disconnected(BoltConnection connection) { }
        public virtual void EntityAttached(BoltEntity entity) { }
        public virtual void ControlOfEntityGained(BoltEntity entity) { }
        public virtual void ControlOfEntityLost(BoltEntity entity) { }
        public virtual void StreamDataReceived(BoltConnection connection, UdpStreamData data) { }

        public virtual void OnEvent(EventBuffChangedStacks evnt) { }
        public virtual void OnEvent(EventBuffReceive evnt) { }
        public virtual void OnEvent(EventChangeActionBar evnt) { }
        public virtual void OnEvent(EventChangeArea evnt) { }
        public virtual void OnEvent(EventChatMessage evnt) { }
        public virtual void OnEvent(EventChatServerMessage evnt) { }
        public virtual void OnEvent(EventCollectDrop evnt) { }
        public virtual void OnEvent(EventCraftingAnswer evnt) { }
        public virtual void OnEvent(EventCraftingCancel evnt) { }
        public virtual void OnEvent(EventCraftingClose evnt) { }
        public virtual void OnEvent(EventCraftingStart evnt) { }
        public virtual void OnEvent(EventCreateDrop evnt) { }
        public virtual void OnEvent(EventDropReceiveAnswer evnt) { }
        public virtual void OnEvent(EventGetDevAccess evnt) { }
        public virtual void OnEvent(EventHitNumber evnt) { }
        public virtual void OnEvent(EventInventoryChangeStyle evnt) { }
        public virtual void OnEvent(EventInventoryDrop evnt) { }
        public virtual void OnEvent(EventInventoryDurabilityUpdate evnt) { }
        public virtual void OnEvent(EventInventoryEquip evnt) { }
        public virtual void OnEvent(EventInventoryMove evnt) { }
        public virtual void OnEvent(EventInventoryRemove evnt) { }
        public virtual void OnEvent(EventInventoryServerAdd evnt) { }
        public virtual void OnEvent(EventInventoryServerRemove evnt) { }
        public virtual void OnEvent(EventInventorySlotIncrease evnt) { }
        public virtual void OnEvent(EventInventoryUnEquip evnt) { }
        public virtual void OnEvent(EventInventoryUse evnt) { }
        public virtual void OnEvent(EventLoadingFinished evnt) { }
        public virtual void OnEvent(EventNewSkillLearned evnt) { }
        public virtual void OnEvent(EventPlayerDie evnt) { }
        public virtual void OnEvent(EventPlayerGoldChange evnt) { }
        public virtual void OnEvent(EventPlayerRespawn evnt) { }
        public virtual void OnEvent(EventPlayerTeleportation evnt) { }
        public virtual void OnEvent(EventPlayerXPReceived evnt) { }
        public virtual void OnEvent(EventReceiveChunk evnt) { }
        public virtual void OnEvent(EventRecipeLearned evnt) { }
        public virtual void OnEvent(EventSendAnnouncement evnt) { }
        public virtual void OnEvent(EventShopAnswer evnt) { }
        public virtual void OnEvent(EventShopBuy evnt) { }
        public virtual void OnEvent(EventShopClose evnt) { }
        public virtual void OnEvent(EventShopSell evnt) { }
        public virtual void OnEvent(EventSpawnEffect evnt) { }
        public virtual void OnEvent(EventTalkingAnswer evnt) { }
        public virtual void OnEvent(EventTalkingClose evnt) { }
        public virtual void OnEvent(EventTeleporterStoneAnswer evnt) { }
        public virtual void OnEvent(EventTeleporterStoneClose evnt) { }
        public virtual void OnEvent(EventTeleporterStoneExecution evnt) { }
        public virtual void OnEvent(EventUpgradeAdd evnt) { }
        public virtual void OnEvent(EventUpgradeAnswer evnt) { }
        public virtual void OnEvent(EventUpgradeClose evnt) { }
        public virtual void OnEvent(EventUpgradeExecution evnt) { }
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class BoltGlobalBehaviourAttribute : Attribute { }

public static class BoltUtils
{
    public static Color ReadColorRGB(this UdpPacket packet) => new Color(packet.ReadFloat(), packet.ReadFloat(), packet.ReadFloat());
    public static void WriteColorRGB(this UdpPacket packet, Color c) { packet.WriteFloat(c.r); packet.WriteFloat(c.g); packet.WriteFloat(c.b); }
    public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);
}
