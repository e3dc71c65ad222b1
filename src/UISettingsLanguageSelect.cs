/*
 * Ties a select field on the same object to the current language, using the option index as the
 * language enum value.
 */
using UnityEngine;

public class UISettingsLanguageSelect : MonoBehaviour {

    private UISelectField m_selectField;

    public void Awake() {
        m_selectField = GetComponent<UISelectField>();
        m_selectField.SelectOptionByIndex((int)BaseManager<SGLocalizationManager>.Instance.CurrentLanguage);
        m_selectField.onChange.AddListener(OnChange);
        
        BaseManager<SGLocalizationManager>.Instance.OnLanguageChanged += LanguageChanged;
    }

    public void OnDestroy() {
        m_selectField.onChange.RemoveListener(OnChange);
        
        BaseManager<SGLocalizationManager>.Instance.OnLanguageChanged -= LanguageChanged;
    }

    private void OnChange(int id, string value) {
        BaseManager<SGLocalizationManager>.Instance.CurrentLanguage = (SGLocalizationManager.ELanguages)id;
    }

    /// <summary>
    /// Refreshes the field's option list whenever the language changes, including changes made
    /// through this field.
    /// </summary>
    private void LanguageChanged(object sender, System.EventArgs e) {
        m_selectField.updateOptionList();
    }

}
