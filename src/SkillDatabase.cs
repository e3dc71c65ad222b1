/*
 * Fills a table of skill factories in OnAwake, so CreateSkill can be used only after OnAwake has
 * run. Each factory made by add creates a LivingSkill with its ID and icon set, then runs that
 * entry's build lambda. Class skills call knight, archer or mage, and those call common. An ID
 * without a factory goes to the item database instead.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Builds a new LivingSkill for each skill ID: the evade dash, the class skills and every
/// consumable's skill (taken from the item that carries it).
/// </summary>
[Manager("Skill Database")]
public class SkillDatabase : BaseManager<SkillDatabase>
{
    /// <summary>
    /// Holds factories, not skills, so each lookup builds a new LivingSkill whose effects are
    /// constructed afresh inside the lambda.
    /// </summary>
    Dictionary<string, Func<LivingSkill>> m_skills;

    public SkillDatabase() { }

    public override void OnAwake()
    {
        base.OnAwake();
        m_skills = new Dictionary<string, Func<LivingSkill>>();
        // Local aliases that keep the table below short; Selfbased is written out in full where it
        // is used.
        TargetingHelper.ETarget self = TargetingHelper.ETarget.Self, cone = TargetingHelper.ETarget.Cone, line = TargetingHelper.ETarget.Line, ground = TargetingHelper.ETarget.GroundTarget;
        CUtils.EHitNumberType hit = CUtils.EHitNumberType.Damage;

        // Evade calls none of the class helpers, so it keeps LivingSkill's defaults for range,
        // weapon, animation and XP, and it costs only stamina.
        add(CGlobals.SKILL_NAMES_EVADE, s => { s.CastTime = 0.3f; s.CostStamina = 25f; s.CooldownTime = 1f; s.IsUninterruptable = true; s.AddEffect(new AddBuffFunction(self, false, "Evade", new SerializableDataHolder(0.3f))); });

        // Knight (Paladin): sword, adrenaline
        add("Pal0", s => { knight(s, 2f, 10f); s.Angle = 90f; s.HasTrail = true; s.TrailID = 2; s.AddEffect(new DDFunction(cone, 10f, 3f, EDamageType.Physical, hit)); });
        // Example: Pal1 gets cooldown 8 and adrenaline cost 20 from knight and range 3 from
        // common, then a 60 degree cone carrying both a damage effect and a stun effect.
        add("Pal1", s => { knight(s, 8f, 20f); s.Angle = 60f; s.AddEffect(new DDFunction(cone, 8f, 2f, EDamageType.Physical, hit)); s.AddEffect(new AddBuffFunction(cone, true, "Stun", new SerializableDataHolder(2f))); });
        add("Pal2", s => { knight(s, 20f, 30f); s.AddEffect(new AddBuffFunction(self, false, "Hardened", new SerializableDataHolder(10f).addDFloat(3f))); });
        // Pal3 targets around the caster (Selfbased) with radius 5 and up to 5 targets rather than
        // a cone; its range is still 3.
        add("Pal3", s => { knight(s, 12f, 25f); s.Radius = 5f; s.MaxTargets = 5; s.AddEffect(new DDFunction(TargetingHelper.ETarget.Selfbased, 6f, 2f, EDamageType.Physical, hit)); s.AddEffect(new AddAggroFuction(TargetingHelper.ETarget.Selfbased, 50f, 10f)); });
        // Archer (Hunter): bow, focus
        add("Hnt0", s => { archer(s, 2f, 10f); s.AddEffect(new LaunchProjectileFunction(10f, 3f)); });
        add("Hnt1", s => { archer(s, 8f, 20f); s.Width = 1f; s.AddEffect(new DDFunction(line, 8f, 2f, EDamageType.Physical, hit)); s.AddEffect(new AddBuffFunction(line, true, "Bleeding", new SerializableDataHolder(6f).addDFloat(20f, 5f).addDFloat(1f))); });
        add("Hnt2", s => { archer(s, 12f, 20f); s.Angle = 60f; s.AddEffect(new AddBuffFunction(cone, true, "Root", new SerializableDataHolder(4f).addDFloat(0.3f))); });
        add("Hnt3", s => { archer(s, 20f, 30f); s.AddEffect(new AddBuffFunction(self, false, "Quickness", new SerializableDataHolder(10f).addDFloat(3f))); });
        // Mage (Wizard): scepter, mana
        add("Wiz0", s => { mage(s, 2f, 10f); s.AddEffect(new LaunchProjectileFunction(10f, 3f)); });
        add("Wiz1", s => { mage(s, 8f, 25f); s.Radius = 3f; s.MaxTargets = 5; s.AddEffect(new DDFunction(ground, 8f, 2f, EDamageType.Magical, hit)); s.AddEffect(new AddBuffFunction(ground, true, "Burning", new SerializableDataHolder(6f).addDFloat(20f, 5f).addDFloat(1f))); });
        add("Wiz2", s => { mage(s, 12f, 25f); s.Radius = 3f; s.AddEffect(new AddBuffFunction(ground, true, "Slowness", new SerializableDataHolder(6f).addDFloat(3f))); });
        add("Wiz3", s => { mage(s, 20f, 30f); s.AddEffect(new RecoverFunction(self, 30f, 10f, EVitalType.Health)); });
    }

    /// <summary>
    /// Each class helper passes its range to common, then sets its own resource cost and required
    /// main-hand weapon; knight uses range 3, archer and mage use 15.
    /// </summary>
    static void knight(LivingSkill s, float cooldown, float cost)
    {
        common(s, cooldown, 3f);
        s.CostAdrenaline = cost;
        s.NeededMainhandType = EWeaponType.Sword;
    }

    static void archer(LivingSkill s, float cooldown, float cost)
    {
        common(s, cooldown, 15f);
        s.CostFocus = cost;
        s.NeededMainhandType = EWeaponType.Bow;
    }

    static void mage(LivingSkill s, float cooldown, float cost)
    {
        common(s, cooldown, 15f);
        s.CostMana = cost;
        s.NeededMainhandType = EWeaponType.Scepter;
    }

    /// <summary>
    /// Only cooldown and range differ between class skills; animation, turning while casting,
    /// entering combat and 10 XP are the same for all of them.
    /// </summary>
    static void common(LivingSkill s, float cooldown, float range)
    {
        s.CooldownTime = cooldown;
        s.Range = range;
        s.SpellAnimID = 1;
        s.CanTurnWhileCasting = true;
        s.SetInFightWhenExecuting = true;
        s.XPGain = 10;
    }

    /// <summary>
    /// Adding an ID a second time replaces its earlier factory, because the indexer overwrites the
    /// existing entry.
    /// </summary>
    void add(string id, Action<LivingSkill> build)
    {
        m_skills[id] = () =>
        {
            LivingSkill s = new LivingSkill(id);
            // IconID is set before build runs, so a build lambda could still change it; no entry
            // in the table does.
            s.IconID = id;
            build(s);
            return s;
        };
    }

    /// <summary>
    /// A new skill each call; a consumable's skill comes from its item; null for an unknown ID.
    /// </summary>
    public LivingSkill CreateSkill(string id)
    {
        Func<LivingSkill> f;
        // The null check comes first because Dictionary.TryGetValue throws on a null key.
        if (id != null && m_skills.TryGetValue(id, out f)) { return f(); }
        // If the item database returns null, or an item that is not an ItemConsumable, the as cast
        // gives null, and the method returns null.
        ItemConsumable item = BaseManager<ItemDatabase>.Instance.CreateItem(id) as ItemConsumable;
        return item != null ? item.Skill : null;
    }
}
