/*
 * Grants class-dependent base stat bonuses that grow with the player's level. InitBoni creates a
 * fresh modifier group, subscribes to the player's level-change event and applies the bonus once
 * right away. Each later level change clears the group, adds three additive stat values picked by
 * class (primary, secondary, tertiary) and calls sendUpdate. Classes other than Archer, Mage and
 * Knight get no values.
 */
using System;

public class ClassLevelBoni : IPlayerBoni
{
    /// <summary>
    /// Created in InitBoni, so getModifierGroup returns null until InitBoni has run.
    /// </summary>
    private ModifierGroup m_modGroup;

    public ClassLevelBoni()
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
        // Called directly with the player as sender so the bonus matches the current level without
        // waiting for a change.
        OnLevelChanged(player, null);
    }

    private void OnLevelChanged(object sender, EventArgs e)
    {
        Player p = sender as Player;
        // Only a Player sender is handled; anything else is ignored.
        if (p == null)
            return;
        EStatType primary;
        EStatType secondary;
        EStatType tertiary;
        if (p.PlayerClass == EPlayerClass.Archer)
        {
            primary = EStatType.Dexterity;
            secondary = EStatType.Precision;
            tertiary = EStatType.Constitution;
        }
        else if (p.PlayerClass == EPlayerClass.Mage)
        {
            primary = EStatType.Intelligence;
            secondary = EStatType.Precision;
            tertiary = EStatType.Constitution;
        }
        else if (p.PlayerClass == EPlayerClass.Knight)
        {
            primary = EStatType.Strength;
            secondary = EStatType.Constitution;
            tertiary = EStatType.Precision;
        }
        else
        {
            // For any other class the group is left as it was, so values from an earlier call
            // stay.
            return;
        }

        // Clearing first makes each level change replace the old values instead of stacking on
        // them.
        m_modGroup.Clear(false);
        m_modGroup.AddValue<StatModifierBaseAdd>(primary, getPrimaryValue(p.Level));
        m_modGroup.AddValue<StatModifierBaseAdd>(secondary, getSecondaryValue(p.Level));
        m_modGroup.AddValue<StatModifierBaseAdd>(tertiary, getTertiaryValue(p.Level));
        m_modGroup.sendUpdate();
    }

    private float getPrimaryValue(int level)
    {
        // Level 1 gives 0. At level 10 this gives 7*9=63, secondary 4*9=36 and tertiary 2*9=18.
        return 7 * (level - 1);
    }

    private float getSecondaryValue(int level)
    {
        return 4 * (level - 1);
    }

    private float getTertiaryValue(int level)
    {
        return 2 * (level - 1);
    }
}
