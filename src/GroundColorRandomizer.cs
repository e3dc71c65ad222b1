/*
 * Tints this object's mesh material once at start with a random color between StartColor and
 * EndColor.
 */
using UnityEngine;

public class GroundColorRandomizer : MonoBehaviour
{
    public Color StartColor;
    public Color EndColor;

    private void Start()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        renderer.material.color = Color.Lerp(StartColor, EndColor, Random.value);
    }
}
