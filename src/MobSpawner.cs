/*
 * Sets up a freshly created mob or NPC game object from its database record. InitMob and InitNPC
 * both call initMob, which finds the component, fills in stats, movement, XP, size, aggro, drops
 * and base commands, and then calls the mob's Init. Each then attaches an AI brain built from the
 * record through the object's AIAdapter. Both return null when the object lacks the expected
 * component.
 */
using UnityEngine;

public static class MobSpawner
{
    public static Mob InitMob(
                            ushort level,
                            EMobStage stage,
                            float difficulty,
                            int regionID,
                            string dungeonID,
                            DBMob mobdb,
                            GameObject go)
    {
        Mob mob = initMob<Mob>(level, stage ,difficulty, regionID, dungeonID, mobdb, go);
        if (mob == null)
            return null;

        mob.setName(mobdb.LngID);

        // The brain type comes from the record, and the object must carry an AIAdapter because the
        // result is used directly.
        BaseAIBrain brain = BrainFactory.Instance.createObject(mobdb.Brain);

        AIAdapter ai = go.GetComponent<AIAdapter>();
        ai.Init(brain, mob);

        return mob;
    }

    public static NPC InitNPC(
                            ushort level,
                            EMobStage stage,
                            float difficulty,
                            ENPCBehaviour behaviour,
                            string npcType,
                            int regionID,
                            string dungeonID,
                            DBMob mobdb,
                            GameObject go)
    {
        NPC npc = initMob<NPC>(level, stage, difficulty, regionID, dungeonID, mobdb, go);
        if (npc == null)
            return null;

        // NPC setup differs only in setting the behaviour first and in calling InitNPC with the
        // type after the AI is attached.
        npc.SetNPCBehaviour(behaviour);
        npc.setName(mobdb.LngID);

        BaseAIBrain brain = BrainFactory.Instance.createObject(mobdb.Brain);

        AIAdapter ai = go.GetComponent<AIAdapter>();
        ai.Init(brain, npc);
                
        npc.InitNPC(npcType);

        return npc;
    }

    private static T initMob<T>(
                            ushort level,
                            EMobStage stage,
                            float difficulty,
                            int regionID,
                            string dungeonID,
                            DBMob mobdb, 
                            GameObject go) where T : Mob
    {
        // An object that holds only a Mob fails here when an NPC is requested; the error is logged
        // and null is returned.
        T mob = go.GetComponent<T>();
        if (mob == null)
        {
            Debug.LogError("That should not happen :( " + mobdb.ID + "-" + mobdb.PrefabId + "-" + go.name);
            return null;
        }

        // The level raises the difficulty before anything uses it, so life, damage, XP and
        // equipment below all see the raised value.
        difficulty += LivingHelper.getDifficultyRaiseByLevel(level);
        
        EnemyStatCollection statcoll = new EnemyStatCollection();

        mob.setDBMob(mobdb);
        mob.setLevel(level);
        mob.setArea(regionID, dungeonID);
        // Example: ID "X" at level 5 in the Normal stage gives "X-LVL: 5"; any other stage adds a
        // dash and the stage name before "-LVL".
        mob.setGOName(mobdb.ID + (stage == EMobStage.Normal ? string.Empty : "-" + stage) + "-LVL: " + level);
        // Stats go into the local collection, which reaches the mob only through Init at the end.
        updateStatCollection(mobdb, statcoll, stage, level, difficulty);
        mob.setMaxVelocity(10.0f);
        mob.setJumpHeight(1.0f);
        mob.setMoveSpeed(4.0f * mobdb.MovespeedModifier);
        mob.setXPAmount(mobdb.GetXPAmount(stage, level, difficulty));
        mob.setSize(mobdb.GetSize(stage, level));
        mob.setBaseColor(mobdb.Color);
        mob.setMobStage(stage);
        mob.setDifficulty(difficulty);
        // The aggro range is the record's range plus an interior or exterior constant, chosen by
        // IsInterior.
        mob.setAggro(mobdb.AggroRange + (mob.IsInterior ? CGlobals.DB_MOB_AGGRO_RANGE_INTERIOR_MOD : CGlobals.DB_MOB_AGGRO_RANGE_EXTERIOR_MOD), mobdb.GetAggroChance());
        mob.setDropList(mobdb.GetDropContainer());
        // A money group is added to the drop container just set from the record, with a money
        // factor chosen by stage.
        mob.DropList.addDropGroup(new DGMoneyDropGroup(
                            mobdb.GetMoneyFactor(stage),
                            mobdb.MoneyChanceModifier
                            ));

        mob.addCommand(CommandFactory.Instance.createObject("Move"));
        mob.addCommand(CommandFactory.Instance.createObject("BaseAttack"));
        mob.addCommand(CommandFactory.Instance.createObject("Jump"));

        // Init comes last, after stats, commands and the other settings are in place, and receives
        // the stage- and level-dependent equipment.
        mob.Init(statcoll, mobdb.GetEquipment(stage, level, difficulty));

        return mob;
    }

    public static void updateStatCollection(
                            DBMob mobdb,
                            EnemyStatCollection statcoll,
                            EMobStage stage,
                            ushort level,
                            float difficulty)
    {
        // Only base values are written. Life, damage and defenses depend on stage and level, and
        // life and damage also on difficulty; attack speed, crit, evade, parry and block do not
        // depend on stage or level.
        statcoll.getStat<ModifiableStat>(EStatType.Life).BaseValue = mobdb.GetLife(stage, level, difficulty);
        statcoll.getStat<ModifiableStat>(EStatType.LifeReg).BaseValue = mobdb.GetLifeReg(stage, level);

        statcoll.getStat<ModifiableStat>(EStatType.DamageMelee).BaseValue = mobdb.GetDamage(stage, level, difficulty);
        // Ranged and magic damage copy the melee value, so all three start equal.
        statcoll.getStat<ModifiableStat>(EStatType.DamageRange).BaseValue = statcoll.getStat<ModifiableStat>(EStatType.DamageMelee).BaseValue;
        statcoll.getStat<ModifiableStat>(EStatType.DamageMagic).BaseValue = statcoll.getStat<ModifiableStat>(EStatType.DamageMelee).BaseValue;
        statcoll.getStat<ModifiableStat>(EStatType.Attackspeed).BaseValue = mobdb.GetAttackSpeed();

        statcoll.getStat<ModifiableStat>(EStatType.CritChance).BaseValue = mobdb.CritChance;
        statcoll.getStat<ModifiableStat>(EStatType.CritDamage).BaseValue = mobdb.CritDamageBonus;

        statcoll.getStat<ModifiableStat>(EStatType.DefensePhysical).BaseValue = mobdb.GetDefensePhysical(stage, level);
        statcoll.getStat<ModifiableStat>(EStatType.DefenseMagical).BaseValue = mobdb.GetDefenseMagical(stage, level);

        statcoll.getStat<ModifiableStat>(EStatType.Evade).BaseValue = mobdb.EvadeValue;
        statcoll.getStat<ModifiableStat>(EStatType.Parry).BaseValue = mobdb.ParryValue;
        statcoll.getStat<ModifiableStat>(EStatType.Block).BaseValue = mobdb.BlockValue;
    }
}
