using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the character toggle group with one unit per stored character (CharacterID = list
/// index) showing its name, class and level (on a joined host: the level there), selects the
/// one used last and reports the chosen character through ChoiceChanged (sender: its
/// DBCharacter); a double click on a unit plays.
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
            GameObject go = new GameObject("Character", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            UICharacterSelect_Unit unit = go.AddComponent<UICharacterSelect_Unit>();
            unit.CharacterID = i;
            unit.group = Group;
            int id = i;
            unit.onValueChanged.AddListener(on => { if (on) choose(id); });
            unit.isOn = i == m_currentID;
            go.AddComponent<DoubleClickEvent>().OnDoubleClick += (sender, args) => Play();
            DBCharacter character = CharacterDatabase.Instance.getCharacter(i);
            ushort level = character.Values.Level;
            // Joining a host, a character it keeps a copy of shows the level there.
            if (CharacterDatabase.Instance.TemporaryLevels != null && CharacterDatabase.Instance.TemporaryLevels.TryGetValue(character.getID(true), out ushort there)) level = there;
            addText(go, "Name", character.Customization.Name);
            addText(go, "Class", UIManager.GetLngInterface("CharacterCreation.Class." + character.Customization.MyClass));
            addText(go, "Level", CUtils.Format(UIManager.GetLngInterface("LevelValue"), level));
        }
        if (count > 0) choose(m_currentID);
    }

    private static void addText(GameObject unit, string name, string text)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(unit.transform, false);
        go.AddComponent<TextMeshProUGUI>().text = text;
    }

    private void choose(int id)
    {
        m_currentID = id;
        if (ChoiceChanged != null) ChoiceChanged(CharacterDatabase.Instance.getCharacter(id), EventArgs.Empty);
    }
}
