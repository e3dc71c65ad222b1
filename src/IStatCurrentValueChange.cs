/// <summary>
/// Uses plain System.EventHandler, so the new value is not part of the signature.
/// </summary>
public interface IStatCurrentValueChange
{

    //event for changing current value
    event System.EventHandler OnCurrentValueChange;

}
