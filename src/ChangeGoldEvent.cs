/*
 * Event carrying a gold change for an entity and the cause of that change.
 */
using UnityEngine;

public class ChangeGoldEvent : BaseEvent
{
    public int GoldChange;

    public ECauseReason Reason { get; private set; }

    public ChangeGoldEvent(int goldchange, ECauseReason source)
    {
        GoldChange = goldchange;
        Reason = source;
    }
}
