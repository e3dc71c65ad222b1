/// <summary>
/// A drop is registered, then collected or unregistered, one WorldDrop at a time.
/// </summary>
public interface IDropCollector
{

    //Can pick items from ground?
    bool canCollectDrops();

    //Collect from drop
    void collectWorldDrop(WorldDrop drop);

    //Register dropping obj to list
    void registerWorldDrop(WorldDrop drop);

    //Unregister dropping obj
    void unregisterWorldDrop(WorldDrop drop);

}
