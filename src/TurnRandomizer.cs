using UnityEngine;

[ExecuteInEditMode]
public class TurnRandomizer : MonoBehaviour
{
    // Start is called before the first frame update
    public void Start(){
        transform.localRotation =Quaternion.Euler(new Vector3(0,360f*Random.value-180f,0));
        // Removes itself after one random turn, also in edit mode.
        DestroyImmediate(this);
    }
}
