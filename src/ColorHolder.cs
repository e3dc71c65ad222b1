/*
 * Applies the configured color to the target image once, when Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorHolder : MonoBehaviour
{
    public Image TargetImage;
    public Color Color;

    // Use this for initialization
    public void Start()
    {
        TargetImage.color = Color;
    }
}
