/*
 * Holds a skill line tab's tab and icon; create instantiates its prefab and returns this
 * component.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkillLineTab : MonoBehaviour {

    public UITab Tab;
    public Image Icon;

    public static UISkillLineTab create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("SkillLineTab"));
        return go.GetComponent<UISkillLineTab>();
    }
    
}
