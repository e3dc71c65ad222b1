/*
 * Skill function that repairs the caster's own equipment on the server. The repair amount comes
 * from calcValue and is cast to uint, which drops any fraction. The repair type picks which item
 * rarities are repaired. The type is the only extra field written to the stream.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class EquipmentRepairFunction : BaseSkillFunction {
    private LivingRepairKitSkill.ERepairType RepairType;

    /// <summary>
    /// Always targets Self, and the repair value is given to the base as its base value with a
    /// factor of 0.
    /// </summary>
    public EquipmentRepairFunction(float repairvalue, LivingRepairKitSkill.ERepairType type) : base(TargetingHelper.ETarget.Self, false, repairvalue, 0f) {
        RepairType = type;
    }

    public EquipmentRepairFunction(MemoryStream ms) : base(ms) {
        RepairType = (LivingRepairKitSkill.ERepairType)ms.ReadFromStreamInt();
    }

    protected override void OnApplyTo(WorldEntity entity) {
        if (GameVars.Session.IsClient) {
            return;
        }
        Living living = entity as Living;
        if (living == null) {
            return;
        }
        living.Equipment.repairEquipment((uint)calcValue(), getRarityList());
    }

    /// <summary>
    /// Common maps to Common. Magic maps to Magic and Rare. Legendary maps to Special, Legendary
    /// and Epic. Any other type gives an empty list, which is returned as null.
    /// </summary>
    private List<EItemRarity> getRarityList() {
        List<EItemRarity> list = new List<EItemRarity>();
        switch (RepairType) {
        case LivingRepairKitSkill.ERepairType.Common:
            list.Add(EItemRarity.Common);
            break;
        case LivingRepairKitSkill.ERepairType.Magic:
            list.Add(EItemRarity.Magic);
            list.Add(EItemRarity.Rare);
            break;
        case LivingRepairKitSkill.ERepairType.Legendary:
            list.Add(EItemRarity.Special);
            list.Add(EItemRarity.Legendary);
            list.Add(EItemRarity.Epic);
            break;
        }
        return (list.Count <= 0) ? null : list;
    }

    public override string getTooltipLine() {
        // The enum name forms the key, for example "EquipmentRepair.Magic.DescSelf" when the
        // function targets the caster.
        return CUtils.Format(UIManager.GetLngSkills((!IsTargetingMyself) ? ("EquipmentRepair." + RepairType + ".Desc") : ("EquipmentRepair." + RepairType + ".DescSelf")), calcValue());
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        ms.WriteToStream((int)RepairType);
    }
}
