/// <summary>
/// canInteract gates key-triggered interaction with the registered WorldEntity objects.
/// </summary>
public interface IInteractWithObjects
{

    //Can player interact (@keyInput)?
    bool canInteract();

    //Register intractables
    void registerInteractionObject(WorldEntity obj);

    //Unregister intractables
    void unregisterInteractionObject(WorldEntity obj);

}
