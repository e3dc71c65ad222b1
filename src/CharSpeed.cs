using UnityEngine;

public class CharSpeed : MonoBehaviour {
    public Animator TargetAnimator;
    public float Speed1Value = 1f;
    public float Speed2Value = 1f;
    public bool DoSpeed2 = true;

    // Start is called before the first frame update
    void Start()
    {
        // Falls back to this object's Animator; without one, Update does nothing.
        if (TargetAnimator == null) {
            TargetAnimator = GetComponent<Animator>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (TargetAnimator == null) {
            return;
        }
        // Written every frame, so Inspector edits apply live.
        TargetAnimator.SetFloat("Speed1", Speed1Value);
        if (DoSpeed2) {
            TargetAnimator.SetFloat("Speed2", Speed2Value);
        }
    }
}
