/// <summary>
/// Picks the damage stat for the player's class before the base setup: melee for Knight, ranged for
/// Archer and magic for Mage; other classes keep the inspector Stat.
/// </summary>
public class UIGetAttributeDamage : UIGetAttribute {

    public override void OnInit() {

        if (myPlayer.PlayerClass == EPlayerClass.Knight) {
            Stat = EStatType.DamageMelee;
        } else if (myPlayer.PlayerClass == EPlayerClass.Archer) {
            Stat = EStatType.DamageRange;
        } else if (myPlayer.PlayerClass == EPlayerClass.Mage) {
            Stat = EStatType.DamageMagic;
        }

        base.OnInit();
    }
}
