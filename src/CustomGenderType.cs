/*
 * Keeps its GameObject active only while the given gender equals ShowAtGender.
 */
using UnityEngine;

public class CustomGenderType : MonoBehaviour {

    public ESpeciesGender ShowAtGender;

    public virtual void updateGender(ESpeciesGender currentGender) {
        gameObject.SetActive(currentGender == ShowAtGender);
    }

}
