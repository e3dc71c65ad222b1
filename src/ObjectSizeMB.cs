/*
 * Editor component giving an object's footprint in cells along X and Z, with an optional gizmo.
 */
using UnityEngine;

public class ObjectSizeMB : MonoBehaviour 
{
    public bool ShowGizmo;

    public int X = 1;

    public int Z = 1;

    public ObjectSize ObjectSize { get { return new ObjectSize(this); } }

    public void OnDrawGizmos()
    {
        if (!ShowGizmo)
            return;

        float w = 0.1f;
        Gizmos.color = Color.blue;
        // Two thin bars cross at the pivot, each (2(X−1)+1) × 0.375 long; X = 1 gives 0.375 and X
        // = 3 gives 1.875.
        Gizmos.DrawWireCube(transform.position, new Vector3((2 * (X - 1) + 1) * 0.75f / 2, w, w));
        Gizmos.DrawWireCube(transform.position, new Vector3(w, w, (2 * (Z - 1) + 1) * 0.75f / 2));
    }
}
