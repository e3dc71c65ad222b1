/*
 * Turns each mob ID into a DBMob by parsing it with MobPattern: the family picks the group, the
 * Weak or Vet stage and the trailing digit scale life, damage and XP, and the K, A or M letter
 * picks a weapon. NPC types go into the same dictionary with empty equipment, so one lookup serves
 * both spawn methods. Spawning creates a Bolt network entity first and then hands it with its row
 * to MobSpawner. OnAwake must run before any spawn or search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The mobs the biome and dungeon tables name and one NPC row per NPC type. A mob ID reads
/// Family[Weak|Vet][K|A|M][n]: K fights with a sword, A with a bow, M with a scepter.
/// </summary>
[Manager("Mob Database")]
public class MobDatabase : BaseManager<MobDatabase>
{
    static readonly string[] MobIDs = {
        "BadTribesmanA1", "BadTribesmanA2", "BadTribesmanK1", "BadTribesmanK2", "BadTribesmanM1", "BadTribesmanM2",
        "BadTribesmanWeakA1", "BadTribesmanWeakA2", "BadTribesmanWeakK1", "BadTribesmanWeakK2", "BadTribesmanWeakM1", "BadTribesmanWeakM2",
        "BadTribesmanVetK1", "BadTribesmanVetK2", "BadTribesmanVetK3", "BadTribesmanVetK4", "BadTribesmanVetA1", "BadTribesmanVetA2",
        "BadTribesmanVetA3", "BadTribesmanVetA4", "BadTribesmanVetM1", "BadTribesmanVetM2",
        "BanditA1", "BanditA2", "BanditK1", "BanditK2", "BanditWeakA1", "BanditWeakA2", "BanditWeakK1", "BanditWeakK2",
        "BanditVetA1", "BanditVetA2", "BanditVetK1", "BanditVetK2",
        "GoblinK1", "GoblinA1", "GoblinWeakK1", "GoblinVetM1", "BrownGoblinK1", "BrownGoblinA1", "BrownGoblinWeakK1", "BrownGoblinVetM1",
        "OrcK1", "OrcA1", "OrcM1", "OrcWeakK1", "OrcVetK1", "OrcVetK2", "OrcVetA1", "OrcVetM1",
        "SkeletonK1", "SkeletonA1", "SkeletonM1", "SkeletonVetK1", "SkeletonVetA1", "SkeletonVetM1",
        "SlimeMA1", "SlimeMAWeak1", "SlimeMAVet1", "SlimeShroom1", "SlimeShroomWeak1", "SlimeShroomVet1",
        "SlimeGrave1", "SlimeGraveWeak1", "SlimeGraveVet1", "SlimeJungle1", "SlimeJungleWeak1", "SlimeJungleVet1",
        "TreasureGnome1", "TreasureGnome2", "TreasureGnome3",
        "ZombieK1", "ZombieK2", "ZombieK3", "ZombieA1", "ZombieA2", "ZombieA3",
        "ZombieWeakK1", "ZombieWeakK2", "ZombieWeakK3", "ZombieWeakA1", "ZombieWeakA2", "ZombieWeakA3",
        "ZombieVetK1", "ZombieVetK2", "ZombieVetA1", "ZombieVetA2" };
    public static readonly string[] NPCTypes = { "Default", "Guard", "TravelingMerchant", "Merchant", "SmallTravelingMerchant", "BarMerchant", "Alchemist",
        "Weaponcreator", "Armorcreator", "Chef", "Tailor", "Joker", "MasterSmith", "MasterCarpenter", "MasterTailor", "MasterTanner", "MasterAlchemist" };
    /// <summary>
    /// The lazy family lets the optional parts claim the suffix, e.g. "BadTribesmanVetK3" splits
    /// into "BadTribesman", "Vet", "K", "3"; only one trailing digit is accepted.
    /// </summary>
    static readonly Regex MobPattern = new Regex("^(.*?)(Weak|Vet)?([KAM])?([0-9])$");

    /// <summary>
    /// Filled with Add for mobs and NPCs alike, so a repeated ID, or an NPC type equal to a mob ID,
    /// throws during OnAwake.
    /// </summary>
    Dictionary<string, DBMob> m_mobs;

    public MobDatabase() { }

    public override void OnAwake()
    {
        base.OnAwake();
        m_mobs = new Dictionary<string, DBMob>();
        foreach (string id in MobIDs)
        {
            Match m = MobPattern.Match(id);
            string family = m.Groups[1].Value, stage = m.Groups[2].Value;
            // The lazy family makes "SlimeMA1" parse as family "SlimeM" with letter "A", so slimes
            // and gnomes drop the letter and every slime family is stored as "Slime".
            bool gnome = family == "TreasureGnome", slime = family.StartsWith("Slime");
            // "SlimeMA1" is a slime, not an archer.
            string fighter = slime || gnome ? string.Empty : m.Groups[3].Value;
            DBMob mob = new DBMob(id, slime ? "Slime" : family, gnome ? "TreasureGnome" : slime ? "Slime" : fighter == "K" ? "Default" : "DefaultRange", BoltPrefabs.Mob);
            // Weak scales by 0.6, Vet by 1.5, then each digit above 1 adds 10 %, e.g.
            // "BadTribesmanVetK3" gets 1.5 * 1.2 = 1.8 and "ZombieWeakA1" 0.6.
            float f = stage == "Weak" ? 0.6f : stage == "Vet" ? 1.5f : 1f;
            f *= 1f + 0.1f * (int.Parse(m.Groups[4].Value) - 1);
            mob.LifeModifier = f;
            mob.DamageModifier = f;
            mob.XPModifier = f;
            mob.AggroChance = gnome ? 0f : 1f;
            if (gnome)
            {
                mob.MoneyFactorModifier = 5f;
                mob.MoneyChanceModifier = 1f;
            }
            ItemEquipmentContainer eq = new ItemEquipmentContainer();
            // Gnomes keep an empty container; slimes have no letter and fall through to a sword.
            if (fighter != string.Empty || slime)
            {
                // Slimes hit through their brain's AEDD event, which deals the damage of a melee weapon.
                EWeaponType type = fighter == "A" ? EWeaponType.Bow : fighter == "M" ? EWeaponType.Scepter : EWeaponType.Sword;
                // The attack stat is the weapon type's offset from Sword, so both enums must list
                // these weapons in the same order; bows pass null as hit string.
                eq.addEquipment(new ItemWeapon(EquipmentDataHelper.getWeaponName(type, EItemRarity.Common)[0], 0, 0, 1, 0, EItemRarity.Common, type,
                    type == EWeaponType.Scepter ? EDamageType.Magical : EDamageType.Physical, type == EWeaponType.Bow ? null : "Hit/Weapon/Generic",
                    (ItemWeapon.EItemAttackStat)(type - EWeaponType.Sword), 1f));
            }
            mob.SetEquipment(eq);
            ItemDropContainer drops = new ItemDropContainer();
            // Vets and gnomes pass 0.5 to the equipment drop, all other mobs 0.05.
            drops.addDropGroup(new DGChancedDropGroup(new DGEquipmentDrop(stage == "Vet" || gnome ? 0.5f : 0.05f)));
            mob.SetDropContainer(drops);
            m_mobs.Add(id, mob);
        }
        foreach (string t in NPCTypes)
        {
            // NPC rows use the type as ID and family, never aggro and keep one size for every
            // stage.
            DBMob npc = new DBMob(t, t, "DefaultNPC", BoltPrefabs.NPC);
            npc.AggroChance = 0f;
            npc.ChangeSizeByStage = false;
            npc.SetEquipment(new ItemEquipmentContainer());
            m_mobs.Add(t, npc);
        }
    }

    public Mob SpawnMob(string mobId, Vector3 position, ushort level, EMobStage stage, float difficulty, int regionID)
    {
        return SpawnMob(mobId, position, level, stage, difficulty, regionID, null);
    }

    /// <summary>
    /// Null for an unknown (or empty) ID, without a warning.
    /// </summary>
    public Mob SpawnMob(string mobId, Vector3 position, ushort level, EMobStage stage, float difficulty, int regionID, string dungeonID)
    {
        DBMob mobdb;
        // The empty check comes first because TryGetValue throws on a null key.
        if (string.IsNullOrEmpty(mobId) || !m_mobs.TryGetValue(mobId, out mobdb)) { return null; }
        BoltEntity entity = BoltNetwork.Instantiate(mobdb.PrefabId, position, Quaternion.identity);
        return MobSpawner.InitMob(level, stage, difficulty, regionID, dungeonID, mobdb, entity.gameObject);
    }

    public NPC SpawnNPC(string mobId, Vector3 position, ushort level, EMobStage stage, float difficulty, ENPCBehaviour behaviour, string npcType, int regionID)
    {
        DBMob mobdb;
        if (string.IsNullOrEmpty(mobId) || !m_mobs.TryGetValue(mobId, out mobdb)) { return null; }
        // Unlike SpawnMob this always uses the NPC prefab, whatever row the ID names, and passes
        // no dungeon ID.
        BoltEntity entity = BoltNetwork.Instantiate(BoltPrefabs.NPC, position, Quaternion.identity);
        return MobSpawner.InitNPC(level, stage, difficulty, behaviour, npcType, regionID, null, mobdb, entity.gameObject);
    }

    /// <summary>
    /// Mob IDs matching an SQL LIKE pattern ("%" any text, "_" one character), ignoring case.
    /// </summary>
    public string[] getSimilarMobNames(string pattern)
    {
        // Same LIKE translation as the item search; e.g. "zombie%k_" matches ZombieK1,
        // ZombieWeakK1 and ZombieVetK1.
        Regex like = new Regex("^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
        return m_mobs.Keys.Where(k => like.IsMatch(k)).OrderBy(k => k, StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// The ID itself when it exists, else the first ID containing the text, else null.
    /// </summary>
    public string getOneSimilarMobName(string text)
    {
        if (string.IsNullOrEmpty(text)) { return null; }
        if (m_mobs.ContainsKey(text)) { return text; }
        // "%" or "_" inside the text still act as wildcards; the first match in ordinal order
        // wins.
        return getSimilarMobNames("%" + text + "%").FirstOrDefault();
    }
}
