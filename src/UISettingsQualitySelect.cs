/*
 * Ties a select field to the quality level: it starts at Unity's current quality index and passes
 * the chosen index to the quality manager.
 */
using UnityEngine;

public class UISettingsQualitySelect : MonoBehaviour {

    private UISelectField m_selectField;

    public void Awake() {
        m_selectField = GetComponent<UISelectField>();
        m_selectField.SelectOptionByIndex(QualitySettings.GetQualityLevel());
        m_selectField.onChange.AddListener(OnChange);
    }

    public void OnDestroy() {
        m_selectField.onChange.RemoveListener(OnChange);
    }

    private void OnChange(int id, string value) {
        Debug.Log(id);
        BaseManager<QualityManager>.Instance.setQualitySettings(id);
    }    

}
