/*
 * Applies a changed TimeScale to Unity time, the time manager and child Animator speeds.
 */
using UnityEngine;

public class TimeChanger : MonoBehaviour {
    public float TimeScale = 1f;
    /// <summary>
    /// Because this starts at 1, a starting TimeScale of 1 is never pushed.
    /// </summary>
    float m_lastTime = 1f;
    void Update() {
        if (m_lastTime != TimeScale) {
            m_lastTime = TimeScale;
            Time.timeScale = TimeScale;
            BaseManager<SGTimeManager>.Instance.TimeScale = TimeScale;
            Animator[] ania = GetComponentsInChildren<Animator>();
            foreach (var a in ania) {
                a.speed = TimeScale;
            }
        }
    }
}
