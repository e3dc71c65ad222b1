/*
 * Plays the AudioSource on this GameObject at a random pitch each time the object is enabled, and
 * can detach the object from its parent and destroy it once twice the clip length of in-game time
 * has passed.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioLauncher : MonoBehaviour {
	
	private AudioSource m_Source;
	private float m_wait = 0.0f;
	
	public bool DestroyWhenFinished = true;
	public bool UnparentMe = true;
	
	public float PitchVarianceMin = 0.9f;
	public float PitchVarianceMax = 1.1f;
	
	void Awake()
	{
		m_Source = GetComponent<AudioSource>();
		// The wait is twice the clip length, so a 1.5 s clip is destroyed after 3 s. Even at the
		// lowest default pitch of 0.9 the clip only runs about 1.11 times its length.
		m_wait = m_Source.clip != null ? m_Source.clip.length * 2 : 0.0f;
		if(UnparentMe)
			transform.parent = null;
	}

	void OnEnable () {
        m_Source.Stop();
		// Random.value lies between 0 and 1, so with the defaults the pitch falls between 0.9 and
		// 1.1. For example, a value of 0.5 gives 0.2 × 0.5 + 0.9 = 1.0.
		m_Source.pitch = (PitchVarianceMax-PitchVarianceMin)*Random.value+PitchVarianceMin;
		m_Source.Play();
	}
	

	void Update () {
        if (DestroyWhenFinished)
        {
            // The timer uses SGTimeManager's in-game delta rather than Unity's frame time.
            m_wait -= SGTimeManager.Instance.IngameDeltaTime;
            if (m_wait < 0)
            {
                Destroy(gameObject);
            }
        }
	}
}
