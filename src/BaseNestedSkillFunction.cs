/*
 * A skill function that holds a list of child skill functions. It passes its parent skill down to
 * each child and starts the children against a shared TargetingHelper. It joins the children's
 * tooltips under its own line, and writes and reads them from a stream after its own base fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

public abstract class BaseNestedSkillFunction : BaseSkillFunction
{
    protected List<BaseSkillFunction> myNestedFunctions;
    public BaseNestedSkillFunction(TargetingHelper.ETarget targetType, bool targetIsEnemy, float valueBase, float valueFactor) : base(targetType, targetIsEnemy, valueBase, valueFactor) {
        myNestedFunctions = new List<BaseSkillFunction>();
    }

    public BaseNestedSkillFunction(MemoryStream ms) : base(ms) {
        // Reads what Serialize writes: a count, then a type name and body for each child.
        // Activator calls that type's MemoryStream constructor, which consumes the child's own
        // fields from the same stream position.
        int count = CUtils.ReadFromStreamInt(ms);
        myNestedFunctions = new List<BaseSkillFunction>(count);
        for (int i = 0; i < count; i++) {
            System.Type type = System.Type.GetType(CUtils.ReadFromStreamString(ms));
            myNestedFunctions.Add((BaseSkillFunction)System.Activator.CreateInstance(type, ms));
        }
    }

    public BaseNestedSkillFunction addSkillFunction(BaseSkillFunction bsf) {
        myNestedFunctions.Add(bsf);
        return this;
    }

    public override void setParent(LivingSkill skill) {
        base.setParent(skill);
        foreach (BaseSkillFunction bsf in myNestedFunctions) {
            bsf.setParent(skill);
        }
    }

    public void ApplyNestedFunctionsTo(TargetingHelper targetHelper) {
        foreach (BaseSkillFunction bsf in myNestedFunctions) {
            // A SubSkillID of 0 runs regardless of choice. Any other ID runs only when it matches
            // the skill's chosen subskill category.
            if (bsf.SubSkillID != 0 && bsf.SubSkillID != mySkill.ChoosedSubskillCategory) {
                continue;
            }
            bsf.StartEffect(targetHelper, this.myLevel);
        }
    }

    public sealed override string getTooltipLine() {
        StringBuilder sb = new StringBuilder();
        string line = getMyTooltipLine();
        if (!string.IsNullOrEmpty(line)) {
            sb.AppendLine(getMyTooltipLine());
        }
        foreach (BaseSkillFunction bsf in myNestedFunctions) {
            if (!bsf.IsTooltipVisible) {
                continue;
            }
            line = bsf.getTooltipLine();

            if (!string.IsNullOrEmpty(line)) {
                sb.Append("- ");
                sb.AppendLine(line);
            }
        }
        // Returns null rather than an empty string when neither the own line nor any visible child
        // produced text.
        return sb.Length > 0 ? sb.ToString() : null;
    }

    protected virtual string getMyTooltipLine() {
        return null;
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);

        CUtils.WriteToStream(ms, myNestedFunctions.Count);
        for (int i = 0; i < myNestedFunctions.Count; i++) {
            // The runtime type name is written first so the reader can recreate the exact
            // subclass. The child's body must follow immediately.
            CUtils.WriteToStream(ms, myNestedFunctions[i].GetType().ToString());
            myNestedFunctions[i].Serialize(ms);
        }
    }

}
