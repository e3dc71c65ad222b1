/*
 * Tracks item and money drops, giving each a unique ID from one counter and a countdown, and shows
 * them as either a local visual, a network event to one player's connection, or a networked shared
 * object. Generation filters players by area and distance, rolls drops separately for each player,
 * and records every drop in allDrops before showing it. Collection checks ownership and reach,
 * hands the item to the player and removes the entry. A client instead sends a request and keeps a
 * callback per drop ID until the answer arrives. OnUpdate counts entries down and expires them;
 * OnAwake must run first because it creates the collections.
 */
using Bolt;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manager for dealing with drops
/// 
/// Shared drops: drops that are present when the bosses are killed; the same drop stays there until someone collects it, then it's removed
/// Personal drops: drops from monsters; whenever someone gets a drop from a monster, they will see it but no-one else will
/// </summary>
[Manager("Drop Manager")]
public class DropManager : BaseManager<DropManager>
{
    /// <summary>
    /// Every drop this side has generated, both shared and personal; a personal entry with a null
    /// connection belongs to the local player.
    /// </summary>
    private List<DropEntry> allDrops;
    /// <summary>
    /// Pre-incremented before each use, so the first ID is 1; shared and personal drops share this
    /// counter, so their IDs do not collide.
    /// </summary>
    private int m_lastDropId;
    private GameObject DropMoneyPrefab;
    private GameObject DropItemPrefab;
    /// <summary>
    /// Visuals shown on this machine for the local player's personal drops, keyed by drop ID.
    /// </summary>
    private Dictionary<int, WorldDrop> m_personalDrops;
    /// <summary>
    /// Callbacks waiting for the server's answer, one per drop ID; a second request for the same ID
    /// replaces the earlier callback.
    /// </summary>
    private Dictionary<int, Action<int>> m_dropHandler;

    /// <summary>
    /// Shared entries have no connection and carry a WorldDrop; personal entries have an owner
    /// connection, null for the local player, and no WorldDrop.
    /// </summary>
    private class DropEntry
    {
        private BoltConnection m_Connection;
        private bool m_forAllPlayers;
        public Vector3 Position;
        public CountedItem Item;
        public int DropID;
        public WorldDrop WorldDrop;
        public float RemainingTime;

        /// <summary>
        /// Shared constructor: isForAll is true and the connection is null, so isLocal is also true
        /// for shared entries.
        /// </summary>
        public DropEntry(Vector3 position, CountedItem item, int id, WorldDrop worldDrop)
            : this(null, true, position, item, id, worldDrop)
        {
        }
        public DropEntry(BoltConnection conn, Vector3 position, CountedItem item, int id)
            : this(conn, false, position, item, id, null)
        {
        }

        private DropEntry(BoltConnection conn, bool allPlayers, Vector3 position, CountedItem item, int id, WorldDrop worldDrop)
        {
            m_Connection = conn;
            m_forAllPlayers = allPlayers;
            Position = position;
            Item = item;
            DropID = id;
            WorldDrop = worldDrop;
            // Every entry starts with the full unload time, which OnUpdate counts down.
            RemainingTime = CGlobals.TIME_UNTIL_DROP_UNLOAD;
        }

        public BoltConnection Connection
        {
            get { return m_Connection; }
        }
        public bool isLocal
        {
            get { return m_Connection == null; }
        }
        public bool isForAll
        {
            get { return m_forAllPlayers; }
        }
        /// <summary>
        /// A shared entry matches any connection, null included; a local personal entry matches
        /// only a null connection.
        /// </summary>
        public bool isFor(BoltConnection connection)
        {
            if (m_forAllPlayers)
                return true;

            return m_Connection == connection;
        }
    }


    public DropManager()
    { }

    public override void OnAwake()
    {
        DropItemPrefab = BaseManager<SGDataManager>.Instance.LoadPrefabObjects("ItemDrop");
        DropMoneyPrefab = BaseManager<SGDataManager>.Instance.LoadPrefabObjects("MoneyDrop");
        allDrops = new List<DropEntry>();
        m_personalDrops = new Dictionary<int, WorldDrop>();
        m_dropHandler = new Dictionary<int, Action<int>>();
    }
    /// <summary>
    /// Only the local personal visuals are destroyed here; allDrops entries are just removed from
    /// the list and pending callbacks are discarded.
    /// </summary>
    public void Reset()
    {
        allDrops.Clear();
        foreach (var cur in m_personalDrops)
        {
            cur.Value.DestroyMe();
        }
        m_personalDrops.Clear();
        m_dropHandler.Clear();
    }

    public override void OnUpdate()
    {
        // Expired entries are gathered first because removeDrop removes from allDrops, which
        // cannot change during the foreach.
        List<DropEntry> toRemove = new List<DropEntry>();
        foreach (var cur in allDrops)
        {
            cur.RemainingTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
            // Uses in-game delta time; an entry with 0.01 left and a delta of 0.02 reaches -0.01
            // and expires, while exactly 0 survives one more frame.
            if (cur.RemainingTime < 0)
            {
                toRemove.Add(cur);
            }
        }

        foreach (var cur in toRemove)
        {
            removeDrop(cur);
        }
    }

    /// <summary>
    /// Spawns a drop for a specific player
    /// </summary>
    /// <param name="p">The player</param>
    /// <param name="ci">The drop, counted</param>
    public void SpawnDropForPlayer(Player p, CountedItem ci)
    {
        ItemDropContainer idc = new ItemDropContainer();
        // Wraps the single counted item in a one-entry drop container so it goes through the
        // normal generation path; the player's own position is the centre, so the distance check
        // passes.
        idc.addDropGroup(new DGDropGroup(new DGItemDrop[] { new DGItemDrop(ci.ID, 1, ci.Count) }));
        GenerateDropsForPlayer(new Player[] { p }, p.Position, p.RegionID, p.DungeonID, new DropDropperHelper(p.Level), idc);
    }

    public void GenerateDropsForPlayer(Vector3 position, int regionID, string dungeonID, IDropDropper dropper, ItemDropContainer dropcontainer)
    {
        // Considers every player; the area and distance filters are applied by the overload below.
        var allPlayers = BaseManager<EntityManager>.Instance.getAllPlayer();
        GenerateDropsForPlayer(allPlayers, position, regionID, dungeonID, dropper, dropcontainer);
    }
    public void GenerateDropsForPlayer(Player[] players, Vector3 position, int regionID, string dungeonID, IDropDropper dropper, ItemDropContainer dropcontainer)
    {
        foreach (var cur in players)
        {
            if (cur.RegionID != regionID || cur.DungeonID != dungeonID)
                continue;

            // Only players in the same region and dungeon and within DROP_RADIUS_FOR_GENERATION of
            // the drop point get a roll.
            if (Vector3.Distance(cur.Position, position) > CGlobals.DROP_RADIUS_FOR_GENERATION)
                continue;

            // Each player rolls independently, so two nearby players can get different drops.
            List<CountedItem> droppedItems = dropcontainer.generateDropsFor(dropper, cur);
            if (droppedItems.Count == 0)
                continue; //no drops for this player

            BoltConnection conn = GameVars.Session.getConnectionFromPlayer(cur);
            // With no connection, the drop is kept only for the local player; it then goes through
            // sendDropToPlayer with a null connection and is shown locally.
            if (conn == null) //either not logged in or (if pressed in gamemode) main-local-co-op player, ignore this
            {
                if(cur != GameVars.Session.MyCharacter.MyPlayer) //onlykick this guy if he's another player, not you.
                    continue; //means this doesn't exist on our client behind this screen
            }
            foreach (var drop in droppedItems)
            {
                sendDropToPlayer(position, regionID, dungeonID, conn, drop);
            }
        }
    }
    private void sendDropToPlayer(Vector3 position, int regionID, string dungeonID, BoltConnection conn, CountedItem drop)
    {
        // Each item gets its own landing point.
        Vector3 target = getDropTarget(position, CGlobals.DROP_RADIUS_FROM_SPAWN);

        // The entry is recorded before anything is shown, so the ID sent out always matches an
        // entry in allDrops.
        allDrops.Add(new DropEntry(conn, target, drop, ++m_lastDropId));

        bool isMoney = drop.Item is ItemMoney;

        if (conn == null)
        {
            // The visual starts at the spawn position and is given the landing target.
            addPersonalDrop(drop.Item.getPrefabName(), m_lastDropId, drop.Item.Rarity, position, regionID, dungeonID, target, drop.Item.AutoCollect, !isMoney);
        }
        else
        {
            // The same values addPersonalDrop takes are sent to that one connection only.
            var EventSend = EventCreateDrop.Create(conn);
            EventSend.PrefabName = drop.Item.getPrefabName();
            EventSend.ID = m_lastDropId;
            EventSend.Rarity = (int)drop.Item.Rarity;
            EventSend.Position = position;
            EventSend.Target = target;
            EventSend.AutoCollect = drop.Item.AutoCollect;
            EventSend.IsItem = !isMoney;
            EventSend.Send();
        }
    }    

    /// <summary>
    /// Where the drop will land. A random offset, but checked for collisions so it won't spawn in a wall... (mostly tested for dungeons)
    /// </summary>
    /// <param name="position"></param>
    /// <param name="radius"></param>
    /// <returns></returns>
    private Vector3 getDropTarget(Vector3 position, float radius)
    {
        // Casts a ray from half a unit above the spawn toward a random point. If a collider is
        // hit, the drop lands halfway between spawn and hit point on x and z. Example: spawn
        // (0,0,0), random point (4,0,0), hit at (2,0,0) gives deltaVec (2,0,0) and x = 2 - 1 = 1.
        // The height always comes from getBiomeEntityHeight.
        Vector3 origTarget = CUtils.GetRandomizedCirclePoint(position, radius);

        Vector3 deltaVec = origTarget - position;
        RaycastHit hitInfo;
        if (Physics.Raycast(position + 0.5f*Vector3.up, deltaVec, out hitInfo, deltaVec.magnitude, LayerHelper.AllWorldColliders, QueryTriggerInteraction.Ignore))
        {
            deltaVec = hitInfo.point - position;
            return new Vector3(
                hitInfo.point.x - .5f * deltaVec.x,
                TalDoriaWorldGen.getBiomeEntityHeight(hitInfo.point),
                hitInfo.point.z - .5f * deltaVec.z);
        }
        return new Vector3(origTarget.x, TalDoriaWorldGen.getBiomeEntityHeight(origTarget), origTarget.z);
    }

    #region common-drop operations
    public void tryCollectPersonalDrop(BoltConnection connection, int dropID)
    {
        // The result code goes back to the requesting connection, reliable and ordered.
        int result = BaseManager<DropManager>.Instance.collectDrop(connection, dropID);
        var answer = EventDropReceiveAnswer.Create(connection, ReliabilityModes.ReliableOrdered);
        answer.ID = dropID;
        answer.Reason = result;
        answer.Send();
    }

    /// <summary>
    /// Collects the drop. 0 = nicht gefunden, 1 = erfolgreich, 2 = kein Platz im Inventar
    /// </summary>
    /// <returns></returns>
    public int collectDrop(BoltConnection connection, int dropID)
    {
        // A null connection stands for the local player.
        Player player = GameVars.Session.getCharacter(connection).MyPlayer;
        if (player == null)
            return 0;
        // Code 0 covers both an unknown drop and one out of reach.
        var info = getDrop(connection, dropID, player.Position);
        if (info == null)
            return 0;
        // With code 2 (receiveItem refused), the entry stays so the drop can be collected later.
        int retVal = player.receiveItem(info, ECauseReason.Collected) ? 1 : 2;
        if (retVal == 1)
            removeDrop(connection, dropID);
        return retVal;
    }
    public bool hasDropInReach(BoltConnection connection, Vector3 position)
    {
        // Shared drops count as in reach for every connection.
        for (int i = 0; i < allDrops.Count; i++)
        {
            if (allDrops[i].isFor(connection))
            {
                float dist = Vector3.Distance(position, allDrops[i].Position);
                if (dist <= CGlobals.DROP_COLLECT_RADIUS)
                    return true;
            }
        }
        return false;
    }
    private CountedItem getDrop(BoltConnection connection, int dropID, Vector3 position)
    {
        for (int i = 0; i < allDrops.Count; i++)
        {
            // IDs are unique, so the first ID match is the only one; being too far returns null
            // instead of searching on.
            if (allDrops[i].DropID == dropID && allDrops[i].isFor(connection))
            {
                float dist = Vector3.Distance(position, allDrops[i].Position);
                if (dist > CGlobals.DROP_COLLECT_RADIUS)
                    return null;
                return allDrops[i].Item;
            }
        }
        return null;
    }

    /// <summary>
    /// Internal: Removes the drop.
    /// </summary>
    /// <param name="de"></param>
    private void removeDrop(DropEntry de)
    {
        // Removing an entry twice is a no-op.
        if (!allDrops.Contains(de))
        {
            return;
        }

        // isForAll is checked first because shared entries also have a null connection and would
        // otherwise be treated as local.
        if (de.isForAll)
        {
            de.WorldDrop.DestroyMe();
        }
        else if (de.isLocal)
        {
            removePersonalDrop(de.DropID);
        }
        else
        {
            // The remote owner gets reason 0; OnReceiveDropAnswer removes the personal drop for 0
            // as well as for 1.
            var answer = EventDropReceiveAnswer.Create(de.Connection, ReliabilityModes.ReliableOrdered);
            answer.ID = de.DropID;
            answer.Reason = 0;
            answer.Send();
        }
        allDrops.Remove(de);
    }
    private void removeDrop(BoltConnection connection, int dropID)
    {
        for (int i = 0; i < allDrops.Count; i++)
        {
            if (allDrops[i].DropID == dropID && allDrops[i].isFor(connection))
            {
                // Only shared objects are destroyed here.
                if (allDrops[i].isForAll)
                {
                    allDrops[i].WorldDrop.DestroyMe();
                }
                allDrops.RemoveAt(i);
                // The loop stops right after RemoveAt, so the index shift does not matter.
                break;
            }
        }
    }
    #endregion

    #region Shared Drops
    /// <summary>
    /// Spawns a drop that anyone can collect. Used for dungeon encounters.
    /// </summary>
    /// <param name="drop">The drop.</param>
    /// <param name="position">The position.</param>
    /// <param name="regionID">The region identifier.</param>
    /// <param name="dungeonID">The dungeon identifier.</param>
    public void spawnSharedDrop(CountedItem drop, Vector3 position, int regionID, string dungeonID)
    {
        Vector3 target = getDropTarget(position, CGlobals.DROP_RADIUS_FROM_SPAWN);
        // The networked object starts at the spawn point and is given the landing target; the
        // entry uses the shared constructor, so any connection can collect it.
        GameObject go = BoltNetwork.Instantiate(BoltPrefabs.SharedWorldDrop, position, Quaternion.identity);
        WorldDrop wd = go.GetComponent<WorldDrop>();
        wd.InitSharedDropServer(drop.Item.getPrefabName(), ++m_lastDropId, drop.Item.Rarity, target);
        wd.setArea(regionID, dungeonID);
        allDrops.Add(new DropEntry(target, drop, m_lastDropId, wd));
    }
    #endregion

    #region Personal Drops
    /// <summary>
    /// Adds a drop that only you'll see.
    /// </summary>
    /// <param name="prefabName">Name of the prefab.</param>
    /// <param name="id">The identifier (of the drop).</param>
    /// <param name="rarity">The rarity of the drop.</param>
    /// <param name="position">The position.</param>
    /// <param name="target">Where the drop BELONGS to.</param>
    public void addPersonalDrop(string prefabName, int id, EItemRarity rarity, Vector3 position, int regionID, string dungeonID, Vector3 target, bool autoCollect, bool IsItem)
    {
        // Chooses the item or money prefab; Dictionary.Add throws if the ID is already present.
        GameObject go = UnityEngine.Object.Instantiate(IsItem ? DropItemPrefab : DropMoneyPrefab);
        go.transform.position = position;
        WorldDrop wd = go.GetComponent<WorldDrop>();
        wd.setArea(regionID, dungeonID);
        wd.InitDrop(prefabName, id, rarity, target, autoCollect);
        m_personalDrops.Add(id, wd);
    }

    /// <summary>
    /// Tries to collect a personal drop, handles everything. When done, will call the handler with the result code.
    /// </summary>
    public void collectDrop(int dropID, Action<int> handler)
    {
        // Host or singleplayer collects directly as the local player. The handler runs before
        // removal, and codes 0 and 1 remove the visual while 2 keeps it.
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            int result = collectDrop(null, dropID);
            if (handler != null)
                handler(result);
            if (result == 0 || result == 1)
            {
                removePersonalDrop(dropID);
            }
        }
        else
        {
            // A client stores the callback and asks only the server; the visual stays until the
            // answer arrives.
            if (!m_dropHandler.ContainsKey(dropID))
                m_dropHandler.Add(dropID, handler);
            else
                m_dropHandler[dropID] = handler;

            EventCollectDrop evnt = EventCollectDrop.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            evnt.ID = dropID;
            evnt.Send();
        }
    }
    public void OnReceiveDropAnswer(int dropID, int result)
    {
        // The callback is taken out before use, so a second answer for the same ID finds none;
        // unlike the host path, the visual is removed before the callback runs.
        Action<int> handler = null;
        if (m_dropHandler.ContainsKey(dropID))
        {
            handler = m_dropHandler[dropID];
            m_dropHandler.Remove(dropID);
        }
        if (result == 0 || result == 1)
        {
            removePersonalDrop(dropID);
        }
        if (handler != null)
            handler(result);
    }

    public void removePersonalDrop(int dropID)
    {
        WorldDrop wd;
        // Unknown IDs are ignored, so repeated calls are a no-op.
        if (m_personalDrops.TryGetValue(dropID, out wd))
        {
            wd.TryDestroyMe();
            m_personalDrops.Remove(dropID);
        }
    }
    #endregion
}
