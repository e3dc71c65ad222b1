using UnityEngine;

/// <summary>
/// Lets SGEffectManager pool an effect instance: myEffect is the pool name, ResetMe readies the
/// instance for its next use.
/// </summary>
public class BaseEffectReseter : MonoBehaviour
{
    public string myEffect;

    public virtual void ResetMe()
    {
        DestroyEffect de = GetComponent<DestroyEffect>();
        if (de != null)
        {
            de.ResetTime();
        }
    }
}
