public class UIGetAttributeResource : UIGetAttribute {

    public bool IsRegeneration;

    /// <summary>
    /// Picks the class resource stat, maximum or regeneration, before subscribing.
    /// </summary>
    public override void OnInit() {

        if (myPlayer.PlayerClass == EPlayerClass.Knight) {
            Stat = IsRegeneration ? EStatType.AdrenalineRegeneration : EStatType.MaximumAdrenaline;
        } else if (myPlayer.PlayerClass == EPlayerClass.Archer) {
            Stat = IsRegeneration ? EStatType.FocusRegeneration : EStatType.MaximumFocus;
        } else if (myPlayer.PlayerClass == EPlayerClass.Mage) {
            Stat = IsRegeneration ? EStatType.ManaRegeneration : EStatType.MaximumMana;
        }

        base.OnInit();
    }
}
