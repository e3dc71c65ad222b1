/*
 * Shows a plain text tooltip, leaving out the title row when the header is null or empty.
 */
using UnityEngine;

public class UITooltipCreaterTextOnly : UITooltipCreaterBase
{
    public override void prepareTooltip(string header, string text)
    {
        if(!string.IsNullOrEmpty(header))
            AddTitle(header, Color.white);
        
        AddLine(text, Color.white);
    }
}
