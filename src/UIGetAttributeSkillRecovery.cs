/// <summary>
/// Shows one minus the adjusted value, so 0.25 shows 0.75.
/// </summary>
public class UIGetAttributeSkillRecovery : UIGetAttribute {

    protected override string formatValue(float val) {

        return base.formatValue(1f - val);
    }

}
