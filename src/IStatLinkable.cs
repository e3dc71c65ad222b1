/// <summary>
/// Unlike IStatModifiable, these calls take no update flag.
/// </summary>
public interface IStatLinkable
{

    //Value with links applied
    float LinkedValue
    {
        get;
    }


    //Add linker
    void addLinker(StatLinkerBase linker);

    //Remove linker
    void removeLinker(StatLinkerBase linker);

    //Clear all linkers
    void clearLinkers();


    //Update all linkers manually
    void updateLinkers();

}
