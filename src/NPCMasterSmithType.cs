/// <summary>
/// Master smith registered as "MasterSmith": reports its crafting table and teaches six melting
/// recipes, refining first, at the base levels 5 to 50.
/// </summary>
[FactoryObject("MasterSmith")]
public class NPCMasterSmithType : NPCMasterBaseType
{
    public NPCMasterSmithType(string name)
        : base(name)
    {

    }

    public override ECraftingTable meIsCraftingTable
    {
        get { return ECraftingTable.MasterSmith; }
    }

    protected override string[] getRecipeIDs()
    {
        return new string[] { "MeltingRefining", "MeltingScience1", "MeltingScience2", "MeltingScience3", "MeltingScience4", "MeltingScience5" };
    }
}
