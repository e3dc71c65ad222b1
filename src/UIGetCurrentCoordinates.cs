/*
 * Rewrites the label every frame with the player's X and Z position through a localized format;
 * height is not shown.
 */
using System;

public class UIGetCurrentCoordinates : UIAutoFillText {

    public string LanguageKey;

    public override void OnInit() {

    }

    public override void OnDeinit() {

    }

    void Update() {
        // Frames are skipped until the player reference is set.
        if(myPlayer == null) {
            return;
        }

        OnUpdate(myPlayer, null);
    }

    public void OnUpdate(object sender, EventArgs args) {
        Player p = sender as Player;

        if (p == null) {
            return;
        }

        myText.text = CUtils.Format(UIManager.GetLngInterface(LanguageKey), p.Position.x, p.Position.z);
    }
}
