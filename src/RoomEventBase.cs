/*
 * Room event components react only to the one ERoomConditions value they are set to: Init forwards
 * the Init condition to RaiseEvent, which filters and calls the subclass OnEvent, latching OneTime
 * events once it returns true.
 */
using UnityEngine;

public abstract class RoomEventBase : RoomInitObject
{
    public ERoomConditions Condition;
    public bool OneTime = true;

    bool m_preventEvent = false;

    protected RoomEventBase()
    {

    }

    protected void setEventTriggered()
    {
        m_preventEvent = true;
    }

    sealed public override void Init(string uniqueID, DungeonGeneratorBase dungeon, float roomRotation, byte state)
    {
        base.Init(uniqueID, dungeon, roomRotation, state);

        RaiseEvent(this, ERoomConditions.Init, false);
    }

    protected override void OnInit()
    {

    }

    public void RaiseEvent(object sender, ERoomConditions condition, bool forced)
    {
        // Skips if already latched, on the wrong condition, with no dungeon, or while the dungeon
        // is inactive; Init still passes when the dungeon is inactive.
        if (m_preventEvent || Condition != condition || myDungeon == null || (myDungeon.Active == false && condition != ERoomConditions.Init))
            return;

        bool ret = OnEvent(sender, condition, forced);

        if(ret && OneTime)
        {
            m_preventEvent = true;
        }
    }

    protected abstract bool OnEvent(object sender, ERoomConditions condition, bool forced);
}
