/*
 * Accumulates an angle from Speed times in-game delta time each frame and passes it to the
 * required CameraController's special rotation. Destroying the component sets that rotation back
 * to 0.
 */
using UnityEngine;

[RequireComponent(typeof(CameraController))]
public class CameraRotator : MonoBehaviour
{
	public float Speed;

	CameraController myCameraController;

	private float newX;

	void Start() {
		myCameraController = GetComponent<CameraController>();
	}

	void OnDestroy() {
		if (myCameraController == null) {
			return;
		}
		myCameraController.setSpecialRotation(0);
	}

	void Update() {
		if (myCameraController == null || Speed == 0) {
			return;
		}

		newX += Speed * BaseManager<SGTimeManager>.Instance.IngameDeltaTime % 360;

		myCameraController.setSpecialRotation(newX);
	}
}
