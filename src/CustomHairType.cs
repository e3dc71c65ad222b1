/*
 * Keeps its GameObject active only when both the requested ID and show state match its own
 * settings.
 */
using UnityEngine;

public class CustomHairType : MonoBehaviour {

    public enum EShowState { NoHead, HelmEquipped }

    public int MyID;
    public EShowState ShowWhen;

    public virtual void updateID(int currentID, EShowState currentState) {
        gameObject.SetActive(currentID == MyID && currentState == ShowWhen);
    }

}
