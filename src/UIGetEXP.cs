/*
 * Keeps an image bar filled to the player's XP progress times MaxAmount, subscribing on init and
 * unsubscribing on deinit.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * Script to handle the visual xp bar
 */
public class UIGetEXP : UIAutoFillSlider {

    public float MaxAmount = 1;
    
    public override void OnInit() {
        myPlayer.OnXPChanged += OnXPChanged;
        // Called once directly so the bar shows the current progress before any change event
        // fires.
        OnXPChanged(myPlayer, null);
    }

    public override void OnDeinit() {
        myPlayer.OnXPChanged -= OnXPChanged;
    }

    public void OnXPChanged(object sender, System.EventArgs args) {
        Player player = sender as Player;
        setSliderValue(player.XPProgress * MaxAmount);
    }

}
