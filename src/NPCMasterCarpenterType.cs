/// <summary>
/// Master carpenter registered as "MasterCarpenter": reports its crafting table and teaches six
/// wood recipes, refining first, at the base levels 5 to 50.
/// </summary>
[FactoryObject("MasterCarpenter")]
public class NPCMasterCarpenterType : NPCMasterBaseType
{
    public NPCMasterCarpenterType(string name)
        : base(name)
    {

    }

    public override ECraftingTable meIsCraftingTable
    {
        get { return ECraftingTable.MasterCarpenter; }
    }

    protected override string[] getRecipeIDs()
    {
        return new string[] { "WoodRefining", "WoodScience1", "WoodScience2", "WoodScience3", "WoodScience4", "WoodScience5" };
    }
}
