/*
 * Serves translated text by category and key for the current language. Each category registered
 * with addCategory is read by reloadLanguageFiles into one dictionary whose keys join language,
 * category and key. The chosen language is saved in PlayerPrefs, and OnLanguageChanged subscribers
 * are told when it changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Manager("Localization Manager")]
public class SGLocalizationManager : BaseManager<SGLocalizationManager>
{
    public EventHandler OnLanguageChanged;

    public enum ELanguages
    {
        EN,
        DE
    }
    /// <summary>
    /// Must equal the number of ELanguages values; the setter rejects indexes outside 0 to
    /// LanguagesAmount - 1.
    /// </summary>
    public static int LanguagesAmount = 2;

    ELanguages m_lang;
    public ELanguages CurrentLanguage
    {
        get { return m_lang; }
        set
        {
            // Assigning the current value does nothing, so no event fires and nothing is saved.
            if (m_lang == value || (int)value < 0 || (int)value >= LanguagesAmount) { return; }
            m_lang = value;
            if (OnLanguageChanged != null)
            {
                CUtils.ResetCultureInfo();
                OnLanguageChanged(this, null);
            }
            PlayerPrefs.SetInt("Language", (int)m_lang);
        }
    }

    public string CultureFormat
    {
        get
        {
            if (m_lang == ELanguages.DE)
                return "de-DE";
            else
                return "en-US";
        }
    }

    public Dictionary<string, string> m_langStrings;

    public List<string> m_categories;

    public SGLocalizationManager() { }

    public override void OnAwake()
    {
        base.OnAwake();

        m_lang = ELanguages.EN;
        m_categories = new List<string>();
        m_langStrings = new Dictionary<string, string>();

        int lss = PlayerPrefs.GetInt("Language", 0);
        if(lss < 0 || lss > LanguagesAmount) { lss = 0; }
        
        // Because m_lang starts at EN, a saved EN changes nothing and writes nothing back.
        CurrentLanguage = (ELanguages)lss;
    }

    public void addCategory(string c)
    {
        if(m_categories.Contains(c)) { return; }
        m_categories.Add(c);
    }
    public void remCategory(string c)
    {
        m_categories.Remove(c);
    }

    public string getLanguage(string category, string key)
    {
        string langKey = m_lang.ToString() + "|" + category + "|" + key;

        string s;
        // Entries from lines missing a column hold null and count as missing; the two characters
        // \n in a text become a real line break.
        if (m_langStrings.TryGetValue(langKey, out s) && s != null)
        {
            return s.Replace("\\n", Environment.NewLine);
        }

        Debug.LogWarning("Missing language entry [" + category + ": " + key + "]");

        // Missing text shows as the bracketed key, for example <EN|Menu|start>, so gaps are
        // visible on screen.
        return "<" + langKey + ">";
    }

    public bool hasLanguage(string category, string key)
    {
        string langKey = m_lang.ToString() + "|" + category + "|" + key;

        if (m_langStrings.ContainsKey(langKey)) { return true; }

        return false;
    }

    /// <summary>
    /// addCategory loads nothing itself, so new categories take effect only on the next call here.
    /// </summary>
    public void reloadLanguageFiles()
    {
        m_langStrings.Clear();

        foreach (string s in m_categories)
        {
            loadCategory(s);
        }
    }

    private void loadCategory(string category)
    {
        string[] languageNames = Enum.GetNames(typeof(ELanguages));

        TextAsset langFile = BaseManager<SGDataManager>.Instance.LoadData("Lng" + category);
        // Splitting on both \r and \n leaves empty rows between CRLF pairs, and the length check
        // below skips them.
        string[] rows = langFile.text.Split('\r', '\n'); // Da kann ruhig auch ein \r drin sein

        foreach (string row in rows)
        {
            if (row.Length < 4) { continue; }//smallest valid line is "x|x|x", so 5 is also fine, but less than 4 is damn wrong
            if (row[0] == '#') { continue; }

            // Columns are the key, then one text for each ELanguages value in enum order.
            string[] wordsInRow = new string[languageNames.Length + 1];//1 for the key

            int start = 0;

            for (int i = 0; i < wordsInRow.Length; i++)
            {
                // A row with too few columns leaves the remaining entries null.
                if (start >= row.Length)
                {
                    Debug.LogWarning("Line <" + row + "> is wrong...");
                    break;
                }

                for (int j = start; j <= row.Length; j++)
                {
                    // A | preceded by a backslash does not split, and the backslash stays in the
                    // text; reaching the row end closes the last column. For example, in category
                    // Menu, 'start|Start|Los' stores EN|Menu|start as Start and DE|Menu|start as
                    // Los.
                    if (j >= row.Length || (row[j] == '|' && row[j - 1] != '\\'))
                    {
                        wordsInRow[i] = row.Substring(start, j - start).Trim(); ;

                        start = j + 1;//for the next iteration

                        break;
                    }
                }
            }

            string key = category +"|"+ wordsInRow[0];
            for (int i = 0; i < languageNames.Length; i++)
            {
                //fill the dictonaries
                if (!m_langStrings.ContainsKey(languageNames[i] + "|" + key))
                {
                    m_langStrings.Add(languageNames[i] + "|" + key, wordsInRow[i + 1]);
                }
            }
        }
    }
}
