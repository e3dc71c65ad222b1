/*
 * Picks Controller_KnightShield whenever the living's offhand is a shield and the base controller
 * otherwise, and re-evaluates that choice on player class changes once OnInit has subscribed.
 */
using UnityEngine;
using System;

public class PlayerAnimationController : AnimationController {

    protected Player myPlayer;

    public RuntimeAnimatorController Controller_KnightShield;
    
    protected override void OnInit() {
        myPlayer = myLiving as Player;
        if(myPlayer != null) {
            myPlayer.OnClassChanged += ClassChanged;
        }
    }

    private void ClassChanged(object sender, EventArgs e) {
        refreshAnimationController();
    }

    protected override RuntimeAnimatorController getNeededController() {
        if(myLiving.OffhandType == EOffhandType.Shield)
            return Controller_KnightShield;

        return myBaseAnimationController;
    }
}
