/// <summary>
/// Requires an initialiser that takes a Player and a BaseStatCollection, plus a getter that returns
/// a ModifierGroup.
/// </summary>
public interface IPlayerBoni
{

    void InitBoni(Player player, BaseStatCollection stats);

    ModifierGroup getModifierGroup();

}
