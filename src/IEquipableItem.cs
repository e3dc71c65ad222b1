/// <summary>
/// Requires an applyToModifierGroup method that takes a ModifierGroup and returns one.
/// </summary>
public interface IEquipableItem
{

	ModifierGroup applyToModifierGroup( ModifierGroup group );

}
