/*
 * xUnit tests drive the game through the Harness and Host.Player. Each test boots or hosts a game,
 * then spawns mobs, NPCs, resources, chests or drops through the game's databases and managers. It
 * advances the player loop frame by frame and asserts on stats, health, buffs, drops and
 * positions. The helpers at the top place spawns on the terrain, zero the stats that make hits
 * random, and capture the DamageEvent a hit raises. Tests that use input first pass the player
 * through Ready, and durations are turned into frame counts with PlayerLoopRunner.FrameTime.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CombatTests
    {
        // A fresh start, as the program's first run has it (no session left ingame by an earlier test in this process).
        static void Boot() { Harness.Boot(); GameVars.Session.IsIngame = false; }

        /// <summary>
        /// Positions go through Ground first, so callers can pass y = 0 and still spawn on the
        /// terrain when world generation is active. Without other arguments the mob is a Normal one
        /// at level 5.
        /// </summary>
        static Mob Spawn(string id, Vector3 at, EMobStage stage = EMobStage.Normal, ushort level = 5) =>
            MobDatabase.Instance.SpawnMob(id, Ground(at), level, stage, 1f, 0);

        // In a world, a place is on its terrain, as the game's spawners put creatures (EntityManager.correctEntityPosition).
        static Vector3 Ground(Vector3 at) => TalDoriaWorldGen.IsActive ? new Vector3(at.x, TalDoriaWorldGen.getBiomeEntityHeight(at), at.z) : at;

        /// <summary>
        /// The cast throws InvalidCastException if getStat returns a stat that is not a
        /// ModifiableStat. Only the base value changes, so Value still includes any modifiers on
        /// top of it.
        /// </summary>
        static void SetBase(Living l, EStatType t, float v) => ((ModifiableStat)l.getStat(t)).BaseValue = v;

        // A level-1 slime the distance ahead of the player that neither evades nor parries, once the frames after its spawn have run.
        static Mob SlimeAhead(Player player, float distance, int frames)
        {
            // The slime is placed along the player's facing, so skills and attacks aimed forward
            // reach it.
            Mob slime = Spawn("SlimeMA1", player.Position + player.DirectionForward * distance, EMobStage.Normal, 1);
            Host.Player.RunFrames(frames);
            SetBase(slime, EStatType.Evade, 0f);
            SetBase(slime, EStatType.Parry, 0f);
            return slime;
        }

        // A hit from the attacker's weapon; returns the event as the target resolved it and its health loss.
        static (DamageEvent de, float loss) Hit(Mob attacker, Living target)
        {
            DamageEvent seen = null;
            EventHandler<LivingRaiseDamageEventArgs> grab = (s, a) => seen = a.DamageEvent;
            // The handler is attached for this one hit only and removed right after, so repeated
            // calls don't stack handlers. The returned event is null if no event is raised.
            attacker.OnRaiseDamage += grab;
            float before = target.HealthStat.CurrentValue;
            attacker.addWeaponDamageToEntity(target, 1f);
            attacker.OnRaiseDamage -= grab;
            // Loss is the drop in current health across the call, so a cancelled hit gives 0.
            return (seen, before - target.HealthStat.CurrentValue);
        }

        [Fact]
        public void DamageResolvesThroughEvadeDefenceCritInvulnerabilityAndStage()
        {
            Boot();
            Mob orc = Spawn("OrcVetK1", new Vector3(10, 0, 10));
            Mob slime = Spawn("SlimeMA1", new Vector3(11, 0, 10));
            Mob elite = Spawn("SlimeMA1", new Vector3(10, 0, 11), EMobStage.Elite);
            Host.Player.RunFrames(2);
            // With crit chance at 0, the first hits never crit, so loss depends only on the damage
            // amount and the defence factor.
            SetBase(orc, EStatType.CritChance, 0f);
            foreach (Mob m in new[] { slime, elite }) { SetBase(m, EStatType.Evade, 0f); SetBase(m, EStatType.Parry, 0f); }

            var (de, loss) = Hit(orc, slime);
            Assert.True(de.IsUsed && !de.IsCancelled && de.DamageAmount > 0);
            // Without crit, health loss equals DamageAmount × DefenseFactor to two decimals.
            Assert.Equal(de.DamageAmount * de.DefenseFactor, loss, 2);

            (de, loss) = Hit(orc, elite);
            // The same hit on an Elite-stage slime loses exactly half of that, so the stage halves
            // the damage taken.
            Assert.Equal(0.5f * de.DamageAmount * de.DefenseFactor, loss, 2);

            // With 100 crit chance every hit crits. CritDamage must be the crit-damage stat's
            // Value times DamageAmount: with a Value of 0.5 and a DamageAmount of 40, CritDamage
            // is 20 and the loss is (40 + 20) × DefenseFactor.
            SetBase(orc, EStatType.CritChance, 100f);
            SetBase(orc, EStatType.CritDamage, 0.5f);
            (de, loss) = Hit(orc, slime);
            Assert.Equal(orc.getStat(EStatType.CritDamage).Value * de.DamageAmount, de.CritDamage, 3);
            Assert.Equal((de.DamageAmount + de.CritDamage) * de.DefenseFactor, loss, 2);
            SetBase(orc, EStatType.CritChance, 0f);

            // Physical defence of 150 per attacker level must give a DefenseFactor of exactly 0.5.
            // For the level-5 orc, 750 defence halves the loss.
            SetBase(slime, EStatType.DefensePhysical, 150f * orc.LevelStat.Value);
            (de, loss) = Hit(orc, slime);
            Assert.Equal(0.5f, de.DefenseFactor, 3);
            Assert.Equal(0.5f * de.DamageAmount, loss, 2);

            // Even with a huge defence each hit still costs 1 health, a floor that the evade loop
            // below relies on.
            SetBase(slime, EStatType.DefensePhysical, 1e7f);
            (de, loss) = Hit(orc, slime);
            Assert.Equal(1f, loss, 2);

            // With Evade at 1000, the evaded count must fall between 70 and 130 of 200 hits, about
            // half. Even this value doesn't make every hit miss.
            SetBase(slime, EStatType.Evade, 1000f);
            int evaded = 0;
            for (int i = 0; i < 200; i++)
            {
                (de, loss) = Hit(orc, slime);
                // An evaded hit costs nothing; any other hit still meets the 1e7 defence and costs
                // the 1-point floor.
                if (de.CancelReason == BaseEvent.ECancelReason.Damage_Evaded) { evaded++; Assert.Equal(0f, loss); } else Assert.Equal(1f, loss, 2);
            }
            Assert.InRange(evaded, 70, 130);

            // Invulnerability cancels the hit with its own reason rather than by evade, and no
            // health is lost.
            slime.IsInvulnerable = true;
            (de, loss) = Hit(orc, slime);
            Assert.Equal(BaseEvent.ECancelReason.Damage_Invulnerable, de.CancelReason);
            Assert.Equal(0f, loss);
        }

        [Fact]
        public void MobsAndNpcsAreMadeFromTheirDatabaseEntries()
        {
            Boot();
            Mob normal = Spawn("OrcK1", new Vector3(0, 0, 0), EMobStage.Normal, 10);
            Mob vet = Spawn("OrcK1", new Vector3(5, 0, 0), EMobStage.Veteran, 10);
            Mob archer = Spawn("OrcA1", new Vector3(10, 0, 0));
            Mob slime = Spawn("SlimeMA1", new Vector3(15, 0, 0));
            Mob gnome = Spawn("TreasureGnome1", new Vector3(20, 0, 0));
            NPC npc = MobDatabase.Instance.SpawnNPC("MasterSmith", new Vector3(25, 0, 0), 5, EMobStage.Normal, 0f, ENPCBehaviour.Roaming, "MasterSmith", 0);
            Host.Player.RunFrames(2);

            // The game object name starts with the mob id, then the stage for non-Normal mobs,
            // then "LVL: " and the level.
            Assert.StartsWith("OrcK1-LVL: 10", normal.gameObject.name);
            Assert.StartsWith("OrcK1-Veteran-LVL: 10", vet.gameObject.name);
            Assert.Equal(10, vet.Level);
            // At the same level, a Veteran's maximum health is 2.5 times the Normal one, to one
            // decimal, and it spawns at full health.
            Assert.Equal(2.5f, vet.HealthStat.Value / normal.HealthStat.Value, 1);
            Assert.Equal(vet.HealthStat.Value, vet.HealthStat.CurrentValue);
            Assert.True(vet.getStat(EStatType.DamageMelee).Value > normal.getStat(EStatType.DamageMelee).Value);
            // The last generator in a Veteran's drop list must be a money group. It is read by
            // reflection through Generators.
            Assert.IsType<DGMoneyDropGroup>(Generators(vet.DropList).Last());

            // The brain is chosen by the mob's kind: melee orc, archer orc, slime, treasure gnome
            // and NPC each get their own brain type.
            Assert.IsType<DefaultAIBrain>(normal.GetComponent<AIAdapter>().AIBrain);
            Assert.IsType<DefaultAIRangeBrain>(archer.GetComponent<AIAdapter>().AIBrain);
            Assert.IsType<SlimeBrain>(slime.GetComponent<AIAdapter>().AIBrain);
            Assert.IsType<TreasureGnomeBrain>(gnome.GetComponent<AIAdapter>().AIBrain);
            Assert.IsType<DefaultNPCBrain>(npc.GetComponent<AIAdapter>().AIBrain);
            Assert.Equal(ENPCBehaviour.Roaming, npc.NPCBehaviour);
            Assert.Equal(ECraftingTable.MasterSmith, npc.meIsCraftingTable);
            // An NPC given a crafting table gets a child named CraftingTableIndicator whose sphere
            // collider is a trigger.
            Assert.True(npc.transform.Find("CraftingTableIndicator").GetComponent<SphereCollider>().isTrigger);
        }

        [Fact]
        public void MoveAndJumpFollowTheInputDevice()
        {
            Player player = Ready(Harness.HostGame());
            // Flat measures the horizontal distance only, so terrain height changes don't count as
            // movement.
            float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
            Vector3 start = player.Position;
            // Execute's result is used as the number of frames to run. Here the player waits 600
            // frames, and its height must not change while it stands.
            Host.Player.RunFrames(Host.Player.Execute("wait 600"));
            Assert.True(player.IsGrounded);
            Assert.Equal(start.y, player.Position.y, 3); // it stands on the terrain, neither sinking nor corrected
            // W is held for one second of frames, plus 3 frames for the movement to settle.
            Host.Player.RunFrames(Host.Player.Execute("hold W " + (int)(1f / PlayerLoopRunner.FrameTime)) + 3);
            Vector3 walked = player.Position;
            // The distance walked must lie between 0.8 and 1.1 of MaxMoveSpeed × 1.25. With a
            // MaxMoveSpeed of 4, that is 4.0 to 5.5 units.
            Assert.InRange(Flat(start, walked), 0.8f * player.MaxMoveSpeed * 1.25f, 1.1f * player.MaxMoveSpeed * 1.25f);
            // W moves along the camera's forward direction, not a fixed world axis.
            Assert.True(Vector3.Dot(walked - start, CameraController.Instance.transform.forward) > 0);
            Host.Player.RunFrames(30);
            // Once W is released, 30 frames must leave under 0.1 units of drift, so the player
            // stops instead of sliding.
            Assert.True(Flat(walked, player.Position) < 0.1f);
            Assert.True(player.IsGrounded);
            Assert.InRange(player.Position.y - TalDoriaWorldGen.getBiomeEntityHeight(player.Position), 0f, 0.8f); // on the terrain under it
            // A 15-frame D press must move the player between 0.3 and 0.7 of MaxMoveSpeed
            // sideways.
            Host.Player.RunFrames(Host.Player.Execute("hold D 15") + 3);
            Assert.InRange(Flat(walked, player.Position), 0.3f * player.MaxMoveSpeed, 0.7f * player.MaxMoveSpeed);

            float ground = player.Position.y, top = ground;
            Host.Player.Execute("key Space");
            // The highest point is tracked frame by frame over 40 frames, because the position
            // after a fixed wait would miss the peak of the jump.
            for (int i = 0; i < 40; i++) { Host.Player.Frame(); top = Mathf.Max(top, player.Position.y); }
            Assert.True(top > ground + 0.3f);
            Host.Player.RunFrames(120);
            Assert.True(player.IsGrounded);
            // After 120 frames the player must land back within 0.01 of its starting height.
            Assert.True(Math.Abs(ground - player.Position.y) < 0.01f, ground + " " + player.Position.ToString("F3") + " " + player.IsGrounded);
        }

        [Fact]
        public void EvadeCastsItsSkillOnShiftThenCoolsDown()
        {
            Player player = Ready(Harness.HostGame());
            float stamina = player.StaminaStat.CurrentValue;
            // One LeftShift press casts Evade and costs between 20 and 25 stamina once 30 frames
            // have run.
            Host.Player.RunFrames(Host.Player.Execute("key LeftShift") + 30);
            float after = player.StaminaStat.CurrentValue;
            Assert.InRange(stamina - after, 20f, 25f);
            Host.Player.RunFrames(Host.Player.Execute("key LeftShift") + 2);
            // A second press right away spends no stamina, because the skill is still cooling down
            // or casting.
            Assert.True(player.StaminaStat.CurrentValue >= after);
            Assert.True(player.isCoolingDown("Evade") || player.getSkill("Evade").IsCasting);
        }

        [Fact]
        public void HealthRegeneratesOutOfFight()
        {
            Boot();
            Mob orc = Spawn("OrcK1", new Vector3(10, 0, 10));
            Host.Player.RunFrames(2);
            // Health is halved by hand, so regeneration has room to show within two seconds
            // without any combat.
            orc.HealthStat.CurrentValue = orc.HealthStat.Value / 2;
            float half = orc.HealthStat.CurrentValue;
            Host.Player.RunFrames((int)(2f / PlayerLoopRunner.FrameTime));
            Assert.True(orc.HealthStat.CurrentValue > half);
        }

        // A buff made and applied as AddBuffFunction does: by its factory name, from a caster's skill, first parameter the duration.
        static void Give(string name, Living to, Living caster, params float[] p)
        {
            // The buff's source is a Pal1 skill parented to the caster.
            LivingSkill skill = SkillDatabase.Instance.CreateSkill("Pal1");
            skill.SetParent(caster);
            // The first parameter is the duration, and the rest are appended as floats in order.
            var data = new SerializableDataHolder(p[0]);
            foreach (float f in p.Skip(1)) data.addDFloat(f);
            BaseBuff bb = BuffFactory.Instance.createObject(name);
            bb.Init(skill, null, 1, data);
            BuffFactory.applyBuffTo(bb, to);
        }

        [Fact]
        public void EachBuffActsWhileItLastsAndEnds()
        {
            Boot();
            Mob orc = Spawn("OrcK1", new Vector3(10, 0, 10));
            Mob slime = Spawn("SlimeMA1", new Vector3(11, 0, 10));
            Host.Player.RunFrames(2);
            ItemWeapon weapon = (ItemWeapon)orc.Equipment.getEquipment(EEquipmentSlot.MainHand);
            // MinDamage and MaxDamage are both set to 10 through reflection on the public
            // properties, so the damage probes compare hits from the same weapon.
            foreach (string f in new[] { "MinDamage", "MaxDamage" }) typeof(ItemWeapon).GetProperty(f).SetValue(weapon, 10f);
            SetBase(orc, EStatType.CritChance, 0f);
            SetBase(slime, EStatType.Evade, 0f);
            SetBase(slime, EStatType.Parry, 0f);
            // A very large Life base keeps the slime alive through every damage probe in the list.
            SetBase(slime, EStatType.Life, 1e6f);
            float Loss() => Hit(orc, slime).loss;
            float Stat(Living l, EStatType t) => l.getStat(t).Value;
            // The enum values are cast to float so they can travel in the buffs' float parameter
            // lists.
            float health = (float)EVitalType.Health, strength = (float)EStatType.Strength;
            // name, who gets it, parameters after the duration, what it changes, +1/-1 while active, whether it is undone at the end.
            var cases = new (string name, Mob to, float[] p, Func<float> probe, int sign, bool undone)[] {
                ("Evade", orc, new float[0], () => orc.IsEvading ? 1 : 0, +1, true),
                ("Stun", slime, new float[0], () => slime.IsStunned ? 1 : 0, +1, true),
                ("Root", slime, new[] { 0.3f }, () => Stat(slime, EStatType.Movespeed), -1, true),
                ("Bleeding", slime, new[] { 20f, 0.25f }, () => slime.HealthStat.CurrentValue, -1, false),
                ("Burning", slime, new[] { 20f, 0.25f }, () => slime.HealthStat.CurrentValue, -1, false),
                ("Poisoned", slime, new[] { 20f, 0.25f }, () => slime.HealthStat.CurrentValue, -1, false),
                ("RecoverOverTime", slime, new[] { health, 100f, 0.25f }, () => slime.HealthStat.CurrentValue, +1, false),
                ("FoodRecoverOverTime", slime, new[] { health, 100f, 0.25f }, () => slime.HealthStat.CurrentValue, +1, false),
                ("Stat", orc, new[] { strength, 10f }, () => Stat(orc, EStatType.Strength), +1, true),
                ("Food", orc, new[] { strength, 10f }, () => Stat(orc, EStatType.Strength), +1, true),
                ("FoodXP", orc, new[] { strength, 10f }, () => Stat(orc, EStatType.Strength), +1, true),
                ("Concentration", orc, new[] { 3f }, () => Stat(orc, EStatType.CritChance), +1, true),
                ("Fury", orc, new[] { 3f }, () => Stat(orc, EStatType.CritDamage), +1, true),
                ("Quickness", orc, new[] { 3f }, () => Stat(orc, EStatType.Attackspeed), +1, true),
                ("Slowness", orc, new[] { 3f }, () => Stat(orc, EStatType.Attackspeed), -1, true),
                ("Hardened", slime, new[] { 30f }, Loss, -1, true),
                ("Vulnerable", slime, new[] { 30f }, Loss, +1, true),
                ("Power", orc, new[] { 30f }, Loss, +1, true),
                ("Weakness", orc, new[] { 30f }, Loss, -1, true),
            };
            // Every BaseBuff type carrying a FactoryObject attribute is found by reflection. The
            // set of their names must equal the case names exactly, so a new buff without a case
            // fails this test.
            var names = Harness.Game.GetTypes().Where(t => typeof(BaseBuff).IsAssignableFrom(t) && t.IsDefined(typeof(FactoryObject), false))
                .Select(t => ((FactoryObject)t.GetCustomAttributes(typeof(FactoryObject), false)[0]).Name);
            Assert.Equal(names.OrderBy(n => n), cases.Select(c => c.name).OrderBy(n => n));

            // One second of frames, truncated to a whole count.
            int second = (int)(1f / PlayerLoopRunner.FrameTime);
            foreach (var c in cases)
            {
                // Health is reset to half before each case, so damage-over-time and healing buffs
                // can both move it.
                slime.HealthStat.CurrentValue = slime.HealthStat.Value / 2;
                float before = c.probe();
                // A duration of 1 s is put ahead of each case's parameters.
                Give(c.name, c.to, orc, new[] { 1f }.Concat(c.p).ToArray());
                Host.Player.RunFrames(second / 2);
                // After half a second, the probe must have moved in the case's direction, and the
                // buff must still be found.
                Assert.True(Math.Sign(c.probe() - before) == c.sign, c.name + " while active");
                Assert.NotNull(c.to.findBuff(c.name));
                // Another full second passes the 1 s duration, so the buff must be gone. Buffs
                // that are undone must bring the probe back within 1e-3, while damage and heal
                // over time keep their effect.
                Host.Player.RunFrames(second);
                Assert.Null(c.to.findBuff(c.name));
                if (c.undone) Assert.True(Math.Abs(c.probe() - before) < 1e-3f, c.name + " undone");
            }
        }

        [Fact]
        public void LootTablesRollEachGroupKindAndDropForThePlayer()
        {
            Player player = Harness.HostGame();
            Mob orc = Spawn("OrcK1", player.Position + new Vector3(3, 0, 0), EMobStage.Normal, 1);
            var table = new ItemDropContainer();
            // A plain group drops every entry on each roll: CoalOre with a count of 2, and
            // VulcaniteOre.
            table.addDropGroup(new DGDropGroup(new DGItemDrop("CoalOre", 1f, (ushort)2), new DGItemDrop("VulcaniteOre")));
            // A chanced group rolls each entry on its own: ObsidianOre at chance 0 never drops,
            // and Beer drops about half the time.
            table.addDropGroup(new DGChancedDropGroup(new DGItemDrop("ObsidianOre", 0f), new DGItemDrop("Beer", 0.5f)));
            // A weighted group picks exactly one entry. With weights 1:3, JunkBone is expected in
            // about a quarter of the rolls.
            table.addDropGroup(new DGWeightedDropGroup(new DGItemDrop("JunkBone", 1f), new DGItemDrop("BleachedBone", 3f)));
            // The limited chanced group is capped at 1 here, so exactly one of its two entries
            // comes out.
            table.addDropGroup(new DGLimitedChancedDropGroup(1, new DGItemDrop("UndeadTatters", 1f), new DGItemDrop("Apple", 1f)));
            // The combined group yields exactly one of its sub-groups here: ruby dust or
            // base-stage wood.
            table.addDropGroup(new DGCombineGroups(1, true, new DGDropGroup(new DGGemDrop(1f, EGemType.Ruby, EGemStage.Dust)),
                new DGDropGroup(new DGResourceDrop(1f, EResourceType.Wood, EResourceCategory.BaseStage))));
            table.addDropGroup(new DGChancedDropGroup(new DGEquipmentDrop(1f)));
            table.addDropGroup(new DGMoneyDropGroup(1f));
            // Tables travel as streams (DBMob, saved chests): read it back as the game does.
            var ms = new MemoryStream();
            // The table is serialised and read back, so the rolls below use the deserialised
            // table.
            table.Serialize(ms);
            ms.Position = 0;
            table = new ItemDropContainer(ms);

            int rolls = 300, beer = 0, junk = 0;
            for (int r = 0; r < rolls; r++)
            {
                var drops = table.generateDropsFor(orc, player);
                string[] ids = drops.Select(d => d.Item.ID).ToArray();
                // Single throws unless exactly one CoalOre entry is present, and that entry must
                // have a count of 2.
                Assert.Equal(2, drops.Single(d => d.Item.ID == "CoalOre").Count);
                Assert.Contains("VulcaniteOre", ids);
                Assert.DoesNotContain("ObsidianOre", ids);
                beer += ids.Count(id => id == "Beer");
                Assert.Equal(1, ids.Count(id => id == "JunkBone" || id == "BleachedBone"));
                junk += ids.Count(id => id == "JunkBone");
                Assert.Equal(1, ids.Count(id => id == "UndeadTatters" || id == "Apple"));
                Assert.Equal(1, ids.Count(id => id.StartsWith("Ruby") || id.StartsWith("Wood")));
                Assert.Single(drops, d => d.Item is ItemEquipment);
                Assert.Single(drops, d => d.Item is ItemMoney);
            }
            // Beer is expected 150 times in 300 rolls, with a bound of 105 to 195. JunkBone is
            // expected 75 times, with a bound of 39 to 111.
            Assert.InRange(beer, rolls * 0.35, rolls * 0.65);
            Assert.InRange(junk, rolls * 0.13, rolls * 0.37);

            int before = UnityEngine.Object.FindObjectsOfType<WorldDrop>().Length;
            DropManager.Instance.GenerateDropsForPlayer(orc.Position, player.RegionID, player.DungeonID, orc, table);
            Host.Player.RunFrames(2);
            // Each roll yields at least 7 drops: coal, vulcanite, one bone, tatters or apple, ruby
            // or wood, equipment and money. Beer can add an eighth.
            Assert.True(UnityEngine.Object.FindObjectsOfType<WorldDrop>().Length >= before + 7, $"{before} -> {UnityEngine.Object.FindObjectsOfType<WorldDrop>().Length}");
        }

        [Fact]
        public void DropsAreCollectedByInteractOrByWalkingIntoGold()
        {
            Player player = Ready(Harness.HostGame());
            var table = new ItemDropContainer();
            table.addDropGroup(new DGDropGroup(new DGItemDrop("CoalOre", 1f, (ushort)2)));
            table.addDropGroup(new DGMoneyDropGroup(1f));
            // The gnome is passed only as the drop source. It stands 15 units away while the drops
            // appear at the player's own position.
            Mob gnome = Spawn("TreasureGnome1", player.Position + new Vector3(15, 0, 0), EMobStage.Normal, 1);
            uint gold = player.Gold;
            DropManager.Instance.GenerateDropsForPlayer(player.Position, player.RegionID, player.DungeonID, gnome, table);
            // Within two seconds, standing on the gold picks it up without input, but the ore
            // stays on the ground.
            Host.Player.RunFrames((int)(2f / PlayerLoopRunner.FrameTime));
            Assert.True(player.Gold > gold);
            Assert.Equal(0, player.Backpack.CountItem("CoalOre"));
            // Pressing F, the interact key, collects the 2 coal ore into the backpack.
            Host.Player.RunFrames(Host.Player.Execute("key F") + 10);
            Assert.Equal(2, player.Backpack.CountItem("CoalOre"));
        }

        [Fact]
        public void MobAggroesChasesAndHitsAnotherFaction()
        {
            Player player = Ready(Harness.HostGame());
            Vector3 at = player.Position + new Vector3(8, 0, 0);
            // A stationary guard of the player's region stands 8 units away, with an orc 6 units
            // beyond it.
            NPC npc = MobDatabase.Instance.SpawnNPC("Guard", Ground(at), 5, EMobStage.Normal, 0f, ENPCBehaviour.Stationary, "Guard", player.RegionID);
            Mob orc = Spawn("OrcK1", at + new Vector3(6, 0, 0));
            float hp = npc.HealthStat.CurrentValue;
            // The loop runs at most six seconds of frames and stops as soon as the guard loses
            // health.
            for (int i = 0; i < (int)(6f / PlayerLoopRunner.FrameTime) && npc.HealthStat.CurrentValue >= hp; i++) Host.Player.Frame();
            // The orc must target the guard, have closed to under 3 units, and have hit it. The
            // guard must target the orc in return.
            Assert.Same(npc, orc.BrainAggro.Target);
            Assert.True(Vector3.Distance(orc.Position, npc.Position) < 3f);
            Assert.True(npc.HealthStat.CurrentValue < hp);
            Assert.Same(orc, npc.BrainAggro.Target);
        }

        [Fact]
        public void EachBrainShootsFleesOrRoamsAsItsKindDoes()
        {
            // An archer: no shield blocks the slime's hits.
            Player player = Ready(Harness.HostGame("Hero", EPlayerClass.Archer));
            Vector3 at = player.Position + new Vector3(0, 0, 20);
            NPC guard = MobDatabase.Instance.SpawnNPC("Guard", Ground(at), 5, EMobStage.Normal, 0f, ENPCBehaviour.Stationary, "Guard", player.RegionID);
            Mob archer = Spawn("OrcA1", at + new Vector3(6, 0, 0));
            NPC walker = MobDatabase.Instance.SpawnNPC("Joker", Ground(at + new Vector3(-12, 0, 0)), 1, EMobStage.Normal, 0f, ENPCBehaviour.Roaming, "Joker", player.RegionID);
            Mob gnome = Spawn("TreasureGnome1", player.Position + new Vector3(2, 0, 0), EMobStage.Normal, 1);
            Mob slime = Spawn("SlimeMA1", player.Position + new Vector3(-4, 0, 0), EMobStage.Normal, 1);
            Vector3 home = walker.Position;
            float hp = guard.HealthStat.CurrentValue, playerHp = player.HealthStat.CurrentValue;
            Assert.IsType<DefaultAIRangeBrain>(archer.GetComponent<AIAdapter>().AIBrain);

            // A tiny hit from the player makes the gnome react.
            player.addWeaponDamageToEntity(gnome, 0.01f);
            float moved = 0f, shotFrom = 0f;
            for (int i = 0; i < (int)(8f / PlayerLoopRunner.FrameTime); i++)
            {
                Host.Player.RunFrames(1);
                moved = Math.Max(moved, Vector3.Distance(walker.Position, home));
                // The archer's distance is recorded at its first hit on the guard. More than 3
                // units shows it attacks from range.
                if (shotFrom == 0f && guard.HealthStat.CurrentValue < hp) shotFrom = Vector3.Distance(archer.Position, guard.Position);
            }
            Assert.Same(guard, archer.BrainAggro.Target);
            Assert.True(shotFrom > 3f);
            // The slime goes for the player and damages it, which the archer class allows because
            // it has no shield.
            Assert.Same(player, slime.BrainAggro.Target);
            Assert.True(player.HealthStat.CurrentValue < playerHp);
            Assert.InRange(moved, 0.5f, 4f); // its roaming range (3) and the last stride
            // The gnome started 2 units from the player and must end more than 4 away. After 30
            // more seconds it must be destroyed, which Unity's overloaded == reports as null.
            Assert.True(Vector3.Distance(gnome.Position, player.Position) > 4f);
            Host.Player.RunFrames((int)(30f / PlayerLoopRunner.FrameTime));
            Assert.True(gnome == null);
        }

        [Fact]
        public void ResourceNodesAndChestsPayOutPerHitAndBreak()
        {
            Player player = Harness.HostGame();
            Vector3 at = player.Position + player.DirectionForward * 2f;
            // The node takes 3 hits, as the HitsLeft checks show: 3, then 2, then 0.
            WorldResource node = EntityManager.Instance.SpawnWorldResource(1, EWorldResourceType.Wood0Tree, 3, false, at, player.RegionID, null, 0f);
            WorldChest chest = EntityManager.Instance.SpawnChest(EChestType.DefaultBronze, at + new Vector3(1, 0, 0), player.RegionID, null, 0f, 1,
                new ItemDropContainer());
            Host.Player.RunFrames(2);
            uint xp = player.CurrentXP;
            int drops = UnityEngine.Object.FindObjectsOfType<WorldDrop>().Length;
            player.addWeaponDamageToEntity(node, 1f);
            Host.Player.RunFrames(2);
            // One hit takes a hit from the node, gives XP and spawns at least one world drop.
            Assert.Equal(2, node.HitsLeft);
            Assert.True(player.CurrentXP > xp);
            Assert.True(UnityEngine.Object.FindObjectsOfType<WorldDrop>().Length > drops);
            player.addWeaponDamageToEntity(node, 1f);
            player.addWeaponDamageToEntity(node, 1f);
            // HitsLeft reaches 0 without any frames running, but the node is only removed within
            // the next 1.2 s.
            Assert.Equal(0, node.HitsLeft);
            Host.Player.RunFrames((int)(1.2f / PlayerLoopRunner.FrameTime));
            Assert.True(node == null);

            bool opened = false;
            chest.OnOpened += (s, e) => opened = true;
            // The chest must stay closed for every hit except the last of its life count, and that
            // last hit opens it.
            for (int i = 0; i < ChestHelper.getLifeFor(EChestType.DefaultBronze); i++) { Assert.False(opened); player.addWeaponDamageToEntity(chest, 1f); }
            Assert.True(opened);
        }

        [Fact]
        public void PrimaryAttackHitsAMob()
        {
            Player player = Ready(Harness.HostGame());
            Mob slime = Spawn("SlimeMA1", player.Position + player.DirectionForward * 1.5f, EMobStage.Normal, 1);
            Host.Player.RunFrames(2);
            float hp = slime.HealthStat.CurrentValue;
            // Holding the primary button for 10 frames must damage the slime 1.5 units ahead and
            // make it target the player.
            Host.Player.RunFrames(Host.Player.Execute("hold Mouse0 10"));
            Assert.True(slime.HealthStat.CurrentValue < hp);
            Assert.True(slime.BrainAggro.Target == player);
        }

        [Fact]
        public void KillingAMobGivesXPAndLevelUpsTeachTheClassSkills()
        {
            Player player = Harness.HostGame();
            Mob orc = Spawn("OrcWeakK1", player.Position + player.DirectionForward * 2f, EMobStage.Normal, 1);
            Host.Player.RunFrames(2);
            Assert.Equal(1, player.Level);
            Assert.False(player.hasSkill("Pal0"));
            // 1000 physical damage kills the weak orc outright, and the kill gives XP, possibly
            // enough for a level.
            player.addDamageToEntity(orc, 1000f, EDamageType.Physical, CUtils.EHitNumberType.Damage, null, null, null);
            Host.Player.RunFrames(5);
            Assert.True(orc.IsDead);
            Assert.True(player.CurrentXP > 0 || player.Level > 1);

            // Exactly the missing XP is given, so the player reaches level 2 and learns Pal0 but
            // not yet Pal1.
            player.receiveXP(player.XPForLevelUp - player.CurrentXP);
            Host.Player.RunFrames(2);
            Assert.Equal(2, player.Level);
            Assert.True(player.hasSkill("Pal0"));
            Assert.False(player.hasSkill("Pal1"));
            // Levelling up restores health to its full value.
            Assert.Equal(player.HealthStat.Value, player.HealthStat.CurrentValue);

            // 100·L·(L+1)−100 a level, the rest carried: from level 2 with 0 XP, 500 + 1100 + 5 reaches level 4 with 5 left.
            player.receiveXP(500 + 1100 + 5 - player.CurrentXP);
            Host.Player.RunFrames(2);
            Assert.Equal(4, player.Level);
            Assert.Equal(5u, player.CurrentXP);
            Assert.True(player.hasSkill("Pal1"));
        }

        [Fact]
        public void PlayerDiesAndHoldingInteractRespawnsAtTheSpawnPoint()
        {
            Player player = Ready(Harness.HostGame());
            // The Ingame scene's camera holds its post-processing volume (the dead profile goes there).
            if (CameraController.Instance.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>() == null)
                typeof(CameraController).GetField("m_ppvolume", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(CameraController.Instance, CameraController.Instance.gameObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>());
            // The spawn point is set here, and the player is then moved 10 units away, so
            // respawning at the spawn point can be told apart from reviving in place.
            Vector3 spawn = player.Position;
            player.SetSpawnPoint();
            player.transform.position = spawn + new Vector3(10, 0, 0);
            Host.Player.RunFrames(5);
            // Setting health to 0 is enough to kill the player once frames run.
            player.HealthStat.CurrentValue = 0;
            Host.Player.RunFrames(5);
            Assert.True(player.IsDead);
            // Holding F for 0.5 s does not respawn the player, but a later 0.8 s hold does, with
            // full health, within 3 units of the spawn point.
            Host.Player.RunFrames(Host.Player.Execute("hold F " + (int)(0.5f / PlayerLoopRunner.FrameTime)));
            Assert.True(player.IsDead);
            Host.Player.RunFrames(Host.Player.Execute("hold F " + (int)(0.8f / PlayerLoopRunner.FrameTime)));
            Host.Player.RunFrames(5);
            Assert.False(player.IsDead);
            Assert.Equal(player.HealthStat.Value, player.HealthStat.CurrentValue);
            Assert.True(Vector3.Distance(spawn, player.Position) < 3f, player.Position.ToString());
        }

        [Fact]
        public void MouseTurnsTheCameraAndItsAimRayHitsWhatIsAhead()
        {
            Player player = Ready(Harness.HostGame());
            // Flat turns a vector into a horizontal unit vector, so directions can be compared by
            // angle or dot product.
            Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z).normalized;
            Vector3 aim = player.AimPoint;
            // A dot product above 0.95 keeps the aim point within about 18° of the camera's
            // horizontal forward. Lying low and under 10 units away, it falls on the ground ahead.
            Assert.True(Vector3.Dot(Flat(aim - player.Position), Flat(CameraController.Instance.transform.forward)) > 0.95f, aim + " " + player.Position);
            Assert.True(aim.y < player.Position.y + 0.5f && Vector3.Distance(aim, player.Position) < 10f, aim + " " + player.Position);

            Host.Player.RunFrames(Host.Player.Execute("mouse 30 0") + 60);
            // A mouse move of 30 on x turns the aim by 45°, checked to the nearest degree.
            Assert.Equal(45f, Vector3.Angle(Flat(aim - player.Position), Flat(player.AimPoint - player.Position)), 0);

            // A slime is placed 4 units ahead along the new aim direction.
            Vector3 ahead = player.Position + Flat(player.AimPoint - player.Position) * 4f;
            Mob slime = Spawn("SlimeMA1", ahead, EMobStage.Normal, 1);
            Host.Player.RunFrames(5);
            // The aim direction stays on the slime, but the aim point must now be under 4 units
            // away, so the aim ray stops at the slime instead of the ground behind it.
            Assert.True(Vector3.Distance(Flat(player.AimPoint - player.Position) * 4f, Flat(ahead - player.Position) * 4f) < 0.5f);
            Assert.True(Vector3.Distance(player.AimPoint, player.Position) < 4f, player.AimPoint + " " + slime.Position);
        }

        [Fact]
        public void SecondaryAttackCastsTheClassSkillFromLevelTwo()
        {
            Player player = Ready(Harness.HostGame());
            Mob slime = SlimeAhead(player, 1.5f, 2);
            float hp = slime.HealthStat.CurrentValue;
            // Right refills adrenaline to 50 and holds the secondary button for 3 frames.
            void Right() { player.AdrenalineStat.CurrentValue = 50f; Host.Player.RunFrames(Host.Player.Execute("hold Mouse1 3") + 2); }
            Right();
            // At level 1 the secondary attack deals no damage and costs at most 2 adrenaline.
            Assert.Equal(hp, slime.HealthStat.CurrentValue);
            Assert.InRange(player.AdrenalineStat.CurrentValue, 48f, 50f);

            player.receiveXP(player.XPForLevelUp - player.CurrentXP);
            Host.Player.RunFrames(2);
            Assert.True(player.TutorialMode); // the new skill's tutorial message holds the player until read
            Host.Player.Execute("click BtnOK");
            Right();
            // From level 2 the same input casts Pal0, damages the slime, starts the cooldown and
            // costs about 9 to 12 adrenaline.
            Assert.True(player.isCoolingDown("Pal0"));
            Assert.True(slime.HealthStat.CurrentValue < hp);
            Assert.InRange(player.AdrenalineStat.CurrentValue, 38f, 41f);
        }

        [Fact]
        public void ALearnedSkillGoesOnTheActionBarWhoseHotkeyCastsItOncePerCooldown()
        {
            Player player = Ready(Harness.HostGame());
            player.receiveXP(player.XPForLevelUp - player.CurrentXP);
            Host.Player.RunFrames(2);
            Host.Player.Execute("click BtnOK");
            // This finds the first of ten action bar slots holding "sPal0". First throws if no
            // slot holds it.
            int slot = Enumerable.Range(0, 10).First(i => player.getActionBarData(i) == "sPal0");
            player.AdrenalineStat.CurrentValue = 50f;
            // Slot numbers start at 0 and hotkeys at Alpha1, so slot 0 is cast with Alpha1.
            Host.Player.RunFrames(Host.Player.Execute("key Alpha" + (slot + 1)) + 5);
            Assert.True(player.isCoolingDown("Pal0"));
            float adrenaline = player.AdrenalineStat.CurrentValue;
            Assert.True(adrenaline < 50f);
            // A second press during the cooldown costs at most 1 adrenaline, so the skill is not
            // cast again.
            Host.Player.RunFrames(Host.Player.Execute("key Alpha" + (slot + 1)) + 5);
            Assert.InRange(player.AdrenalineStat.CurrentValue, adrenaline - 1f, adrenaline);
        }

        [Fact]
        public void MobGroupsSpawnAroundThePlayerAndDespawnFarAway()
        {
            Player player = Harness.HostGame();
            // After six seconds, the mobs that are not NPCs must have spawned between 15 and 50
            // units from the player, measured horizontally.
            Host.Player.RunFrames((int)(6f / PlayerLoopRunner.FrameTime));
            Mob[] mobs = UnityEngine.Object.FindObjectsOfType<Mob>().Where(m => !(m is NPC)).ToArray();
            Assert.NotEmpty(mobs);
            foreach (Mob m in mobs) Assert.InRange(Mathf.Sqrt(CUtils.calcXZDistanceSquared(m.Position, player.Position)), 15f, 50f);
            Mob far = mobs[0];
            // A mob moved 100 units away must be gone within 3.5 s.
            far.transform.position = player.Position + new Vector3(100, 0, 0);
            Host.Player.RunFrames((int)(3.5f / PlayerLoopRunner.FrameTime));
            Assert.True(far == null);
        }

        [Fact]
        public void ArrowsFlyAndHitAMob()
        {
            Player player = Ready(Harness.HostGame("Archer", EPlayerClass.Archer));
            Assert.Equal(EWeaponType.Bow, player.WeaponType);
            Mob slime = SlimeAhead(player, 6f, 5);
            float hp = slime.HealthStat.CurrentValue;
            // Two frames of the primary button fire an arrow that is still in flight, so no damage
            // has been done yet.
            Host.Player.RunFrames(Host.Player.Execute("hold Mouse0 2"));
            BaseProjectile arrow = UnityEngine.Object.FindObjectOfType<BaseProjectile>();
            Assert.NotNull(arrow);
            Assert.Equal(hp, slime.HealthStat.CurrentValue);
            // Within one second the arrow must hit the slime 6 units away and then be destroyed.
            Host.Player.RunFrames((int)(1f / PlayerLoopRunner.FrameTime));
            Assert.True(slime.HealthStat.CurrentValue < hp);
            Assert.True(arrow == null);
        }

        [Fact]
        public void AGroundFieldDamagesWhatStandsInItEachTickUntilItEnds()
        {
            Player player = Ready(Harness.HostGame());
            Mob slime = SlimeAhead(player, 4f, 5);
            slime.IsFreezed = true; // it stays in the field instead of chasing the caster
            // A skill placing a field at the ground target that hits around it every 0.5 s for 2 s.
            var skill = new LivingSkill("Field");
            skill.AddEffect(new SpawnGroundFieldFunction(TargetingHelper.ETarget.GroundTarget, "FieldFire", 2f, 0.5f, 3f)
                .addSkillFunction(new DDFunction(TargetingHelper.ETarget.Selfbased, 2f, 0f, EDamageType.Magical, CUtils.EHitNumberType.Damage)));
            skill.SetParent(player);
            float hp = slime.HealthStat.CurrentValue;
            // TryCast must succeed when aimed at the slime's position. Within the first two frames
            // the field exists but has not yet dealt damage.
            Assert.True(skill.TryCast(slime.Position));
            Host.Player.RunFrames(2);
            GroundEffectField f = UnityEngine.Object.FindObjectOfType<GroundEffectField>();
            Assert.NotNull(f);
            Assert.Equal(hp, slime.HealthStat.CurrentValue);
            // After 1.2 s more, the field's ticks have hurt the slime. After another 1.2 s, about
            // 2.4 s in, the 2 s field must be gone.
            Host.Player.RunFrames((int)(1.2f / PlayerLoopRunner.FrameTime));
            float mid = slime.HealthStat.CurrentValue;
            Assert.True(mid < hp);
            Host.Player.RunFrames((int)(1.2f / PlayerLoopRunner.FrameTime));
            Assert.True(f == null);
        }

        [Fact]
        public void ACrateCountsOnlyPlayerHitsAndBreaksOnTheLast()
        {
            Player player = Harness.HostGame();
            Mob orc = Spawn("OrcK1", player.Position + new Vector3(3, 0, 0));
            // The crate takes 2 hits.
            WorldBreakable crate = EntityManager.Instance.SpawnBreakable(1, EBreakableType.MiddleAgesBox, 2, player.Position + player.DirectionForward * 2f, player.RegionID, null, 0f);
            Host.Player.RunFrames(2);
            int hits = 0;
            crate.OnHit += (s, e) => hits++;
            // A mob's hit doesn't count: HitsLeft stays 2, and OnHit ends up raised only for the
            // player's two hits.
            orc.addWeaponDamageToEntity(crate, 1f);
            Assert.Equal(2, crate.HitsLeft);
            player.addWeaponDamageToEntity(crate, 1f);
            Assert.Equal(1, crate.HitsLeft);
            player.addWeaponDamageToEntity(crate, 1f);
            Assert.Equal(0, crate.HitsLeft);
            Host.Player.RunFrames((int)(1.2f / PlayerLoopRunner.FrameTime));
            Assert.True(crate == null);
            Assert.Equal(2, hits);
        }

        // The player on the generated terrain once the tutorial's first messages are read and closed (they hold it still until then).
        internal static Player Ready(Player player)
        {
            // Six rounds of 70 frames, 420 frames in all, run here. A message showing at the end
            // of a round is closed with BtnOK, so up to six messages can be closed.
            for (int i = 0; i < 6; i++) { Host.Player.RunFrames(70); if (player.TutorialMode) Host.Player.Execute("click BtnOK"); }
            return player;
        }

        /// <summary>
        /// This reads the private myGeneratorList field by reflection, to see which drop groups a
        /// spawned mob was given.
        /// </summary>
        static System.Collections.Generic.List<DGBase> Generators(ItemDropContainer c) =>
            (System.Collections.Generic.List<DGBase>)typeof(ItemDropContainer).GetField("myGeneratorList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(c);
    }
}
