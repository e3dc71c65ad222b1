/// <summary>
/// Gives every player a flat, level-based bonus to all five core stats plus life regeneration.
/// InitBoni creates the modifier group, subscribes to level changes and applies the bonus at once.
/// Each change clears and refills the group, then calls sendUpdate.
/// </summary>
public class LevelUpBoni : IPlayerBoni
{
    private ModifierGroup m_modGroup;

    public LevelUpBoni()
    {
    }

    public ModifierGroup getModifierGroup()
    {
        return m_modGroup;
    }

    public void InitBoni(Player player, BaseStatCollection stats)
    {
        m_modGroup = new ModifierGroup();
        player.OnLevelChanged += OnLevelChanged;
        OnLevelChanged(player, null);
    }

    private void OnLevelChanged(object sender, System.EventArgs e)
    {
        Player p = sender as Player;
        if (p == null)
            return;

        // Clearing keeps only the current level's values in the group.
        m_modGroup.Clear(false);

        float value = getValue(p.Level);
        m_modGroup.AddValue<StatModifierBaseAdd>(EStatType.Strength, value);
        // Constitution gets double the value. At level 5, value is 3*4=12, so Constitution gets
        // 24.
        m_modGroup.AddValue<StatModifierBaseAdd>(EStatType.Constitution, 2 * value);
        m_modGroup.AddValue<StatModifierBaseAdd>(EStatType.Dexterity, value);
        m_modGroup.AddValue<StatModifierBaseAdd>(EStatType.Precision, value);
        m_modGroup.AddValue<StatModifierBaseAdd>(EStatType.Intelligence, value);
        // Uses the raw level, not level - 1, so life regeneration is already 1 at level 1.
        m_modGroup.AddValue<StatModifierBaseAdd>(EStatType.LifeReg, p.Level);
        m_modGroup.sendUpdate();
    }

    private float getValue(int level)
    {
        return 3 * (level - 1);
    }
}
