/*
 * Registers the localization categories at start and wraps lookups in them with static helpers,
 * and it manages cursor visibility and lock. setCursorState is the single place that applies the
 * cursor state. OnUpdate adds a hotkey: holding Left Alt shows the cursor, and releasing Alt hides
 * it again only if Alt was what showed it, as tracked by m_shownCursorThroughHotkey.
 */
using System;
using UnityEngine;

[Manager("UI Manager")]
public class UIManager : BaseManager<UIManager>
{
    private Vector2 m_lastMousePosition;
    private bool m_shownCursorThroughHotkey;
    /// <summary>
    /// The last state applied, so setCursorToLastState can restore it after a temporary change.
    /// </summary>
    private bool m_lastState;



    public override void OnStart()
    {
        Load();
    }

    public void Load()
    {
        SGLocalizationManager.Instance.addCategory("Generic");
        SGLocalizationManager.Instance.addCategory("Config");
        SGLocalizationManager.Instance.addCategory("Skills");
        SGLocalizationManager.Instance.addCategory("Items");
        SGLocalizationManager.Instance.addCategory("Interface");
        SGLocalizationManager.Instance.addCategory("NPCStuff");
        // The helpers below query exactly these six category names.
        SGLocalizationManager.Instance.reloadLanguageFiles();
    }

    public bool isCursorEnabled()
    {
        return Cursor.visible;
    }

    public void setCursorState(bool b)
    {
        m_shownCursorThroughHotkey = false;
        // Outside the game the cursor is always shown and unlocked, whatever value is requested.
        if(!GameVars.Session.IsIngame)
        {
            b = true;
        }
        // A request to hide while Left Alt is held keeps the cursor visible and marks it as shown
        // by the hotkey, so releasing Alt hides it through OnUpdate.
        if (isCursorEnabled() && !b && !m_shownCursorThroughHotkey && Input.GetKey(KeyCode.LeftAlt))
        {
            m_shownCursorThroughHotkey = true;
            b = true;
        }
        m_lastState = b;        
        Cursor.visible = b;
        // A visible cursor moves freely, and a hidden cursor is locked.
        Cursor.lockState = b ? CursorLockMode.None : CursorLockMode.Locked;
    }

    public void setCursorToLastState()
    {
        setCursorState(m_lastState);
    }

    public override void OnUpdate()
    {
        bool b = Input.GetKey(KeyCode.LeftAlt);
        if (b && !isCursorEnabled())
        {
            setCursorState(true);
            // Set after the call, because setCursorState clears this flag first.
            m_shownCursorThroughHotkey = true;
        }
        else if (!b && isCursorEnabled() && m_shownCursorThroughHotkey)
        {
            setCursorState(false);
        }
    }
    // Helper
    public static bool HasLngGeneric(string key) { return SGLocalizationManager.Instance.hasLanguage("Generic", key); }
    public static bool HasLngConfig(string key) { return SGLocalizationManager.Instance.hasLanguage("Config", key); }
    public static bool HasLngSkills(string key) { return SGLocalizationManager.Instance.hasLanguage("Skills", key); }
    public static bool HasLngItem(string key) { return SGLocalizationManager.Instance.hasLanguage("Items", key); }
    public static bool HasLngInterface(string key) { return SGLocalizationManager.Instance.hasLanguage("Interface", key); }

    /// <summary>
    /// NPC keys are composed as npc.key; for example, npc "Guard" with key "Name" looks up
    /// "Guard.Name".
    /// </summary>
    public static bool HasLngNPCText(string npc, string key) { return SGLocalizationManager.Instance.hasLanguage("NPCStuff", npc + "." + key); }
    public static bool HasLngNPCName(string npc) { return HasLngNPCText(npc, "Name"); }


    public static string GetLngGeneric(string key) { return SGLocalizationManager.Instance.getLanguage("Generic", key); }
    public static string GetLngConfig(string key) { return SGLocalizationManager.Instance.getLanguage("Config", key); }
    public static string GetLngSkills(string key) { return SGLocalizationManager.Instance.getLanguage("Skills", key); }
    public static string GetLngItem(string key) { return SGLocalizationManager.Instance.getLanguage("Items", key); }
    public static string GetLngInterface(string key) { return SGLocalizationManager.Instance.getLanguage("Interface", key); }

    public static string GetLngNPC(string key) { return SGLocalizationManager.Instance.getLanguage("NPCStuff", key); }
    public static string GetLngNPCText(string npc, string key) { return SGLocalizationManager.Instance.getLanguage("NPCStuff", npc + "." + key); }
    public static string GetLngNPCName(string npc) { return GetLngNPCText(npc, "Name"); }

    public static string GetLngNPCNameOneLine(string npc)
    {
        // Keeps only the text before the first newline, so "A\nB" becomes "A". Split returns the
        // whole string when there is no newline, so str[0] always exists.
        String[] str = GetLngNPCName(npc).Split('\n');
        return str[0];
    }

}
