/// <summary>
/// Requires implementers to report, read-only, which ECraftingTable value they are.
/// </summary>
public interface ICraftingTable
{

    ECraftingTable meIsCraftingTable
    {
        get;
    }

}
