/*
 * Skill function that has no effect when applied and exists only to add a tooltip line. The line
 * is looked up under "TooltipLine." plus the stored key and formatted with the stored strings. On
 * the stream, the key is written first, then the string count, then each string, and the stream
 * constructor reads them back in that order.
 */
using System.IO;
using UnityEngine;

public class TooltipOnlyFunction : BaseSkillFunction {
    private string m_tooltipline;
    private string[] m_data;

    /// <summary>
    /// Wraps the single string in a one-element array.
    /// </summary>
    public TooltipOnlyFunction(string tooltipline, string data) : this(tooltipline, new string[1] {
        data
    }) {
    }

    /// <summary>
    /// Targets Self with a base value and factor of 0, since nothing is calculated.
    /// </summary>
    public TooltipOnlyFunction(string tooltipline, string[] data) : base(TargetingHelper.ETarget.Self, false, 0f, 0f) {
        m_tooltipline = tooltipline;
        m_data = data;
    }

    public TooltipOnlyFunction(MemoryStream ms) : base(ms) {
        m_tooltipline = ms.ReadFromStreamString();
        // The count written by Serialize sets the array size before the strings are read.
        int num = ms.ReadFromStreamInt();
        m_data = new string[num];
        for (int i = 0; i < num; i++) {
            m_data[i] = ms.ReadFromStreamString();
        }
    }

    protected override void OnApplyTo(WorldEntity entity) {
    }

    public override string getTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills("TooltipLine." + m_tooltipline), m_data);
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        ms.WriteToStream(m_tooltipline);
        ms.WriteToStream(m_data.Length);
        for (int i = 0; i < m_data.Length; i++) {
            ms.WriteToStream(m_data[i]);
        }
    }
}
