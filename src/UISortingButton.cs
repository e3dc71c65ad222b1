/*
 * A crafting sort button with a normal and a highlighted icon set, each a parent whose children
 * are named after sort modes. Marking shows one set and hides the other. updateIcon activates, in
 * both sets, only the child whose name matches the current sort mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISortingButton : MonoBehaviour {

    public WindowCrafting.ESortMode SortMode;
    public UITab Tab;

    public RectTransform IconParent;
    public RectTransform IconLightParent;

    public void updateIcon() {
        for (int i = 0; i < IconParent.childCount; i++) {
            Transform go = IconParent.GetChild(i);
            go.gameObject.SetActive(go.name.Equals(SortMode.ToString()));
        }

        for (int i = 0; i < IconLightParent.childCount; i++) {
            Transform go = IconLightParent.GetChild(i);
            go.gameObject.SetActive(go.name.Equals(SortMode.ToString()));
        }
    }

    public void setMarked(bool b) {
        IconParent.gameObject.SetActive(!b);
        IconLightParent.gameObject.SetActive(b);
    }

    public static UISortingButton create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("SortingButton"));
        return go.GetComponent<UISortingButton>();
    }

    /// <summary>
    /// Returns the separator object itself, with no component lookup.
    /// </summary>
    public static GameObject createSeperator() {
        return Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("SortingButtonSeparator"));
    }

}
