/// <summary>
/// Fixed per-type data for breakable world objects: hit count, loot container, effect names and
/// collider radius. Every type takes exactly one hit and has no hit effect. Its destroy effect path
/// is built from the enum name.
/// </summary>
public static class WorldBreakableHelper
{
    public static byte getMaxHitsFor(EBreakableType type)
    {
        return 1;
    }

    public static ItemDropContainer getDropContainerFor(EBreakableType type)
    {
        // Types without a case below return this container with no drop groups.
        ItemDropContainer ret = new ItemDropContainer();

        switch (type)
        {
            case EBreakableType.MiddleAgesBox:
                {
                    // Two separate groups, so the box can drop equipment (0.1), wood (0.15), both
                    // or neither on their own chances.
                    ret.addDropGroup(new DGChancedDropGroup(new DGEquipmentDrop(0.1f)));
                    ret.addDropGroup(new DGChancedDropGroup(new DGResourceDrop(0.15f, EResourceType.Wood, EResourceCategory.CraftingStage)));
                }
                break;

            case EBreakableType.WellVase3:
            case EBreakableType.GYVase1:
            case EBreakableType.GYVase2:
            case EBreakableType.GYVase3:
            case EBreakableType.JungleVase1:
                // Five vase types share these money settings, while WellVase2 below uses its own
                // values.
                ret.addDropGroup(new DGMoneyDropGroup(5f, 0.2f));
                break;

            case EBreakableType.WellVase2:
                ret.addDropGroup(new DGMoneyDropGroup(3f, 0.25f));
                break;

            case EBreakableType.JungleSkull1:
                ret.addDropGroup(new DGChancedDropGroup(new DGItemDrop("JunkBone", 0.25f)));
                break;

            case EBreakableType.JungleStool1:
            case EBreakableType.JungleStool2:
                ret.addDropGroup(new DGChancedDropGroup(new DGResourceDrop(0.1f, EResourceType.Wood, EResourceCategory.CraftingStage)));
                break;
        }

        return ret;
    }

    public static string getHitEffectFor(EBreakableType type)
    {
        // Returns null for every type.
        return null;
    }

    public static string getDestroyEffectFor(EBreakableType type)
    {
        // The path comes from the enum name, such as "Breakable/GYVase1", for every type.
        return "Breakable/" + type;
    }

    public static float getColliderRadiusFor(EBreakableType type)
    {
        switch (type)
        {
            case EBreakableType.WellVase2:
                return 0.35f;
            case EBreakableType.WellVase3:
            case EBreakableType.GYVase1:
            case EBreakableType.GYVase2:
            case EBreakableType.GYVase3:
            case EBreakableType.JungleStool1:
            case EBreakableType.JungleStool2:
            case EBreakableType.JungleVase1:
                return 0.5f;
            case EBreakableType.MiddleAgesBox:
            case EBreakableType.JungleSkull1:
                return 0.65f;
            // Any type not listed above gets a radius of 1.
            default:
                return 1f;
        }
    }
}
