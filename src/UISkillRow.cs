/*
 * Holds a skill row's slot and its name and level texts; create instantiates its prefab and
 * returns this component.
 */
using UnityEngine;
using TMPro;

public class UISkillRow : MonoBehaviour {
    
    public UISlotSkill SkillSlot;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Level;
    
    public static UISkillRow create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("SkillRow"));
        return go.GetComponent<UISkillRow>();
    }

}
