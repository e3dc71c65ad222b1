/// <summary>
/// Marks items that are used from the backpack (consumables, money).
/// </summary>
public interface IUseableItem
{
}
