/*
 * Fires Trigger on Target's Animator once per DoIt, re-armed only by Reset.
 */
using UnityEngine;

public class TriggerStarter : MonoBehaviour {
    public GameObject Target;
    public string Trigger;
    public bool DoIt;
    public bool Reset;
    bool m_active = true;

    void Update() {
        if (Target == null) {return;}
        if (m_active && DoIt) {
            m_active = false;
            var ani = Target.GetComponent<Animator>();
            ani.SetTrigger(Trigger);
        }
        // With both flags set, it re-arms within the same frame.
        if (!m_active && Reset) {
            m_active = true;
        }
    }
}
