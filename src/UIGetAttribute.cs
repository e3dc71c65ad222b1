/*
 * Shows one modifiable stat of the player as text and rewrites it on each value change. The shown
 * number is the stat's value adjusted for parry and block, plus addAmount. It is then formatted
 * with optional percent scaling, a prefix and a suffix.
 */
using System;

public class UIGetAttribute : UIAutoFillText {

    public EStatType Stat;

    public bool isPercent;

    public string Prefix;
    public string Suffix;

    public float addAmount;

    public override void OnInit() {
        ModifiableStat modifiable = myPlayer.getStat(Stat) as ModifiableStat;

        modifiable.OnValueChange += OnValueChange;
        OnValueChange(modifiable, null);
    }

    public override void OnDeinit() {

        ModifiableStat modifiable = myPlayer.getStat(Stat) as ModifiableStat;

        modifiable.OnValueChange -= OnValueChange;
    }

    public void OnValueChange(object sender, EventArgs args) {
        ModifiableStat stat = sender as ModifiableStat;

        float rawStat = stat.Value;

        if (Stat == EStatType.Parry) {
            // Parry chance is scaled by a factor for the current weapon type.
            rawStat *= WeaponHelper.getModifierForChanceToParry(myPlayer.WeaponType);
        }

        if (Stat == EStatType.Block && !myPlayer.Equipment.hasEquippedOffhand(EOffhandType.Shield)) {
            // Block shows 0 unless a shield is in the off hand.
            rawStat *= 0;
        }

        myText.text = formatValue(rawStat + addAmount);

    }

    protected virtual string formatValue(float val) {

        if (isPercent) {
            // Ratios become percentages rounded to one decimal, so 0.1537 gives 15.4.
            val = (float) Math.Round(100f * val, 1);
        }

        return Prefix + val.ToString() + Suffix;
    }
}
