using UnityEngine;
using TMPro;

/// <summary>
/// Shows frames per second from a smoothed frame time.
/// </summary>
public class GetFPS : MonoBehaviour
{
    private TextMeshProUGUI m_myText;
    private float deltaTime = 0.0f;

    // Use this for initialization
    void Start ()
    {
        m_myText = GetComponent<TextMeshProUGUI>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Moves 10% of the way to the new frame time each frame, damping spikes in the readout.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        m_myText.text = (1.0f/deltaTime).ToString();
	}
}
