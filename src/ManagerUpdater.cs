/*
 * Unity component that drives MainManager from its Update, LateUpdate and FixedUpdate, keeps the
 * first created copy alive across scene loads as Instance, and passes application focus and pause
 * changes to static listeners.
 */
using UnityEngine;
using System.IO;
using System;

public sealed class ManagerUpdater : MonoBehaviour
{
    public static ManagerUpdater Instance;

    public System.Action<MemoryStream> ActionOnAnswer;

    public static bool HasFocus = true;

    public static System.Action<bool> OnFocusChanged;
    public static System.Action<bool> OnPauseChanged;

    public void Awake ()
    {
        if (Instance != null)
        {
            // Only this component is removed, not its GameObject; the guard in OnDestroy stops
            // this duplicate from tearing down MainManager.
            Destroy(this);
            return;
        }
        Instance = this;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        DontDestroyOnLoad(this);
        MainManager.Init();
    }

    public void Update ()
    {
        MainManager.OnUpdate();
    }
    public void LateUpdate()
    {
        MainManager.OnLateUpdate();
    }
    public void FixedUpdate()
    {
        MainManager.OnFixedUpdate();
    }
    public void OnDestroy ()
    {
        if (Instance != this) { return; }
        MainManager.OnDestroy();
    }

    ////////////

    public void OnAnswer(MemoryStream ms)
    {
        if (ActionOnAnswer != null) { ActionOnAnswer(ms); }

        // The callback fires at most once; it is cleared after each answer, so callers must set it
        // again for each request.
        ActionOnAnswer = null;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        HasFocus = hasFocus;

        if (hasFocus)
        {
            BaseManager<UIManager>.Instance.setCursorToLastState();
        }

        if (OnFocusChanged != null) { OnFocusChanged(hasFocus); }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (OnPauseChanged != null) { OnPauseChanged(pauseStatus); }
    }
}
