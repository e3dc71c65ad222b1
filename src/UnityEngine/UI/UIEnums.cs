/*
 * Adds to UnityEngine.UI an interface that exposes a RectOffset margin, plus enums for item-slot
 * groups, spell-info flags, spell-slot groups and window IDs.
 */
namespace UnityEngine.UI
{
    public interface ILayoutElementExtended
    {
        RectOffset margin
        {
            get;
        }
    }

    [System.Serializable]
    public enum UIItemSlot_Group
    {
        None        = 0,
        Inventory   = 1
    }

    /// <summary>
    /// Values are powers of two (1, 2, 4) so they combine: Passive | InstantCast is 3. No member
    /// stands for 0, the empty set.
    /// </summary>
    [System.Flags]
    public enum UISpellInfo_Flags
    {
        Passive         = 1,
        InstantCast     = 2,
        PowerCostInPct  = 4
    }

    [System.Serializable]
    public enum UISpellSlot_Group
    {
        None            = 0,
        ActionBar_Main  = 1,
        ActionBar_Extra = 2
    }

    public enum UIWindowID
    {
        None            = 0,
        Custom          = 1,
        Settings        = 2,
        Character       = 3,
        Backpack        = 4,
        Skillbook       = 5,
        GameMenu        = 6,
        ExplorersBook   = 7,
        Shop            = 8,
        Upgrade         = 9,
        Vault           = 10,
        Crafting        = 11,
        TeleporterStone = 12
    }
}
