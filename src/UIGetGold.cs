/*
 * Shows the player's gold as text, refreshed once at init and on every gold change.
 */
using System;

using TMPro;

using UnityEngine;

public class UIGetGold : UIAutoFillText {

    public string Prefix = string.Empty;
    public string Suffix = string.Empty;

    public override void OnInit() {
        myPlayer.OnGoldChanged += OnGoldChanged;

        OnGoldChanged(myPlayer, null);
    }

    public override void OnDeinit() {
        myPlayer.OnGoldChanged -= OnGoldChanged;

    }

    public void OnGoldChanged(object sender, EventArgs args) {
        Player p = sender as Player;

        // Gold is argument 0, formatted with n0 (group separators, no decimals) and placed between
        // Prefix and Suffix. For example, 12345 with the suffix " g" gives "12,345 g" in an
        // English culture.
        myText.text = CUtils.Format("{1}{0:n0}{2}", p.Gold, Prefix, Suffix);
    }
}
