/*
 * Moves its game object onto layer 26 when it lacks a MeshRenderer.
 */
using UnityEngine;

public class ChunkExtension : MonoBehaviour
{
    void Awake()
    {
        if(GetComponent<MeshRenderer>() == null) gameObject.layer = 26;
    }
}
