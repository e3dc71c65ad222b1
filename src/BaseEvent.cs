/*
 * Holds the shared state of one game event as it moves through listeners: a used flag, a cancel
 * flag with its reason, the target entity and an optional final callback. No method clears the
 * flags, so an event object serves a single run.
 */
using UnityEngine;

public class BaseEvent
{
    private bool m_isUsed;
    private bool m_isCancelled;

    private System.Action FinalAction;

    public enum ECancelReason : int
    {
        _Unknown = 0,

        // Damage
        Damage_Invulnerable = 10,
        Damage_Evaded = 11,
        Damage_Parried = 12,
        Damage_Blocked = 13,

        // Inventory
        Inventory_Unknown = 20,
        Inventory_CouldNotFindItem = 21,
        Inventory_NotEnoughSpace = 22
    }

    #region Getters / Setters

    public bool IsUsed
    {
        get
        {
            return m_isUsed;
        }
    }

    public bool IsCancelled
    {
        get
        {
            return m_isCancelled;
        }
    }

    public WorldEntity Target { get; set; }

    public ECancelReason CancelReason { get; private set; }

    #endregion

    public void setCancelled(ECancelReason reason)
    {
        m_isCancelled = true;
        CancelReason = reason;
    }

    public void setUsed()
    {
        m_isUsed = true;
    }

    public void setFinalAction(System.Action action)
    {
        FinalAction = action;
    }

    /// <summary>
    /// Runs the callback stored by setFinalAction; if none is set, the call does nothing.
    /// </summary>
    public void makeFinal()
    {
        if (FinalAction != null)
            FinalAction();
    }
}
