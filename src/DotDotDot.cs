/*
 * Animates a TextMeshPro label as a row of dots. The row grows by one each step from MinDots to
 * MaxDots, then wraps back to MinDots. It takes DotsPerSecond steps per unit of the time manager's
 * unaffected delta.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DotDotDot : MonoBehaviour
{
  
    public int MinDots = 1;
    public int MaxDots = 5;
    public float DotsPerSecond = 1f;

    private int curDots;
    private TextMeshProUGUI m_myText;
    private float m_time;

    // Use this for initialization
    void Start ()
	{
	    m_myText = GetComponent<TextMeshProUGUI>();
	    m_time = 0;
        curDots = MinDots;
	    updateText();
    }

    // Update is called once per frame
    void Update()
    {
        // At 2 dots per second, a delta of 0.6 gives 1.2, which adds one dot and carries 0.2; at
        // most one dot is added per frame.
        m_time += BaseManager<SGTimeManager>.Instance.UnaffectedDeltaTime * DotsPerSecond;
        if (m_time > 1)
        {
            m_time -= 1;
            curDots += 1;
            if (curDots > MaxDots)
                curDots = MinDots;

            updateText();
        }
    }

    private void updateText()
    {
        m_myText.text = new string('.', curDots);
    }
}
