// Single behaviours of the game's code that the other test classes do not reach, each shown by one test; grouped by area.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SlipTests
    {
        static void Boot() { Harness.Boot(); GameVars.Session.IsIngame = false; }

        static Mob Spawn(string id, Vector3 at) => MobDatabase.Instance.SpawnMob(id, at, 1, EMobStage.Normal, 1f, 0);

        // World: a region id gives back its biome's coordinates on every side of the start biome.
        [Fact]
        public void RegionIdsDecodeToTheirBiomeOnEverySide()
        {
            foreach (var (x, y) in new[] { (3, 2), (1, -1), (-1, 1), (-2, -3), (0, 0) })
            {
                TalDoriaWorldGen.retrieveCoordFromRegionID(TalDoriaWorldGen.calcRegionID(x, y), out int dx, out int dy);
                Assert.Equal((x, y), (dx, dy));
            }
        }

        // Combat: a skill projectile's explosion runs the nested functions once on each target it harms.
        [Fact]
        public void ASkillProjectileHitsEachTargetOfItsExplosionOnce()
        {
            Boot();
            Mob orc = Spawn("OrcK1", new Vector3(10, 0, 10));
            NPC[] guards = new[] { 1, 2, 3 }.Select(i => MobDatabase.Instance.SpawnNPC("Guard", new Vector3(10 + i, 0, 14), 5, EMobStage.Normal, 0f, ENPCBehaviour.Stationary, "Guard", 0)).ToArray();
            Host.Player.RunFrames(2);
            int hits = 0;
            foreach (NPC g in guards)
                EventManager.Instance.addListener(g, EventManager.EConditionType.Pre, EventManager.EEventType.DamageReceivedEvent, (w, e) => hits++);
            var skill = new LivingSkill("Blast");
            var launch = new LaunchProjectileFunction("Blast");
            skill.AddEffect(launch.addSkillFunction(new DDFunction(TargetingHelper.ETarget.Selfbased, 2f, 0f, EDamageType.Magical, CUtils.EHitNumberType.Damage)));
            skill.SetParent(orc);
            SkillProjectile blast = new GameObject("Blast").AddComponent<SkillProjectile>();
            blast.transform.position = new Vector3(12, 0, 14);
            blast.Radius = 4f;
            blast.Init(orc, 0f);
            blast.InitFromSkill(skill, launch);
            blast.OnHitWorld(null);
            Assert.Equal(3, hits);
        }

        // Combat: a ground field whose ground lies below the biome's entity height is raised to that height.
        [Fact]
        public void AGroundFieldStandsNoLowerThanTheBiomeHeight()
        {
            Boot();
            Mob orc = Spawn("OrcK1", new Vector3(10, 0, 10));
            GameObject floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("World") };
            floor.transform.position = new Vector3(10, -2.5f, 10);
            floor.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
            Host.Player.RunFrames(2);
            var skill = new LivingSkill("Field");
            skill.AddEffect(new SpawnGroundFieldFunction(TargetingHelper.ETarget.GroundTarget, "FieldFire", 2f, 0.5f, 3f));
            skill.SetParent(orc);
            Assert.True(skill.TryCast(new Vector3(10, 0, 14)));
            Host.Player.RunFrames(2);
            GroundEffectField f = Object.FindObjectOfType<GroundEffectField>();
            Assert.Equal(TalDoriaWorldGen.getBiomeEntityHeight(new Vector2(10, 14)), f.Position.y, 3);
        }

        // Combat: a bleed and a heal over time give their whole amount once: a tick after each interval, the rest at the end.
        [Fact]
        public void OverTimeBuffsGiveTheirAmountOnce()
        {
            Boot();
            Mob orc = Spawn("OrcK1", new Vector3(10, 0, 10)), slime = Spawn("SlimeMA1", new Vector3(11, 0, 10));
            Host.Player.RunFrames(2);
            ItemWeapon weapon = (ItemWeapon)orc.Equipment.getEquipment(EEquipmentSlot.MainHand);
            foreach (string f in new[] { "MinDamage", "MaxDamage" }) typeof(ItemWeapon).GetProperty(f).SetValue(weapon, 0.1f);
            float dealt = 0f, healed = 0f;
            orc.OnRaiseDamage += (s, a) => dealt += a.DamageEvent.Buff != null ? a.DamageEvent.DamageAmount / orc.getWeaponDamage() : 0f;
            EventManager.Instance.addListener(slime, EventManager.EConditionType.Pre, EventManager.EEventType.RecoverEvent, (w, e) => healed += ((RecoverEvent)e).RecoverAmount);
            LivingSkill skill = SkillDatabase.Instance.CreateSkill("Pal1");
            skill.SetParent(orc);
            foreach (var (name, p) in new[] { ("Bleeding", new SerializableDataHolder(6f).addDFloat(30f).addDFloat(2f)),
                ("RecoverOverTime", new SerializableDataHolder(10f).addDFloat((float)EVitalType.Health).addDFloat(50f).addDFloat(1f)) })
            {
                BaseBuff bb = BuffFactory.Instance.createObject(name);
                bb.Init(skill, null, 1, p);
                BuffFactory.applyBuffTo(bb, slime);
            }
            Host.Player.RunFrames((int)(11f / PlayerLoopRunner.FrameTime));
            Assert.Equal((30f, 50f), (Mathf.Round(dealt), Mathf.Round(healed)));
        }

        // AI: a move towards a target 10 u away that needs 3 u aims 3 u short of it.
        [Fact]
        public void AMoveTowardsATargetAimsTheNeededDistanceShortOfIt()
        {
            Boot();
            Mob orc = Spawn("OrcK1", new Vector3(10, 0, 10));
            Host.Player.RunFrames(2);
            var calc = typeof(BaseAIBrain).GetMethod("calcMoveTarget", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Vector3 to = (Vector3)calc.Invoke(orc.GetComponent<AIAdapter>().AIBrain, new object[] { orc.Position + new Vector3(10, 0, 0), 3f });
            Assert.Equal(orc.Position.x + 7f, to.x, 3);
        }

        // Minimap: a player who barely moves is redrawn when the render wait (0.5 s) is over, not the marker wait (0.1 s).
        [Fact]
        public void TheMinimapRedrawsAStillPlayerAfterTheRenderWait()
        {
            global::Player player = CombatTests.Ready(Harness.HostGame());
            Transform camera = Object.FindObjectOfType<MinimapHelper>().transform;
            float Behind() => player.Position.x - camera.position.x;
            player.transform.position += new Vector3(1f, 0, 0); // a move is drawn at once
            Host.Player.RunFrames(1);
            Assert.Equal(0f, Behind(), 3);
            player.transform.position += new Vector3(0.05f, 0, 0); // a step below MinDistanceToRender waits
            Host.Player.RunFrames((int)(0.3f / PlayerLoopRunner.FrameTime));
            Assert.Equal(0.05f, Behind(), 3);
            Host.Player.RunFrames((int)(0.3f / PlayerLoopRunner.FrameTime));
            Assert.Equal(0f, Behind(), 3);
        }

        // Items: a hit that wears the armour picks the worn piece by its own roll and weight (chest 30, head 20, hands, belt and feet 10).
        [Fact]
        public void ArmourWearFallsOnTheWornPiecesByTheirWeights()
        {
            Boot();
            var eq = new ItemEquipmentContainer();
            var slots = new[] { EEquipmentSlot.Chest, EEquipmentSlot.Head, EEquipmentSlot.Hand, EEquipmentSlot.Belt, EEquipmentSlot.Feet };
            foreach (EEquipmentSlot slot in slots)
                eq.addEquipment((ItemEquipment)EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(1).setRarity(EItemRarity.Common).setSlot(slot).setEquipmentClass(EEquipmentClass.Chain)));
            int[] worn = new int[slots.Length];
            eq.OnDurabilityChanged += (s, a) => worn[System.Array.IndexOf(slots, (EEquipmentSlot)a.Slot)]++;
            for (int i = 0; i < 3000; i++) eq.checkDurabilityReduceEquipment(1f);
            // About 300 wears, shared 3 : 2 : 1 : 1 : 1 among the worn pieces (no shield).
            for (int i = 0; i < slots.Length; i++) Assert.InRange(worn[i], 20 * (i < 2 ? 3 - i : 1), 60 * (i < 2 ? 3 - i : 1));
        }
    }
}
