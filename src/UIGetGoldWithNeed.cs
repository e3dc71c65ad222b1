/*
 * Shows the player's gold against a required amount, colored green when there is enough and red
 * when there is not. Setting Need redraws the text at once, and OnTextChanged is called after
 * every redraw.
 */
using System;

using TMPro;

using UnityEngine;

public class UIGetGoldWithNeed : UIAutoFillText {

    /// <summary>
    /// The placeholders are {0} for gold, {1} for the need and {2} for a hex color.
    /// </summary>
    public string Style = "<color=#{2:0}>{0:n0}</color> / {1:n0}";

    private uint m_need = 1;

    public uint Need {
        get {
            return m_need;
        }
        set {
            m_need = value;

            OnGoldChanged(myPlayer, null);
        }
    }

    private uint m_lastGold;

    public bool HasEnough {
        get {
            // Uses the gold from the last redraw. For example, 320 gold with a Need of 500 gives
            // false, so the gold shows in red.
            return m_lastGold >= Need;
        }
    }

    public Action OnTextChanged;

    public override void OnInit() {
        myPlayer.OnGoldChanged += OnGoldChanged;

        OnGoldChanged(myPlayer, null);
    }

    public override void OnDeinit() {
        myPlayer.OnGoldChanged -= OnGoldChanged;

    }

    public void OnGoldChanged(object sender, EventArgs args) {
        Player p = sender as Player;

        m_lastGold = p.Gold;

        myText.text = CUtils.Format(Style, p.Gold, Need, HasEnough ? "00ff00" : "ff0000");

        if (OnTextChanged != null) {
            OnTextChanged();
        }
    }
}
