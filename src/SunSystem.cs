/*
 * Aims three sun transforms 120 degrees apart around the local Y axis at a shared pitch; Rotation
 * 10 gives 10, 130 and 250. In edit mode it updates every frame, and in play mode it positions the
 * suns once and removes itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SunSystem : MonoBehaviour
{
	public Transform Sun0;
	public Transform Sun1;
	public Transform Sun2;
	public float Rotation;
	public float Angle = 30;

	protected void Start() {
		changePosition();
		if ( Application.isPlaying ) {
			Destroy(this);
		}
	}

	// Update is called once per frame
	protected void Update() {
		changePosition();
	}

	void changePosition() {
		if (Sun0 != null) {
		Sun0.localRotation = Quaternion.Euler(new Vector3(Angle, Rotation, 0));
			}

		if (Sun1 != null) {
			Sun1.localRotation = Quaternion.Euler(new Vector3(Angle, Rotation + 120, 0));
		}

		if (Sun2 != null) {
			Sun2.localRotation = Quaternion.Euler(new Vector3(Angle, Rotation + 240, 0));
		}
	}
}
