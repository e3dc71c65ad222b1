/*
 * Lets a player pay gold to travel between registered teleporter stones. A TeleporterConfig is
 * built from the player's registry, listing every stone except those near the player, each with
 * its biome coordinate and cost. Only the ID, name, biome coordinate and price go into the stream.
 * A client sends the chosen ID to the server, which checks it against the player's stored config
 * and charges gold. The player is then frozen for a short effect before being teleported. The
 * result goes back to the player, and the window closes on success.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

[Manager("Teleporter Stone Window Manager")]
public class TeleporterStoneWindowManager : BaseWindowManager<TeleporterStoneWindowManager, TeleporterStoneWindowManager.TeleporterConfig>
{
    public class TeleporterConfig : ISerializable, BaseWindowManager<TeleporterStoneWindowManager, TeleporterStoneWindowManager.TeleporterConfig>.WindowConfig
    {
        public List<TeleporterDefinition> TeleporterDefinitions;

        public TeleporterConfig() { }

        /// <summary>
        /// Stones whose XZ squared distance to the given position is under 2500 (within 50 units)
        /// are left out. The others keep their register so the teleport can be executed later.
        /// </summary>
        public TeleporterConfig(TeleporterRegistry registry, Vector3 position)
        {
            Position = position;

            TeleporterDefinitions = new List<TeleporterDefinition>();
            foreach (TeleporterRegistry.TeleporterRegister item in registry)
            {
                if (CUtils.calcXZDistanceSquared(item.Position, position) < 2500)
                    continue;

                TeleporterDefinitions.Add(
                    new TeleporterDefinition(
                        item.ID,
                        item.Name,
                        new Index2D((int)TalDoriaWorldGen.TransformWorldCoordToBiomeID(item.Position.x), (int)TalDoriaWorldGen.TransformWorldCoordToBiomeID(item.Position.y)),
                        item.CalcCost(position),
                        item
                ));
            }
        }

        /// <summary>
        /// Rebuilds the list from a count followed by that many definitions. Definitions read this
        /// way have no Register.
        /// </summary>
        public TeleporterConfig(MemoryStream ms)
        {
            int len = CUtils.ReadFromStreamInt(ms);
            TeleporterDefinitions = new List<TeleporterDefinition>(len);
            for (int i = 0; i < len; i++)
                TeleporterDefinitions.Add(new TeleporterDefinition(ms));
        }

        public Vector3 Position { get; private set; }

        /// <summary>
        /// Linear search returning the first definition with a matching ID, or null when none
        /// matches.
        /// </summary>
        public TeleporterDefinition FindDefinition(string id)
        {
            foreach (TeleporterDefinition item in TeleporterDefinitions)
            {
                if (item.ID == id)
                    return item;
            }
            return null;
        }

        public void Serialize(MemoryStream ms)
        {
            CUtils.WriteToStream(ms, TeleporterDefinitions.Count);
            foreach (TeleporterDefinition item in TeleporterDefinitions)
            {
                item.Serialize(ms);
            }
        }
    }

    public class TeleporterDefinition : ISerializable
    {
        public string ID;
        public string Name;
        public Index2D BiomeCoord;
        public uint Price;
        /// <summary>
        /// Set only by the first constructor and never written to the stream, so only a config
        /// built from a registry can execute a teleport.
        /// </summary>
        public TeleporterRegistry.TeleporterRegister Register;

        public TeleporterDefinition(string id, string name, Index2D biomecoord, uint price, TeleporterRegistry.TeleporterRegister register)
        {
            this.ID = id;
            this.Name = name;
            this.BiomeCoord = biomecoord;
            this.Price = price;
            this.Register = register;
        }

        public TeleporterDefinition(MemoryStream ms)
        {
            ID = CUtils.ReadFromStreamString(ms);
            Name = CUtils.ReadFromStreamString(ms);
            BiomeCoord = CUtils.ReadFromStreamIndex2D(ms);
            Price = CUtils.ReadFromStreamUInt(ms);
        }

        public void Serialize(MemoryStream ms)
        {
            CUtils.WriteToStream(ms, ID);
            CUtils.WriteToStream(ms, Name);
            CUtils.WriteToStream(ms, BiomeCoord);
            CUtils.WriteToStream(ms, Price);
        }
    }

    protected override byte getGameDataChannelID()
    {
        return MultiplayerGameManager.GAMECHANNEL_ID_TELEPORTERSTONEWINDOW;
    }

    protected override void sendClosingEvent(Player p)
    {
        EventTeleporterStoneClose e = EventTeleporterStoneClose.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
        e.Send();
    }

    /// <summary>
    /// The ID must be in the config stored for this player, so only stones listed in that config
    /// can be reached, at the price computed when it was built.
    /// </summary>
    private bool PlayerTryToTeleport(Player p, string id)
    {
        TeleporterConfig config = getConfig(p);
        if (config == null) { return false; }

        TeleporterDefinition targetTp = config.FindDefinition(id);
        if (targetTp == null)
        {
            return false;
        }

        // Gold is deducted at once; a price of 7500 sends a change of -7500. The player stays
        // frozen until the timed call unfreezes them and moves them through the register captured
        // in the lambda.
        if (p.Gold >= targetTp.Price)
        {
            p.ReceiveEvent(new ChangeGoldEvent((int)-targetTp.Price, ECauseReason.Buy));

            // visual execution time
            p.CreateEffectOnMe("Magic/Teleport", EHeightPlace.Bottom, false);
            p.IsFreezed = true;
            BaseManager<SGTimeManager>.Instance.addTimedCall(() =>
            {
                p.IsFreezed = false;
                targetTp.Register.DoEntityTeleport(p);
            }, 2, true);

            return true;
        }
        Debug.Log("Not enough gold [" + p.Gold + "/" + targetTp.Price + "]");
        return false;
    }

    public override void OpenWindow(TeleporterConfig config)
    {
        WindowTeleporterStone.Instance.setItemList(config.TeleporterDefinitions);
        WindowTeleporterStone.Instance.Show();
    }

    public override void CloseWindow()
    {
        WindowTeleporterStone.Instance.Hide();
    }

    public void DoTeleport(string id)
    {
        DoTeleportFor(EntityManager.getCurrentPlayer(), id);
    }

    /// <summary>
    /// The result is handled locally for the current player or sent via EventTeleporterStoneAnswer
    /// to a remote player. The window is closed only after a successful payment.
    /// </summary>
    public void DoTeleportFor(Player p, string id)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            bool result = PlayerTryToTeleport(p, id);
            if (p == EntityManager.getCurrentPlayer())
                OnTeleportAnswer(result);
            else
            {
                EventTeleporterStoneAnswer e = EventTeleporterStoneAnswer.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                e.IsSuccess = result;
                e.Send();
            }

            if (result)
                CloseWindowFor(p);
        }
        else
        {
            EventTeleporterStoneExecution e = EventTeleporterStoneExecution.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            e.ID = id;
            e.Send();
        }
    }

    public void OnTeleportAnswer(bool isSuccess)
    {
        if (isSuccess)
            WindowTeleporterStone.Instance.PlaySound_TeleportSuccess();
        else
            WindowTeleporterStone.Instance.PlaySound_TeleportFail();
    }
}
