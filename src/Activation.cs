/*
 * Turns on or off every Collider on all descendants of this object, depth first, but not on the
 * object itself. Start applies activOnStartUp, and Activate(bool) skips the walk when the state is
 * unchanged.
 */
using UnityEngine;

public class Activation : MonoBehaviour {

    public bool activOnStartUp = true;

    private bool lastState;

    void Start() {
        // Seeding lastState with the opposite value lets the first Activate call pass its equality
        // check.
        lastState = !activOnStartUp;
        Activate(activOnStartUp);
    }


    public void Activate(bool status) {
        if (lastState == status)
            return;

        lastState = status;
        Activate(this.gameObject.transform, status);
    }

    void Activate(Transform parent, bool status) {
        for (int i = 0; i < parent.childCount; i++) {
            Transform myChild = parent.GetChild(i);
            Collider myCollider = myChild.GetComponent<Collider>();
            if (myCollider != null) {
                myCollider.enabled = status;
            }
            Activate(myChild, status);
        }
    }
}
