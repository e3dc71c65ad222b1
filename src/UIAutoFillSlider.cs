/*
 * Base for UI bars that show a fraction through the fill amount of the Image on the same object,
 * which is looked up on awake or on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class UIAutoFillSlider : UIAutoFill {

    private Image m_image = null;
        
    public override void OnAwake() {
        initImage();
    }

    public void setSliderValue(float f) {
        if (m_image == null) {
            initImage();
        }
        if (m_image != null) {
            m_image.fillAmount = f;
        }
    }

    private void initImage() {
        if (this != null) {
            m_image = GetComponent<Image>();
        }
    }
        
}
