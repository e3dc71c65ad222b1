/*
 * Keeps the list of live managers and forwards frame callbacks to them. Registration and removal
 * go into two pending lists that OnUpdate applies before each update pass, so a manager registered
 * or unregistered from inside a callback does not alter m_managerList while it is being
 * enumerated.
 */
using System.Collections.Generic;

public static class MainManager
{
    static List<BaseManager> m_managerList;
    static List<BaseManager> m_addManagerList;
    static List<BaseManager> m_remManagerList;

    static Dictionary<BaseManager, string> m_managerNames; 

    /// <summary>
    /// Creates only the lists that are still null, so repeated calls keep existing contents; the
    /// register calls run it first so they work before ManagerUpdater starts.
    /// </summary>
    public static void Init ()
    {
        if (m_managerList == null) { m_managerList = new List<BaseManager>(); }
        if (m_addManagerList == null) { m_addManagerList = new List<BaseManager>(); }
        if (m_remManagerList == null) { m_remManagerList = new List<BaseManager>(); }
    }

    public static void RegisterManager (BaseManager t)
    {
        Init();
        // A manager queued both ways ends up only in the queue of the latest call.
        if (m_remManagerList.Contains(t)) { m_remManagerList.Remove(t); }
        if (!m_addManagerList.Contains(t)) { m_addManagerList.Add(t); }
    }
    public static void UnregisterManager(BaseManager t)
    {
        Init();
        if (m_addManagerList.Contains(t)) { m_addManagerList.Remove(t); }
        if (!m_remManagerList.Contains(t)) { m_remManagerList.Add(t); }
    }

    ////////////
    ////////////

    public static void OnUpdate ()
    {
        // Count is read on each pass, so a manager created inside another's OnStart (through its
        // Instance) is appended here and started in the same frame.
        while (m_addManagerList.Count > 0)
        {
            m_managerList.Add(m_addManagerList[0]);
            m_addManagerList[0].OnStart();
            m_addManagerList.RemoveAt(0);
        }
        while (m_remManagerList.Count > 0)
        {
            if (m_managerList.Contains(m_remManagerList[0])) { m_managerList.Remove(m_remManagerList[0]); }
            m_remManagerList[0].OnDestroy();
            m_remManagerList.RemoveAt(0);
        }

        foreach(BaseManager t in m_managerList)
        {
            t.OnUpdate();
        }
    }
    public static void OnFixedUpdate()
    {
        foreach (BaseManager t in m_managerList)
        {
            t.OnFixedUpdate();
        }
    }
    public static void OnLateUpdate()
    {
        foreach (BaseManager t in m_managerList)
        {
            t.OnLateUpdate();
        }
    }
    public static void OnDestroy ()
    {
        foreach (BaseManager t in m_managerList)
        {
            t.OnDestroy();
        }

        m_managerList = null;
        m_addManagerList = null;
        m_remManagerList = null;
    }

    public static bool loadingFinished()
    {
        // Loading counts as done once no manager is still waiting for its OnStart.
        return m_addManagerList.Count == 0;
    }
}
