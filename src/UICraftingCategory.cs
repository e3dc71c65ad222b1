using UnityEngine;
using TMPro;

/// <summary>
/// Header and entry container of one recipe category in the crafting window.
/// </summary>
public class UICraftingCategory : MonoBehaviour
{
    public TextMeshProUGUI CategoryName;
    public Transform ContentParent;

    public static UICraftingCategory create()
    {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("CraftingCategory"));
        return go.GetComponent<UICraftingCategory>();
    }
}
