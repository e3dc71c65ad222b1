/*
 * Each frame, sets Target's own active flag to match Active when they differ.
 */
using UnityEngine;

public class ObjectDeactivator : MonoBehaviour {
    public GameObject Target;
    public bool Active;

    void Update() {
        if (Active != Target.activeSelf) {
            Target.SetActive(Active);
        }
    }
}
