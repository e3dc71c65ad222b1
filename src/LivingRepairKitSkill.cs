/*
 * A repair-kit skill that can be used only when the living's equipment holds a damaged item of a
 * rarity its tier covers; otherwise it fails with error code 1, reported as fully repaired. The
 * tier is stored as an int after the base data.
 */
using System.IO;

public class LivingRepairKitSkill : LivingSkill {
    public enum ERepairType {
        Common,
        Magic,
        Legendary
    }

    public ERepairType MyType;

    public LivingRepairKitSkill(string id, ERepairType type) : base(id) {
        MyType = type;
    }

    public LivingRepairKitSkill(MemoryStream ms) : base(ms) {
        MyType = (ERepairType)CUtils.ReadFromStreamInt(ms);
    }

    protected override int checkAdditionalRequirements(Living liv) {
        if(!checkAnythingIsDamaged(liv.Equipment)) { return 1; }
        return 0;
    }

    protected override string getAdditionalErrorMessage(int errorid, Living caster) {
        if(errorid == 1) { return createErrorMessage("LivingSkill.Error.FullyRepaired"); }
        return null;
    }

    /// <summary>
    /// Common covers Common; Magic covers Magic and Rare; Legendary covers Special, Legendary and
    /// Epic. A tier value outside the enum reports nothing damaged.
    /// </summary>
    private bool checkAnythingIsDamaged(ItemEquipmentContainer iec) {
        switch(MyType) {
            case ERepairType.Common:
                return iec.hasDamagedEquipment(EItemRarity.Common);
            case ERepairType.Magic:
                return (iec.hasDamagedEquipment(EItemRarity.Magic) ||
                    iec.hasDamagedEquipment(EItemRarity.Rare));
            case ERepairType.Legendary:
                return (iec.hasDamagedEquipment(EItemRarity.Special) ||
                    iec.hasDamagedEquipment(EItemRarity.Legendary) ||
                    iec.hasDamagedEquipment(EItemRarity.Epic));
        }
        return false;
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (int)MyType);
    }
}
