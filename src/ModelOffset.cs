/*
 * Holds a single Inspector-set Vector3, GroundOffset, and runs no logic of its own.
 */
using UnityEngine;

public class ModelOffset : MonoBehaviour {

    public Vector3 GroundOffset;

}
