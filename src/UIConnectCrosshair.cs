/*
 * Shows the crosshair only for classes that ClassHelper.needToAim reports as aiming, checked at
 * init and on every class change of the player.
 */
using System;

using UnityEngine;

public class UIConnectCrosshair : UIAutoFill {
    public override void OnInit() {
        myPlayer.OnClassChanged += OnClassChanged;

        OnClassChanged(myPlayer, null);
    }

    public override void OnDeinit() {
        myPlayer.OnClassChanged -= OnClassChanged;
    }

    private void OnClassChanged(object sender, EventArgs e) {
        Player p = sender as Player;
        if (p == null) {
            return;
        }

        gameObject.SetActive(ClassHelper.needToAim(p.PlayerClass));
    }

}
