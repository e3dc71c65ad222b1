using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the registries of every world entity, the living ones, players and AI brains, plus an ID
/// lookup, and drives their per-frame work. Every peer runs entity updates each frame, while the
/// server alone runs despawning, spawning, network scoping and brain updates, each on its own
/// countdown timer. While a registry is being iterated, m_instantCollectionChange is false, so
/// removals are queued and applied afterwards by checkRemoveLists.
/// </summary>
[Manager("Entity Manager")]
public class EntityManager : BaseManager<EntityManager>
{
    public int CountEntities { get { return m_allEntityList.Count; } }
    public int CountLivings { get { return m_allLivingList.Count; } }
    public int CountEntitiesUpdated { get { return m_updateEntityList.Count; } }
    /// <summary>
    /// On a client the count pushed in through setMPPlayerCount is reported instead of the size of
    /// the local player list.
    /// </summary>
    public int CountPlayers
    {
        get
        {
            if (GameVars.Session.IsClient)
                return m_mpPlayerCount;
            return m_playerList.Count;
        }
    }
    public void setMPPlayerCount(int count) { m_mpPlayerCount = count; }
    /// <summary>
    /// When true, getNameRange returns 0 for every living.
    /// </summary>
    public bool HideNames{get;set;}

    /// <summary>
    /// The spawn timer starts at 5 seconds, while the despawn, scoping and brain timers start at 0.
    /// They therefore fire on the first server update that has a positive DeltaTime.
    /// </summary>
    public override void OnAwake()
    {
        m_allEntityList = new List<WorldEntity>();
        m_allLivingList = new List<Living>();
        m_allBrainList = new List<BaseAIBrain>();
        m_updateEntityList = new List<WorldEntity>();
        m_removeFromEntityList = new List<WorldEntity>();
        m_removeFromBrainList = new List<BaseAIBrain>();
        m_ID2EntityList = new Dictionary<int, WorldEntity>();
        m_playerList = new List<Player>();
        m_spawnAreaList = new List<SpawnRegion>();

        m_instantCollectionChange = true;
        m_mobSpawnInterval = 5f;

        // Each new client connection recomputes the stats of every registered mob.
        MultiplayerGameManager.OnClientConnected += OnClientConnected;
    }

    private void OnClientConnected(object sender, EventArgs e)
    {
        refreshDifficulty();
    }

    private void refreshDifficulty()
    {
        // Only livings that are Mob instances are refreshed; players and other livings are
        // skipped.
        foreach(Living l in m_allLivingList)
        {
            Mob m = l as Mob;
            if (m == null)
                continue;
            m.refreshStats();
        }
    }

    /// <summary>
    /// Clears every registry and queue, but leaves m_entityID and the timers alone, so IDs keep
    /// counting upward across resets.
    /// </summary>
    public void Reset()
    {
        m_allEntityList.Clear();
        m_allLivingList.Clear();
        m_allBrainList.Clear();
        m_updateEntityList.Clear();
        m_removeFromEntityList.Clear();
        m_removeFromBrainList.Clear();
        m_ID2EntityList.Clear();
        m_playerList.Clear();
        m_spawnAreaList.Clear();

        m_instantCollectionChange = true;
    }

    public override void OnUpdate()
    {
        updateEntities();
        // Everything below runs only on the server.
        if (!GameVars.Session.IsServer)
            return;
        m_mobSpawnInterval -= BaseManager<SGTimeManager>.Instance.DeltaTime;
        m_mobDespawnInterval -= BaseManager<SGTimeManager>.Instance.DeltaTime;
        m_scopingTime -= BaseManager<SGTimeManager>.Instance.DeltaTime;
        m_brainUpdateTime -= BaseManager<SGTimeManager>.Instance.DeltaTime;

        // Each timer resets to its full interval once it drops below zero, and any overshoot is
        // discarded. For example, with a 5 s interval, a frame that leaves the timer at -0.1
        // schedules the next run a full 5 s later.
        if (m_mobDespawnInterval < 0f)
        {
            m_mobDespawnInterval = CGlobals.SPAWNSYSTEM_DESPAWN_INTERVAL;
            checkMobDespawn();
        }
        if (m_mobSpawnInterval < 0f)
        {
            m_mobSpawnInterval = CGlobals.SPAWNSYSTEM_SPAWN_INTERVAL;
            trySpawnMobs();
        }
        if (m_scopingTime < 0f)
        {
            m_scopingTime = CGlobals.NETWORK_SCOPING_UPDATE_INTERVAL;
            updateScoping();
        }

        if(m_brainUpdateTime < 0f)
        {
            // Brain think and freeze states are re-evaluated once per second.
            m_brainUpdateTime = 1f;
            updateBrains();
        }
    }
    
    /// <summary>
    /// Doomed mobs are collected first and destroyed afterwards. If DestroyMe raises OnDestroyMe,
    /// its handler edits MobGroups, and doing that inside the nested walk would change the groups
    /// being enumerated.
    /// </summary>
    private void checkMobDespawn()
    {
        List<Mob> despawnList = getDespawnList();
        foreach(Mob m in despawnList)
        {
            if (m != null)
                m.DestroyMe();
        }
    }
    
    private List<Mob> getDespawnList()
    {
        List<Mob> despawnlist = new List<Mob>();
        // Walks every mob of every spawn region, dungeon regions included; null slots left by dead
        // group members are rejected by shouldDespawn.
        foreach (var s in m_spawnAreaList)
        {
            foreach (var group in s.MobGroups)
                foreach(var m in group)
                {
                    if (shouldDespawn(m))
                        despawnlist.Add(m);
                }
        }
        return despawnlist;
    }
    
    /// <summary>
    /// A mob is kept only if some player in the same region is within the despawn distance on the
    /// XZ plane, compared squared to avoid a square root. With no players, or for a mob flagged
    /// IsInterior, the loop never returns false, so the mob is listed.
    /// </summary>
    private bool shouldDespawn(Mob mob)
    {
        if (mob == null)
            return false;
        foreach(var player in m_playerList)
        {
            if (player == null)
                continue;
            if (!mob.IsInterior && player.RegionID == mob.RegionID && CUtils.calcXZDistanceSquared(player.Position, mob.Position) < CGlobals.SPAWNSYSTEM_DESPAWN_DISTANCE_SQUARED)
                return false;
        }
        return true;
    }

    private void trySpawnMobs()
    {
        // Each region's player list is rebuilt from current positions every pass; getSpawnRegion
        // creates regions on demand.
        foreach (var s in m_spawnAreaList)
            s.PlayerList.Clear();
        foreach (var player in m_playerList)
        {
            SpawnRegion sr = getSpawnRegion(player.RegionID, player.DungeonID);
            sr.PlayerList.Add(player);
        }
        foreach (var s in m_spawnAreaList)
            if (s.PlayerList.Count == 0)
            {
                // The break is needed because removing from m_spawnAreaList inside its own foreach
                // would invalidate the enumerator; as a result, at most one empty region is
                // dropped per pass.
                m_spawnAreaList.Remove(s);
                break;
            }

        foreach (var s in m_spawnAreaList)
        {
            if (s.PlayerList.Count == 0)
                continue;
            // Only open-world regions reach the count below.
            if (s.IsDungeon)
                continue; // has its own spawn mechanic
            float spawnModifier = 1f;
            spawnModifier *= s.Biome.MobSpawnModifier;
            if (s.Biome.isNight)
                spawnModifier *= CGlobals.SPAWNSYSTEM_NIGHT_FACTOR;
            // The target is truncated to an int. With a modifier of 1.5, a base of 2, 1 per solo
            // player and 2 solo players, it is (int)(1.5*(2+1*2)) = 6; with 4 live groups, 2 more
            // are wanted.
            int spawnCount = (int)(spawnModifier * (CGlobals.SPAWNSYSTEM_MAX_MOBGROUPS_AT_LEAST + CGlobals.SPAWNSYSTEM_MAX_MOBGROUPS_PER_PLAYER_PER_AREA * calcSoloPlayerInBiome(s.PlayerList)));
            spawnCount -= s.countMobGroups();
            if (spawnCount <= 0)
                continue;
            for(int tries = 0; tries < CGlobals.SPAWNSYSTEM_SPAWN_TRIES_PER_AREA; ++tries)
            {
                // Spawn points rotate round-robin over the region's players, and the cursor
                // advances only after a successful spawn, so a failed try retries around the same
                // player at a new random point.
                int playerID = s.getNextPlayerID();
                var mobs = s.Biome.spawnMobGroup(getRandomPointAroundPlayer(s.PlayerList[playerID]));
                if (mobs == null || mobs.Count == 0)
                    continue;
                s.nextPlayerID();
                // The slot index becomes the group ID stored on each mob, which lets removeMob
                // find the slot when OnMobDestroyed fires.
                var groupid = s.useFreeGroupID(mobs.ToArray());
                foreach (var m in mobs)
                {
                    m.GroupID = groupid;
                    m.OnDestroyMe += OnMobDestroyed;
                }
                // Stops once the target is met; otherwise the loop ends after
                // SPAWNSYSTEM_SPAWN_TRIES_PER_AREA tries.
                if (--spawnCount <= 0)
                    break;
            }
        }
    }
    
    private Vector2 getRandomPointAroundPlayer(Player player)
    {
        // Picks a point on a circle around the player's XZ position with a random radius between
        // the min and max spawn distances; the Vector2 y carries world z.
        return CUtils.GetRandomizedCircleEdgePoint(new Vector2(player.Position.x, player.Position.z), UnityEngine.Random.Range(CGlobals.SPAWNSYSTEM_SPAWN_DISTANCE_MIN, CGlobals.SPAWNSYSTEM_SPAWN_DISTANCE_MAX));
    }
    
    /// <summary>
    /// Regions are keyed by region ID and dungeon ID with string equality, so null and "" are
    /// different keys, even though IsDungeon treats both as open world.
    /// </summary>
    private SpawnRegion getSpawnRegion(int RegionID, string DungeonID)
    {
        foreach (var s in m_spawnAreaList)
            if (s.RegionID == RegionID && s.DungeonID == DungeonID)
                return s;
        SpawnRegion sr = new SpawnRegion();
        sr.RegionID = RegionID;
        sr.DungeonID = DungeonID;
        sr.Biome = TalDoriaWorldGen.getBiomeFromRegionID(RegionID);
        if(!string.IsNullOrEmpty(DungeonID))
            sr.Dungeon = sr.Biome.tryGetDungeon(DungeonID);
        m_spawnAreaList.Add(sr);
        return sr;
    }
    
    /// <summary>
    /// Starts from the player count and subtracts one for each player that has a later player
    /// within the solo distance. For players A, B and C, where A is near B, B is near C, and A is
    /// far from C, the pair A-B gives 2, then B-C gives 1; C is last and is not checked, so the
    /// result is 1.
    /// </summary>
    private int calcSoloPlayerInBiome(List<Player> players)
    {
        if (players.Count <= 1)
            return players.Count;
        int count = players.Count;
        for(int i = 0; i < players.Count-1; ++i)
            for (int j = i+1; j < players.Count; ++j)
                if(CUtils.calcXZDistanceSquared(players[i].Position, players[j].Position) < CGlobals.SPAWNSYSTEM_SOLOPLAYER_DISTANCE_SQUARED)
                {
                    --count;
                    break;
                }
        return count;
    }

    /// <summary>
    /// Regions are matched by RegionID only. A dungeon region can share the biome's RegionID, so
    /// when removeMob finds no match the search continues to the next region.
    /// </summary>
    private void OnMobDestroyed(object sender, EventArgs e)
    {
        Mob m = sender as Mob;
        if (m == null)
            return;
        foreach(var sr in m_spawnAreaList)
        {
            if (sr.RegionID != m.RegionID)
                continue;
            if (sr.removeMob(m))
                return;
        }
    }
    
    private void updateEntities()
    {
        // While false, unregister calls only queue removals and markToReceiveUpdates defers its
        // add, so m_updateEntityList is not modified mid-enumeration.
        m_instantCollectionChange = false;

        foreach (var entity in m_updateEntityList)
            if (entity != null)
                entity.EntityUpdate();

        m_instantCollectionChange = true;

        // Queued removals are applied once iteration is over.
        checkRemoveLists();
    }

    private void updateScoping()
    {
        // Drops null entries first; i-- re-checks the same index after RemoveAt shifts the later
        // items down.
        for(int i = 0; i < m_allEntityList.Count; ++i)
            if (m_allEntityList[i] == null)
                m_allEntityList.RemoveAt(i--);
        foreach (var p in m_playerList)
        {
            // The local player is skipped; every other player with a connection gets a scope
            // decision for each entity.
            if (p == getCurrentPlayer())
                continue;
            var con = GameVars.Session.getConnectionFromPlayer(p);
            if (con == null)
                continue;
            foreach (var e in m_allEntityList)
            {
                if (p == e) // we don't scope the player
                    continue;
                if (e == null)
                    continue;
                updateEntityScope(con, p, e);
            }
        }
    }

    private void updateEntityScope(Player p, WorldEntity entity)
    {
        var con = GameVars.Session.getConnectionFromPlayer(p);
        if (con == null)
            return;
        updateEntityScope(con, p, entity);
    }

    private void updateEntityScope(BoltConnection bc, Player p, WorldEntity entity)
    {
        var isLiving = entity is Living;
        // An entity is in scope only when region and dungeon ID match and the XZ distance is below
        // the threshold, which is one value for livings and another for other objects.
        entity.SetBoltScope(bc, p.RegionID == entity.RegionID && p.DungeonID == entity.DungeonID && CUtils.calcXZDistanceSquared(p.Position, entity.Position) < (isLiving ? CGlobals.NETWORK_SCOPING_DISTANCE_LIVINGS_SQUARED : CGlobals.NETWORK_SCOPING_DISTANCE_OBJECTS_SQUARED));
        if(Input.GetKey(KeyCode.F1) && entity.name == "GroundEffectField(Clone)")
            Debug.LogError(entity.name + ": "+p.RegionID+" == " +entity.RegionID+";"+(string.IsNullOrEmpty(p.DungeonID) ? "null" : p.DungeonID) + " == "+(string.IsNullOrEmpty(entity.DungeonID)?"null":entity.DungeonID)+";"+Mathf.Sqrt(CUtils.calcXZDistanceSquared(p.Position, entity.Position))+" < "+Mathf.Sqrt(isLiving ? CGlobals.NETWORK_SCOPING_DISTANCE_LIVINGS_SQUARED : CGlobals.NETWORK_SCOPING_DISTANCE_OBJECTS_SQUARED));
    }
    
    private void updateBrains()
    {
        // Uses the same deferral guard as updateEntities, so brains unregistering during the loop
        // are queued.
        m_instantCollectionChange = false;
        foreach (var brain in m_allBrainList)
            if (brain != null)
                updateBrain(brain);
        m_instantCollectionChange = true;

        checkRemoveLists();
    }

    /// <summary>
    /// getClosestDistanceToPlayer returns float.MaxValue when there are no players, so every brain
    /// then stops thinking.
    /// </summary>
    private void updateBrain(BaseAIBrain ai)
    {
        if (getClosestDistanceToPlayer(ai) <= CGlobals.AI_THINK_DISTANCE)
        {
            ai.StartThinking();
            ai.MyMob.SetBoltFreeze(false);
        }
        else
        {
            // isThinking is read before StopThinking, so a brain that was still thinking when it
            // left range is stopped but left unfrozen on this pass, and frozen on a later pass if
            // it is still out of range.
            if (!ai.isThinking)
                ai.MyMob.SetBoltFreeze(true);
            ai.StopThinking();
        }
    }

    /// <summary>
    /// Drains both queues from the front. Each entity leaves every registry it was put in by
    /// registerEntity, and the ID map entry is removed by its MyID.
    /// </summary>
    private void checkRemoveLists()
    {
        while(m_removeFromEntityList.Count > 0)
        {
            WorldEntity we = m_removeFromEntityList[0];
            m_allEntityList.Remove(we);
            m_updateEntityList.Remove(we);
            m_ID2EntityList.Remove(we.MyID);
            Living l = we as Living;
            if(l != null)
            {
                m_allLivingList.Remove(l);
                Player p = we as Player;
                if(p != null)
                    m_playerList.Remove(p);
            }

            m_removeFromEntityList.RemoveAt(0);
        }

        while(m_removeFromBrainList.Count > 0)
        {
            var ai = m_removeFromBrainList[0];
            m_allBrainList.Remove(ai);

            m_removeFromBrainList.RemoveAt(0);
        }
    }
    
    public float getNameRange(Living living)
    {
        // Returns 30 for players and 15 for other livings, or 0 when names are hidden.
        if (HideNames)
            return 0f;
        if (living is Player)
            return 30;
        return 15;
    }

    public void correctEntityPosition(WorldEntity entity)
    {
        // Keeps x and z and snaps y to the ground height at that position.
        var height = TalDoriaWorldGen.getBiomeEntityHeight(entity.Position);
        entity.setPosition(new Vector3(entity.Position.x, height, entity.Position.z));
    }

    public override void OnFixedUpdate()
    {
        // Uses the same deferral guard as updateEntities during the fixed-step pass.
        m_instantCollectionChange = false;
        foreach (var entity in m_updateEntityList)
            entity.EntityFixedUpdate();
        m_instantCollectionChange = true;
    }

    public int registerEntity(WorldEntity we)
    {
        // Returns -1 for an entity already registered. Registration alone does not add the entity
        // to the per-frame update list; markToReceiveUpdates does that.
        if (m_allEntityList.Contains(we))
            return -1;

        m_allEntityList.Add(we);
        Living l = we as Living;
        if(l != null)
        {
            m_allLivingList.Add(l);
            Player p = we as Player;
            if(p != null)
                m_playerList.Add(p);
        }

        // IDs come from a counter that starts at 0 and only increases, so they are never reused.
        // Removal looks entries up by we.MyID, so the returned ID must end up there.
        m_ID2EntityList.Add(m_entityID, we);
        return m_entityID++;
    }

    /// <summary>
    /// Applies scope for one entity against every player right away, instead of waiting for the
    /// scoping timer; players without a connection are skipped inside the helper.
    /// </summary>
    public void updateEntityScope(WorldEntity we)
    {
        foreach(var player in m_playerList)
        {
            updateEntityScope(player, we);
        }
    }

    public void unregisterEntity(WorldEntity we)
    {
        // Unknown or already-queued entities are ignored. Outside an iteration the removal applies
        // at once; otherwise it waits for the loop's checkRemoveLists.
        if (!m_allEntityList.Contains(we) || m_removeFromEntityList.Contains(we))
            return;
        m_removeFromEntityList.Add(we);

        if (m_instantCollectionChange)
            checkRemoveLists();
    }

    public void registerBrain(BaseAIBrain brain)
    {
        if (m_allBrainList.Contains(brain))
            return;

        m_allBrainList.Add(brain);
        // Sets the new brain's think and freeze state immediately, instead of up to a second
        // later.
        updateBrain(brain);
    }

    public void unregisterBrain(BaseAIBrain brain)
    {
        if (!m_allBrainList.Contains(brain) || m_removeFromBrainList.Contains(brain))
            return;

        m_removeFromBrainList.Add(brain);
        if (m_instantCollectionChange)
            checkRemoveLists();
    }

    public void markToReceiveUpdates(WorldEntity we)
    {
        // The entity must already be registered, and duplicates are ignored.
        if (!m_allEntityList.Contains(we) || m_updateEntityList.Contains(we))
            return;

        // Inside an iteration the add is deferred through a timed call 0.01 s later, rather than
        // changing the list being enumerated.
        if (m_instantCollectionChange)
            m_updateEntityList.Add(we);
        else
            BaseManager<SGTimeManager>.Instance.addTimedCall(() => { m_updateEntityList.Add(we); }, 0.01f, true);
    }

    public void unregisterAllEntities()
    {
        // With the flag false, each unregisterEntity only queues, so m_allEntityList is not
        // changed while it is enumerated; Reset then clears the registries and the queue together.
        m_instantCollectionChange = false;
        foreach (var we in m_allEntityList)
            unregisterEntity(we);
        m_instantCollectionChange = true;
        Reset();
    }

    public void destroyAllEntities()
    {
        // Iterates a copy, since DestroyMe can lead back into unregisterEntity and change the live
        // list.
        var enlist = m_allEntityList.ToArray();
        foreach (var we in enlist)
            we.DestroyMe();
        Reset();
    }

    public T getEntity<T>(int id) where T : WorldEntity
    {
        // The Dictionary indexer throws KeyNotFoundException for an unknown ID; an entity that is
        // not a T yields null.
        return m_ID2EntityList[id] as T;
    }

    public int[] getAllEntities()
    {
        // An empty tag array makes every entity match.
        return getAllEntitiesWithTag(new string[0]);
    }

    public int[] getAllEntitiesWithTag(string tag)
    {
        return getAllEntitiesWithTag(new string[] { tag });
    }

    /// <summary>
    /// An entity matches only if it carries every requested tag. For example, a request for
    /// {"a","b"} against tags {"a"} finds no "b", so that entity is excluded.
    /// </summary>
    public int[] getAllEntitiesWithTag(string[] tag)
    {
        var list = new List<int>();
        foreach (var we in m_allEntityList)
        {
            var bWeHaveAll = true;
            foreach (var wanted in tag)
            {
                bWeHaveAll = false;
                foreach (var wedTag in we.Tags)
                    if (wanted == wedTag)
                    {
                        bWeHaveAll = true;
                        break;
                    }
                if (!bWeHaveAll)
                    break;
            }
            if (bWeHaveAll)
                list.Add(we.MyID);
        }
        return list.ToArray();
    }

    public Player[] getAllPlayer()
    {
        // Returns a copy so callers cannot alter the registry.
        Player[] p = new Player[m_playerList.Count];
        for (int i = 0; i < m_playerList.Count; i++)
            p[i] = m_playerList[i];
        return p;
    }
    
    /// <summary>
    /// Compares with string equality, so null matches players outside any dungeon, and null and ""
    /// are different values.
    /// </summary>
    public int countPlayersInDungeon(string dungeonID)
    {
        int counter = 0;
        for (int i = 0; i < m_playerList.Count; ++i)
            if (m_playerList[i].DungeonID == dungeonID)
                ++counter;
        return counter;
    }

    public Player[] getAllPlayerInDungeon(string dungeonID)
    {
        var p = new List<Player>();
        for (int i = 0; i < m_playerList.Count; i++)
            if(m_playerList[i].DungeonID == dungeonID)
                p.Add(m_playerList[i]);
        return p.ToArray();
    }
    
    public WorldEntity[] getAllEntitiesInDungeon(string dungeonID)
    {
        var list = new List<WorldEntity>();
        for (int i = 0; i < m_allEntityList.Count; ++i)
            if (m_allEntityList[i].DungeonID == dungeonID)
                list.Add(m_allEntityList[i]);
        return list.ToArray();
    }

    /// <summary>
    /// Uses full 3D distance and returns float.MaxValue when no player is registered.
    /// </summary>
    public float getClosestDistanceToPlayer(BaseAIBrain brain)
    {
        float dist = float.MaxValue;
        foreach (Player p in m_playerList)
        {
            float distance = Vector3.Distance(p.Position, brain.MyMob.Position);
            if (distance < dist)
                dist = distance;
        }
        return dist;
    }

    public static Player getCurrentPlayer()
    {
        // Returns null when this peer has no local character.
        return GameVars.Session.MyCharacter != null ? GameVars.Session.MyCharacter.MyPlayer : null;
    }
    
    public List<WorldEntity> getAllEntitiesInChunk(Vector3 min, Vector3 max)
    {
        // Builds an axis-aligned box from the two corners and keeps entities whose positions fall
        // inside it.
        Bounds b = new Bounds(); b.SetMinMax(min, max);
        var list = new List<WorldEntity>();
        foreach (var we in m_allEntityList)
        {
            if (b.Contains(we.Position))
                list.Add(we);
        }
        return list;
    }

    public List<Living> getAllLivingsInChunk(Vector3 min, Vector3 max)
    {
        Bounds b = new Bounds(); b.SetMinMax(min, max);
        var list = new List<Living>();
        foreach (var we in m_allLivingList)
        {
            if (b.Contains(we.Position))
                list.Add(we);
        }
        return list;
    }

    public List<WorldEntity> getAllEntitiesInArea(Vector3 start, float radius)
    {
        var list = new List<WorldEntity>();
        // The radius is inclusive and measured in 3D.
        foreach (var we in m_allEntityList)
            if (Vector3.Distance(we.Position, start) <= radius)
                list.Add(we);
        return list;
    }

    public List<Living> getAllLivingsInArea(Vector3 start, float radius)
    {
        var list = new List<Living>();
        foreach (var we in m_allLivingList)
            if (Vector3.Distance(we.Position, start) <= radius)
                list.Add(we);
        return list;
    }

    public List<WorldEntity> getAllEntitiesInCone(Vector3 start, Vector3 direction, float range, float angle)
    {
        var list = new List<WorldEntity>();
        // Applies the same range and angle test as getAllLivingsInCone, over the living list.
        foreach (var we in m_allLivingList)
            if (Vector3.Distance(we.Position, start) <= range && Vector3.Angle(direction, we.Position - start) <= angle)
                list.Add(we);
        return list;
    }

    public List<Living> getAllLivingsInCone(Vector3 start, Vector3 direction, float range, float angle)
    {
        var list = new List<Living>();
        foreach (var we in m_allLivingList)
            if (Vector3.Distance(we.Position, start) <= range && Vector3.Angle(direction, we.Position - start) <= angle)
                list.Add(we);
        return list;
    }

    /// <summary>
    /// Applies the same rectangle test as getAllLivingsInLine, over the living list.
    /// </summary>
    public List<WorldEntity> getAllEntitiesInLine(Vector3 start, Vector3 direction, float range, float width)
    {
        var quat = Quaternion.AngleAxis(-getRealAngle(Vector3.right, new Vector3(direction.x, 0, direction.z)), Vector3.up);
        var minX = start.x;
        var maxX = start.x + range;
        var minZ = start.z - .5f*width;
        var maxZ = start.z + .5f*width;
        var list = new List<WorldEntity>();
        foreach (var we in m_allLivingList)
        {
            var testPos = quat*(we.Position - start) + start;
            if (testPos.x < minX || testPos.x > maxX || testPos.z < minZ || testPos.z > maxZ)
                continue;
            list.Add(we);
        }
        return list;
    }

    public List<Living> getAllLivingsInLine(Vector3 start, Vector3 direction, float range, float width)
    {
        // Rotates each offset about Y by minus the heading, so the line lies along +X, and then
        // tests a box from start to start+range in x and plus or minus width/2 in z; y is ignored.
        // For direction +Z the heading is 270, giving a rotation of -270 that maps an offset
        // (0,0,5) to (5,0,0).
        var quat = Quaternion.AngleAxis(-getRealAngle(Vector3.right, new Vector3(direction.x, 0, direction.z)), Vector3.up);
        var minX = start.x;
        var maxX = start.x + range;
        var minZ = start.z - .5f*width;
        var maxZ = start.z + .5f*width;
        var list = new List<Living>();
        foreach (var we in m_allLivingList)
        {
            var testPos = quat*(we.Position - start) + start;
            if (testPos.x < minX || testPos.x > maxX || testPos.z < minZ || testPos.z > maxZ)
                continue;
            list.Add(we);
        }
        return list;
    }

    /// <summary>
    /// position.y holds world z. Spawning is refused within 15 units on the XZ plane of any player,
    /// compared squared against 225.
    /// </summary>
    public bool canSpawnMobsAt(Vector2 position)
    {
        var players = getAllPlayer();
        foreach(var p in players)
        {
            float dx = position.x - p.Position.x;
            float dz = position.y - p.Position.z;
            if (dx * dx + dz * dz <= 15 * 15)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Turns the unsigned angle into a heading in [0,360) using the sign of the cross product's y.
    /// For right to forward, the angle is 90 and the cross y is -1, so (-90+360)%360 = 270.
    /// </summary>
    private float getRealAngle(Vector3 a, Vector3 b)
    {
        var angle = Vector3.Angle(a,b);
        var sign = Mathf.Sign(Vector3.Cross(a,b).y);
        return (angle * sign + 360)%360;
    }

    /// <summary>
    /// Sorts a copy through a parallel key array with Array.Sort(keys, items); null items get
    /// float.MaxValue and end up last.
    /// </summary>
    public static T[] sortListByDistance<T>(List<T> listToSort, Vector3 position) where T : WorldEntity
    {
        var uArray = listToSort.ToArray();
        if (uArray.Length <= 1)
            return uArray;

        float[] fArr = new float[uArray.Length];
        for(int i = 0; i < uArray.Length; ++i)
        {
            if (uArray[i] != null)
                fArr[i] = Vector3.Distance(position, uArray[i].Position);
            else
                fArr[i] = float.MaxValue;
        }
        Array.Sort(fArr, uArray);

        return uArray;
    }

    public static void TeleportEntityIntoDungeon(WorldEntity entity, DungeonGeneratorBase dungeon)
    {
        // The dungeon is generated before its entrance fields are read.
        dungeon.DoGeneration();

        // The entity lands 3.75 units from the entrance along its direction and faces 90 degrees
        // per direction step.
        Vector3 dungeonPosition = new Vector3(dungeon.EntrancePosition.x, dungeon.HeightValue, dungeon.EntrancePosition.y) + DirectionHelper.getDirVector3(dungeon.EntranceDirection) * 3.75f;
        TeleportEntity(entity, dungeonPosition, 90 * (int)dungeon.EntranceDirection, dungeon.MyBiome.RegionID, dungeon.DungeonID);
    }

    public static void TeleportEntityOutOfDungeon(WorldEntity entity, DungeonGeneratorBase dungeon)
    {
        Vector2 biomePosition = new Vector2(dungeon.BiomeExitPosition.x, dungeon.BiomeExitPosition.y) + DirectionHelper.getDirVector(dungeon.BiomeExitDirection)*3.75f;
        TeleportEntityToWorld(entity, biomePosition, 90*(int)dungeon.BiomeExitDirection, dungeon.MyBiome.RegionID);
    }

    public static void TeleportEntityToWorld(WorldEntity entity, Vector2 position, float rotation, int RegionID)
    {
        // Lifts the entity 0.5 above ground height and passes a null dungeon ID, which takes it
        // out of any dungeon.
        TeleportEntity(entity, new Vector3(position.x, TalDoriaWorldGen.getBiomeEntityHeight(position) + 0.5f, position.y), rotation, RegionID, null);
    }

    public static void TeleportPlayerToSpawnPoint(Player player)
    {
        // Heals first, then sends the player to the stored spawn point, with the region derived
        // from that point.
        player.healFull();
        Vector2 biomePosition = new Vector2(player.SpawnPosition.x, player.SpawnPosition.z);
        TeleportEntityToWorld(player, biomePosition, player.SpawnDirection, TalDoriaWorldGen.getRegionID(player.SpawnPosition));
    }

    /// <summary>
    /// A Pre listener can cancel or consume the teleport. Otherwise the move happens, the event is
    /// marked used, and the same event object is raised again as Post.
    /// </summary>
    private static void TeleportEntity(WorldEntity entity, Vector3 position, float rotation, int RegionID, string dungeonID)
    {
        TeleportEvent te = new TeleportEvent(position, rotation, RegionID, dungeonID);
        BaseManager<EventManager>.Instance.raiseEvent(entity, EventManager.EConditionType.Pre, EventManager.EEventType.Teleport, te);
        if (te.IsCancelled || te.IsUsed)
            return;

        entity.doTeleportation(position, RegionID, dungeonID, rotation);
        te.setUsed();

        BaseManager<EventManager>.Instance.raiseEvent(entity, EventManager.EConditionType.Post, EventManager.EEventType.Teleport, te);
    }

    public WorldChest SpawnChest(EChestType chestType, Vector3 position, int regionID, string dungeonID, float rotation, ushort level, ItemDropContainer dropcontainer)
    {
        if (!GameVars.Session.IsServer)
            return null; // only server spawns chests - but chests are in our entity-managers list

        // Instantiated through Bolt with a yaw-only rotation; position and region are set before
        // Init.
        BoltEntity entity = BoltNetwork.Instantiate(BoltPrefabs.TreasureChest, position, Quaternion.AngleAxis(rotation, Vector3.up));
        WorldChest chest = entity.GetComponent<WorldChest>();

        chest.setPosition(position, regionID, dungeonID);
        chest.Init(chestType, level, dropcontainer);

        return chest;
    }

    public WorldResource SpawnWorldResource(ushort level, EWorldResourceType resCategory, byte maxHits, bool isRich, Vector3 position, int regionID, string dungeonID, float rotation)
    {
        // The prefab is chosen by resource category.
        BoltEntity entity = BoltNetwork.Instantiate(WorldResourceHelper.getBoltPrefabFor(resCategory), position, Quaternion.AngleAxis(rotation, Vector3.up));
        WorldResource wr = entity.GetComponent<WorldResource>();

        wr.setPosition(position, regionID, dungeonID);
        wr.Init(level, resCategory, maxHits, isRich);

        return wr;
    }

    public WorldBreakable SpawnBreakable(ushort level, EBreakableType type, byte maxHits, Vector3 position, int regionID, string dungeonID, float rotation)
    {
        BoltEntity entity = BoltNetwork.Instantiate(BoltPrefabs.WorldBreakable, position, Quaternion.AngleAxis(rotation, Vector3.up));
        WorldBreakable wb = entity.GetComponent<WorldBreakable>();
        wb.setPosition(position, regionID, dungeonID);
        wb.Init(level, type, maxHits);
        return wb;
    }

    /// <summary>
    /// One record per region and dungeon pair. Each MobGroups slot index is a group ID, an empty
    /// array marks a free slot, and null entries mark dead members.
    /// </summary>
    private class SpawnRegion
    {
        public int RegionID;
        public WorldBiomeBase Biome;
        public string DungeonID;
        public DungeonGeneratorBase Dungeon;
        public List<Player> PlayerList;
        public List<Mob[]> MobGroups;
        private int m_lastPlayerID;

        public SpawnRegion()
        {
            PlayerList = new List<Player>();
            MobGroups = new List<Mob[]>();
        }

        public bool IsBiome { get { return string.IsNullOrEmpty(DungeonID); } }
        public bool IsDungeon { get { return !string.IsNullOrEmpty(DungeonID); } }

        /// <summary>
        /// Reuses the first free slot, otherwise appends. With slots [A, empty, B], the new group
        /// gets ID 1.
        /// </summary>
        public int useFreeGroupID(Mob[] moblist)
        {
            for (int i = 0; i < MobGroups.Count; ++i)
                if (MobGroups[i].Length == 0)
                {
                    MobGroups[i] = moblist;
                    return i;
                }
            MobGroups.Add(moblist);
            return MobGroups.Count - 1;
        }
        
        public int countMobGroups()
        {
            var cnt = 0;
            foreach (var g in MobGroups)
                if (g.Length > 0)
                    cnt++;
            return cnt;
        }
        
        /// <summary>
        /// Nulls the mob's entry, and once every entry is null, frees the slot by replacing it with
        /// an empty array. False for an out-of-range ID, a free slot or a missing mob lets
        /// OnMobDestroyed try the next region.
        /// </summary>
        public bool removeMob(Mob m)
        {
            if (m.GroupID < 0 || m.GroupID >= MobGroups.Count)
                return false;
            if (MobGroups[m.GroupID].Length == 0)
                return false;
            for (int i = 0; i < MobGroups[m.GroupID].Length; i++)
                if (MobGroups[m.GroupID][i] == m)
                {
                    MobGroups[m.GroupID][i] = null;
                    for (i = 0; i < MobGroups[m.GroupID].Length; i++)
                        if (MobGroups[m.GroupID][i] != null)
                            return true;
                    MobGroups[m.GroupID] = new Mob[0];
                    return true;
                }
            return false;
        }

        /// <summary>
        /// nextPlayerID increments without bounds; the wrap to 0 happens here, so a player list
        /// that shrank between passes is still indexed in range.
        /// </summary>
        public int getNextPlayerID()
        {
            if (m_lastPlayerID >= PlayerList.Count)
                m_lastPlayerID = 0;
            return m_lastPlayerID;
        }

        public void nextPlayerID()
        {
            m_lastPlayerID++;
        }
    }

    private System.Collections.Generic.List<WorldEntity> m_allEntityList;
    private System.Collections.Generic.List<Living> m_allLivingList;
    /// <summary>
    /// Subset of registered entities that receive EntityUpdate and EntityFixedUpdate calls.
    /// </summary>
    private System.Collections.Generic.List<WorldEntity> m_updateEntityList;
    private System.Collections.Generic.List<BaseAIBrain> m_allBrainList;
    private List<SpawnRegion> m_spawnAreaList;

    /// <summary>
    /// Queues filled while m_instantCollectionChange is false and drained by checkRemoveLists.
    /// </summary>
    private System.Collections.Generic.List<WorldEntity> m_removeFromEntityList;
    private System.Collections.Generic.List<BaseAIBrain> m_removeFromBrainList;

    /// <summary>
    /// Player count used by CountPlayers on clients.
    /// </summary>
    private int m_mpPlayerCount;
    private System.Collections.Generic.List<Player> m_playerList;

    private System.Collections.Generic.Dictionary<int, WorldEntity> m_ID2EntityList;

    /// <summary>
    /// Next ID handed out by registerEntity.
    /// </summary>
    private int m_entityID;
    /// <summary>
    /// False while a registry is being iterated, so changes are queued or deferred instead of
    /// applied.
    /// </summary>
    private bool m_instantCollectionChange;
    private float m_scopingTime;
    private float m_brainUpdateTime;
    private float m_mobDespawnInterval;
    private float m_mobSpawnInterval;
}
