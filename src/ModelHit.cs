/*
 * Flashes child CustomColor components when Hit switches on: checkHit catches the false-to-true
 * edge, Update ramps a fade value up and back down in in-game time, and updateMaterial applies the
 * resulting brightness multiplier.
 */
using UnityEngine;

public class ModelHit : MonoBehaviour {
    public bool Hit;
    public float Duration = 0.1f;
    public float Brightness = 0.5f;
    public bool StayInHit = false;
    public bool InitColor = false;
    CustomColor[] ccolors;
    bool m_wasHit = false;
    float m_fade=0f;
    bool m_lastHit = false;

    void Start() {
        ccolors = GetComponentsInChildren<CustomColor>();
        if (InitColor) {
            foreach (var c in ccolors) {
                c.setColor(Color.white);
            }
        }
    }

    void Update() {
        checkHit();
        if (m_lastHit || m_fade > 0f) {
            // The rate is 2/Duration per second, so with Duration 0.1 the fade climbs from 0 to 1
            // in 0.05 s and falls back in another 0.05 s.
            m_fade += (m_wasHit ? 1f : -1f) * (2f/Duration) * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
            if (m_fade < 0f) {m_fade = 0f;}
            if (m_fade > 1f) {m_fade = 1f;
                if (!StayInHit) {
                    m_wasHit = false;
                }
            }
            updateMaterial(1f+Brightness*m_fade);
        }
    }

    void checkHit() {
        if (Hit == m_lastHit) {return;}
        m_lastHit = Hit;
        if (Hit) {
            m_wasHit = true;
            m_fade = 0f;
        }
    }

    void updateMaterial(float c) {
        foreach (var cc in ccolors) {
            cc.setFlashColor(Color.white * c);
        }
    }
}
