/*
 * Caches the TextMeshPro text component for subclasses that display player data.
 */
using TMPro;

using UnityEngine;

public abstract class UIAutoFillText : UIAutoFill {
    protected TextMeshProUGUI myText;

    public override void OnAwake() {
        myText = GetComponent<TextMeshProUGUI>();

    }

}
