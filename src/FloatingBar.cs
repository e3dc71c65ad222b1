/*
 * Draws a horizontal bar from a filled piece and an empty piece that split Width according to a
 * value clamped to 0..1. setValue stores the value and shows or hides each piece, while Update
 * resizes the pieces when the value has changed and turns BarParent to face the camera.
 */
using UnityEngine;

public class FloatingBar : MonoBehaviour
{
    public bool ShowIt;
    public Transform BarParent;
    public Transform barOn;
    public Transform barOff;
    public Color colorOn;
    public Color colorOff;

    public float Width;

    Transform m_Camera;
    float m_lastValue;
    float m_value;

    Transform myTransform;

    void Awake()
    {
        myTransform = transform;
    }
    void Start()
    {
        barOn.GetComponent<MeshRenderer>().material.color = colorOn;
        barOn.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", colorOn);

        barOff.GetComponent<MeshRenderer>().material.color = colorOff;
        barOff.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", colorOff);

        m_Camera = GameObject.FindGameObjectWithTag("MainCamera").transform;
    }

    void Update()
    {
        if (barOn == null || barOff == null)
            return;

        // Resizing runs only on frames where the value differs from the one last applied.
        if (m_lastValue != m_value)
        {
            m_lastValue = m_value;

            if (m_value > 0.0f)
            {
                barOn.localScale = new Vector3(m_value * Width, barOn.localScale.y, barOn.localScale.z);
                // The filled piece starts at the left edge -Width/2; with Width 2 and value 0.25
                // it is 0.5 wide, centred at -0.75, and the empty piece is 1.5 wide, centred at
                // 0.25.
                barOn.localPosition = new Vector3((-Width / 2) + (m_value * Width / 2), barOn.localPosition.y, barOn.localPosition.z);
            }

            if (m_value < 1.0f)
            {
                barOff.localScale = new Vector3((1.0f - m_value) * Width, barOff.localScale.y, barOff.localScale.z);
                barOff.localPosition = new Vector3(m_value * Width / 2, barOff.localPosition.y, barOff.localPosition.z);
            }
        }

        if (BarParent != null && m_Camera != null)
        {
            // Dropping the height difference keeps the bar upright, turning it only around the
            // vertical axis.
            Vector3 cameraToMe = new Vector3(myTransform.position.x - m_Camera.position.x, 0, myTransform.position.z - m_Camera.position.z);
            // A zero vector has no direction to look along, so the rotation is kept when the
            // camera is straight above or below.
            if (cameraToMe != Vector3.zero)
                BarParent.rotation = Quaternion.LookRotation(cameraToMe);
        }
    }

    public void setVisible(bool b)
    {
        ShowIt = b;
        refreshVisible();
    }

    public void setValue(float val)
    {
        m_value = val;

        if (m_value < 0.0f)
            m_value = 0;

        if (m_value > 1.0f)
            m_value = 1.0f;

        refreshVisible();
    }

    void refreshVisible()
    {
        // A piece is active only while ShowIt is set and it has nonzero width.
        barOn.gameObject.SetActive(ShowIt && m_value > 0.0f);
        barOff.gameObject.SetActive(ShowIt && m_value < 1.0f);
    }
}
