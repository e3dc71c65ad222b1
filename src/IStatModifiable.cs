/// <summary>
/// The update flag chooses between refreshing now and waiting for a later updateModifiers call.
/// </summary>
public interface IStatModifiable
{

    //Value with modifiers applied
    float ModifiedValue
    {
        get;
    }


    //Add modifier
    void addModifier(StatModifierBase mod, bool update);

    //Remove modifier
    void removeModifier(StatModifierBase mod, bool update);

    //Clear all modifiers
    void clearModifiers(bool update);


    //Update all modifiers manually
    void updateModifiers();
}
