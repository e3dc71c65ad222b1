/*
 * Static helpers that format stat values for display and turn luck into a factor that scales drop
 * chances up to a global cap.
 */
using System;

public static class StatHelper
{
	public static string getStatText(EStatType stat, float value)
	{
		bool isPercentage = isPercentageStat(stat);
		int digitAmount = getDigitAmount(stat);

		// For example, CritChance 12.345 is rounded to one digit and shown as "+12.3%", followed
		// by a space and the localized stat name.
		return "+" + Math.Round(value, digitAmount) + (isPercentage ? "%" : string.Empty) + " " + UIManager.GetLngInterface(stat.ToString());
	}

	public static bool isPercentageStat(EStatType stat)
	{
		if (stat == EStatType.DamageMagic
		    || stat == EStatType.DamageMelee
		    || stat == EStatType.DamageRange
		    || stat == EStatType.Attackspeed
		    || stat == EStatType.Cooldown
		    || stat == EStatType.CritChance
		    || stat == EStatType.CritDamage
		    || stat == EStatType.EXPBonus
		    || stat == EStatType.Movespeed
		    || stat == EStatType.Parry
		    || stat == EStatType.Evade
		    || stat == EStatType.Block)
			return true;

		return false;
	}

	public static int getDigitAmount(EStatType stat)
	{
		if(stat == EStatType.Attackspeed
		|| stat == EStatType.Cooldown
		|| stat == EStatType.CritChance
		|| stat == EStatType.LifeReg
		|| stat == EStatType.ManaReg
		|| stat == EStatType.StaminaReg
		|| stat == EStatType.AdrenalineReg
		|| stat == EStatType.FocusReg)
			return 1;

		return 0;
	}

    public static float getLuckModifier(float luckValue)
    {
        // A luck of 0 gives a factor of 1, which leaves chances unchanged; negative luck gives a
        // factor below 1.
        return 1f + (luckValue / CGlobals.STAT_LUCK_FACTOR);
    }

    public static float modifyChance(float basechance, float luckFactor)
    {
        // Chances at or above the cap are returned unchanged, so luck can neither raise nor lower
        // them; other chances are scaled and then capped.
        if (basechance >= CGlobals.STAT_LUCK_MAXCHANCE)
            return basechance;

        float actualChance = basechance * luckFactor;
        if (actualChance >= CGlobals.STAT_LUCK_MAXCHANCE)
            return CGlobals.STAT_LUCK_MAXCHANCE;
        return actualChance;
    }
}
