/*
 * Skill function that restores one vital type to the target by sending it a RecoverEvent. The
 * event carries the amount from calcValue, the caster and the skill. It runs only when not on a
 * client, and the vital type is the only extra field written to the stream.
 */
using System.IO;
using UnityEngine;

public class RecoverFunction : BaseSkillFunction {
    private EVitalType VitalType;

    /// <summary>
    /// Fixed-amount form: the heal factor is 0.
    /// </summary>
    public RecoverFunction(TargetingHelper.ETarget target, float healvalue, EVitalType vitalType) : this(target, healvalue, 0f, vitalType) {
    }

    /// <summary>
    /// The targetIsEnemy flag is always false for this function.
    /// </summary>
    public RecoverFunction(TargetingHelper.ETarget target, float healBase, float healFactor, EVitalType vitalType) : base(target, false, healBase, healFactor) {
        VitalType = vitalType;
    }

    public RecoverFunction(MemoryStream ms) : base(ms) {
        VitalType = (EVitalType)ms.ReadFromStreamInt();
    }

    protected override void OnApplyTo(WorldEntity entity) {
        if (GameVars.Session.IsClient) {
            return;
        }
        entity.ReceiveEvent(new RecoverEvent(VitalType, calcValue(), mySkill.Caster, mySkill));
    }

    public override string getTooltipLine() {
        // The key is built from the vital type name with a .Desc or .DescSelf suffix, and
        // calcValue fills the amount.
        return CUtils.Format(UIManager.GetLngSkills((!IsTargetingMyself) ? ("Recover." + VitalType.ToString() + ".Desc") : ("Recover." + VitalType.ToString() + ".DescSelf")), calcValue());
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        ms.WriteToStream((int)VitalType);
    }
}
