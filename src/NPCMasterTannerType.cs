/// <summary>
/// Master tanner registered as "MasterTanner": reports its crafting table and teaches six leather
/// recipes, refining first, at the base levels 5 to 50.
/// </summary>
[FactoryObject("MasterTanner")]
public class NPCMasterTannerType : NPCMasterBaseType
{
    public NPCMasterTannerType(string name)
        : base(name)
    {

    }

    public override ECraftingTable meIsCraftingTable
    {
        get { return ECraftingTable.MasterTanner; }
    }

    protected override string[] getRecipeIDs()
    {
        return new string[] { "LeatherRefining", "LeatherScience1", "LeatherScience2", "LeatherScience3", "LeatherScience4", "LeatherScience5" };
    }
}
