/*
 * Tints a renderer's own material instance: a base color, premultiplied by ColorMultiply,
 * multiplied by a flash color on red, green and blue.
 */
using UnityEngine;

public class CustomColor : MonoBehaviour {

    public Color ColorMultiply = Color.white;

    protected Color myColor;

    public bool BlinkOnHit = true;

    private Material m_myMaterial;

    private Color m_flashColor = Color.white;

    private void Awake() {
        m_myMaterial = GetComponent<Renderer>().material;
    }

    private void updateColor() {
        this.m_myMaterial.color = new Color(myColor.r * m_flashColor.r,
                                            myColor.g * m_flashColor.g,
                                            myColor.b * m_flashColor.b,
                                            myColor.a);
    }

    public void setFlashColor(Color flashColor) {
        m_flashColor = flashColor;
        updateColor();
    }

    public void setColor(Color newcolor) {
        // ColorMultiply is applied once here, including alpha, and is not reapplied by later
        // flashes.
        myColor = new Color(newcolor.r * ColorMultiply.r, newcolor.g * ColorMultiply.g, newcolor.b * ColorMultiply.b, newcolor.a * ColorMultiply.a);
        updateColor();
    }
}
