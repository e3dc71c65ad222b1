/// <summary>
/// Kept apart from OnCurrentValueChange, though both use the same System.EventHandler signature.
/// </summary>
public interface IStatValueChange
{

    //event for changing value
    event System.EventHandler OnValueChange;

}
