/// <summary>
/// Picks the class's resource stat before the base setup: Adrenaline for Knight, Focus for Archer
/// and Mana for Mage, or the matching regeneration stat when IsRegeneration is set. Other classes
/// keep the inspector Stat.
/// </summary>
public class UIGetAttributeResource : UIGetAttribute {

    public bool IsRegeneration;

    public override void OnInit() {

        if (myPlayer.PlayerClass == EPlayerClass.Knight) {
            Stat = IsRegeneration ? EStatType.AdrenalineReg : EStatType.Adrenaline;
        } else if (myPlayer.PlayerClass == EPlayerClass.Archer) {
            Stat = IsRegeneration ? EStatType.FocusReg : EStatType.Focus;
        } else if (myPlayer.PlayerClass == EPlayerClass.Mage) {
            Stat = IsRegeneration ? EStatType.ManaReg : EStatType.Mana;
        }

        base.OnInit();
    }
}
