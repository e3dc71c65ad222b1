using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the character toggle group with one unit per stored character (CharacterID = list
/// index), selects the one used last and reports the chosen character through ChoiceChanged
/// (sender: its DBCharacter).
/// </summary>
public class UIAddCharacterList : MonoBehaviour
{
    public ToggleGroup Group;

    public event EventHandler ChoiceChanged;

    private Action m_playHandler;
    private int m_currentID;

    void Start()
    {
        Reload();
    }

    public void SetPlayHandler(Action handler)
    {
        m_playHandler = handler;
    }

    /// <summary>
    /// Runs the play handler, as a double click on a unit does.
    /// </summary>
    public void Play()
    {
        if (m_playHandler != null) m_playHandler();
    }

    public int GetID()
    {
        return m_currentID;
    }

    public void Reload()
    {
        foreach (UICharacterSelect_Unit old in GetComponentsInChildren<UICharacterSelect_Unit>(true))
        {
            old.group = null;
            Destroy(old.gameObject);
        }

        int count = CharacterDatabase.Instance.CharacterCount;
        m_currentID = Mathf.Clamp(PlayerPrefs.GetInt("CharacterListLastID", 0), 0, Mathf.Max(0, count - 1));
        for (int i = 0; i < count; i++)
        {
            GameObject go = new GameObject("Character " + i, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            UICharacterSelect_Unit unit = go.AddComponent<UICharacterSelect_Unit>();
            unit.CharacterID = i;
            unit.group = Group;
            int id = i;
            unit.onValueChanged.AddListener(on => { if (on) choose(id); });
            unit.isOn = i == m_currentID;
        }
        if (count > 0) choose(m_currentID);
    }

    private void choose(int id)
    {
        m_currentID = id;
        if (ChoiceChanged != null) ChoiceChanged(CharacterDatabase.Instance.getCharacter(id), EventArgs.Empty);
    }
}
