/*
 * Tracks, on the server or in singleplayer, which window each player has open and with what
 * config, and sends open and close requests either to the local UI or over the network.
 * OpenWindowFor stores the config and lets subclasses adjust it. It then opens the window locally
 * for the current player, or streams a channel id byte plus the serialized config to that player's
 * connection. The close methods remove entries and call either CloseWindow or sendClosingEvent.
 * OnUpdate counts down a timer and closes a window whose player has moved beyond a reset distance
 * from the config's Position.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public abstract class BaseWindowManager<T, U> : BaseManager<T>
    where T : BaseManager<T>, new()
    where U : BaseWindowManager<T, U>.WindowConfig, new()
{
    public interface WindowConfig
    {
        Vector3 Position { get; }
        void Serialize(MemoryStream ms);
    }

    /// <summary>
    /// Seconds left until the next range check. checkRange sets it to 0 after closing a window so
    /// the next update checks again.
    /// </summary>
    private float m_checkRangeTime;
    /// <summary>
    /// Holds one entry per player; opening again for the same player replaces the earlier config.
    /// </summary>
    public Dictionary<Player, U> ListWindows;

    protected abstract byte getGameDataChannelID();
    protected abstract void sendClosingEvent(Player p);
    public abstract void OpenWindow(U config);
    public abstract void CloseWindow();

    public static new void createInstance()
    {
        BaseManager<T>.createInstance();
    }

    public override void OnAwake()
    {
        ListWindows = new Dictionary<Player, U>();
    }

    public override void OnUpdate()
    {
        if (!GameVars.Session.IsServerOrSingleplayer || ListWindows.Count == 0)
        {
            return;
        }
        // Counts down by the scaled frame time and runs a check each time it drops below zero,
        // then rearms with the configured interval.
        m_checkRangeTime -= SGTimeManager.Instance.DeltaTime;
        if (m_checkRangeTime < 0)
        {
            m_checkRangeTime = CGlobals.TIME_UNTIL_WINDOWMANAGER_RANGE_CHECK;
            checkRange();
        }
    }

    private void checkRange()
    {
        foreach (KeyValuePair<Player, U> kvp in ListWindows)
        {
            // Closes at most one window per check. Returning right after the close leaves the
            // foreach before the changed dictionary is enumerated again, and the zeroed timer lets
            // the next frame handle any other player who is out of range.
            if (Vector3.Distance(kvp.Key.Position, kvp.Value.Position) > CGlobals.WINDOWMANAGER_RESET_DISTANCE)
            {
                CloseWindowFor(kvp.Key);
                m_checkRangeTime = 0;
                return;
            }
        }
    }

    #region Window Handling
    public void OpenWindowFor(Player p, U config)
    {
        if (!GameVars.Session.IsServerOrSingleplayer)
        {
            return;
        }
        // Removes the old entry first so that the Add below cannot throw on a duplicate key.
        if (ListWindows.ContainsKey(p))
        {
            ListWindows.Remove(p);
        }
        ListWindows.Add(p, config);
        DoConfigProcessing(p, config);
        if (EntityManager.getCurrentPlayer() == p)
        {
            OpenWindow(config);
        }
        else
        {
            // Payload layout is the channel id byte followed by the config's Serialize output, so
            // the receiver must read them in that order.
            MemoryStream ms = new MemoryStream();
            CUtils.WriteToStream(ms, getGameDataChannelID());
            config.Serialize(ms);
            MultiplayerGameManager.StreamBytes(GameVars.Session.getConnectionFromPlayer(p), MultiplayerGameManager.GameDataChannel, ms.ToArray());
        }
    }

    /// <summary>
    /// Runs after the config is stored and before it is opened or sent, so subclass changes reach
    /// both paths.
    /// </summary>
    protected virtual void DoConfigProcessing(Player p, U config)
    { }

    /// <summary>
    /// Sends a close only if a window is recorded for the player, while ForceCloseWindowFor sends
    /// one either way.
    /// </summary>
    public void CloseWindowFor(Player p)
    {
        if (!GameVars.Session.IsServerOrSingleplayer || !BoltNetwork.isRunning)
        {
            return;
        }
        if (ListWindows.ContainsKey(p))
        {
            ListWindows.Remove(p);
            if (EntityManager.getCurrentPlayer() == p)
            {
                CloseWindow();
            }
            else
            {
                sendClosingEvent(p);
            }
        }
    }

    public void ForceCloseWindowFor(Player p)
    {
        if (!GameVars.Session.IsServerOrSingleplayer || !BoltNetwork.isRunning)
        {
            return;
        }
        if (ListWindows.ContainsKey(p))
        {
            ListWindows.Remove(p);
        }
        if (EntityManager.getCurrentPlayer() == p)
        {
            CloseWindow();
        }
        else
        {
            sendClosingEvent(p);
        }
    }

    public void CloseAllWindows()
    {
        if (!GameVars.Session.IsServerOrSingleplayer || !BoltNetwork.isRunning)
        {
            return;
        }
        // Notifies every player first and clears afterwards, because removing entries inside a
        // foreach over Keys would invalidate the enumeration.
        foreach (Player p in ListWindows.Keys)
        {
            if (EntityManager.getCurrentPlayer() == p)
            {
                CloseWindow();
            }
            else
            {
                sendClosingEvent(p);
            }
        }
        ListWindows.Clear();
    }
    #endregion

    /// <summary>
    /// Returns default(U) when the player has no open window; callers test for this before using
    /// the config.
    /// </summary>
    protected U getConfig(Player p)
    {
        U config;
        if (!ListWindows.TryGetValue(p, out config))
        {
            return default(U);
        }
        return config;
    }
}
