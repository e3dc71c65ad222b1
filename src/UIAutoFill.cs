/*
 * Base component that waits for the current player: Start retries until EntityManager returns one,
 * then stores it and calls OnInit; OnDestroy calls OnDeinit only if that happened, then Unload.
 */
using UnityEngine;

public abstract class UIAutoFill : MonoBehaviour
{
    protected Player myPlayer;
    private void Awake() {
        OnAwake();
    }
    public virtual void OnAwake()
    {
    }
    private void OnDestroy() {
        if (myPlayer != null)
            OnDeinit();
        Unload();
        myPlayer = null;
    }

    protected virtual void Unload()
    {
    }

    private void Start() {
        var player = EntityManager.getCurrentPlayer();
        if (player != null)
        {
            myPlayer = player;
            OnInit();
        }
        else
        {
            // With no player yet, Start is handed back to the time manager with a 1f delay to try
            // again.
            BaseManager<SGTimeManager>.Instance.addTimedCall(Start, 1f, true);
        }
    }

    public abstract void OnDeinit();
    public abstract void OnInit();
}
