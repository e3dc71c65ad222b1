/// <summary>
/// Master tailor registered as "MasterTailor": reports its crafting table and teaches six fabric
/// recipes, refining first, at the base levels 5 to 50.
/// </summary>
[FactoryObject("MasterTailor")]
public class NPCMasterTailorType : NPCMasterBaseType
{
    public NPCMasterTailorType(string name)
        : base(name)
    {

    }

    public override ECraftingTable meIsCraftingTable
    {
        get { return ECraftingTable.MasterTailor; }
    }

    protected override string[] getRecipeIDs()
    {
        return new string[] { "FabricRefining", "FabricScience1", "FabricScience2", "FabricScience3", "FabricScience4", "FabricScience5" };
    }
}
