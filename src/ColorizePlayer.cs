/*
 * Pushes four inspector colors (eye, hair and two skin tones) to the matching child components
 * through their setColor, once at startup.
 */
using UnityEngine;

public class ColorizePlayer : MonoBehaviour {
    public Color EyeColor;
    public Color HairColor;
    public Color Skin1Color;
    public Color Skin2Color;

    protected CustomEyeColor[] myColorListEye;
    protected CustomHairColor[] myColorListHair;
    protected CustomSkin1Color[] myColorListSkin1;
    protected CustomSkin2Color[] myColorListSkin2;
    
    // Start is called before the first frame update
    void Start()
    {
        // The lists are gathered only here, skipping inactive children by default, so components
        // added or activated later get no color.
        myColorListEye = GetComponentsInChildren<CustomEyeColor>();
        myColorListHair = GetComponentsInChildren<CustomHairColor>();
        myColorListSkin1 = GetComponentsInChildren<CustomSkin1Color>();
        myColorListSkin2 = GetComponentsInChildren<CustomSkin2Color>();
        updateAppereance();
    }
        
    /// <summary>
    /// Called only from Start, so editing the public colors afterwards changes nothing on screen.
    /// </summary>
    private void updateAppereance() {
        foreach (var c in myColorListEye) {
            c.setColor(EyeColor);
        }
        foreach (var c in myColorListHair) {
            c.setColor(HairColor);
        }
        foreach (var c in myColorListSkin1) {
            c.setColor(Skin1Color);
        }
        foreach (var c in myColorListSkin2) {
            c.setColor(Skin2Color);
        }
    }
}
