/*
 * A dialogue answer row with a button, a label and an icon text; create instantiates its prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITalkingAnswer : MonoBehaviour {

    public UIButtonExtended Button;
    public TextMeshProUGUI Text;
    public TextMeshProUGUI Icon;

    public void setText(string text) {
        Text.text = text;
    }

    public void setIcon(ushort id) {
        // The id is drawn as the single character with that code point.
        Icon.text = char.ConvertFromUtf32(id);
    }

    public static UITalkingAnswer create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("TalkingAnswer"));
        return go.GetComponent<UITalkingAnswer>();
    }

}
