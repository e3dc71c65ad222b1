using UnityEngine;

/// <summary>
/// Ends an effect after Seconds: pooled through SGEffectManager when it has a BaseEffectReseter,
/// destroyed otherwise. ResetTime restores the prefab's own lifetime.
/// </summary>
public class DestroyEffect : MonoBehaviour
{
    public float Seconds = 1f;

    private float m_defaultSeconds = -1f;
    private float m_elapsed;

    void Awake()
    {
        if (m_defaultSeconds < 0f)
        {
            m_defaultSeconds = Seconds;
        }
    }

    void OnEnable()
    {
        m_elapsed = 0f;
    }

    public void ResetTime()
    {
        Seconds = m_defaultSeconds;
        m_elapsed = 0f;
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        if (m_elapsed < Seconds)
            return;

        m_elapsed = 0f;
        BaseEffectReseter ber = GetComponent<BaseEffectReseter>();
        if (ber != null)
        {
            BaseManager<SGEffectManager>.Instance.DestroyMe(ber);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
