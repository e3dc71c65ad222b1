/*
 * Shows the player's name as text, set once on init and updated by OnNameChanged whenever the
 * player raises its name-changed event.
 */
using UnityEngine;
using TMPro;
using System;

public class UIGetName : UIAutoFillText 
{
    public override void OnInit()
    {
        myPlayer.OnNameChanged += OnNameChanged;
        OnNameChanged(myPlayer, null);
    }

    public override void OnDeinit()
    {
        myPlayer.OnNameChanged -= OnNameChanged;
    }

    public void OnNameChanged(object sender, EventArgs args)
    {
        // Senders that are not a Player leave the text unchanged.
        if (sender is Player player)
        {
            if (player == null)
                return;
            myText.text = player.PlayerName;
        }
    }
}
