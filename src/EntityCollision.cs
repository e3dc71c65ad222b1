/*
 * Forwards trigger entries to callbacks. A collider carrying a WorldEntity goes only to
 * OnHitEntity and anything else goes only to OnHitWorld, each firing only when its flag is set.
 */
using UnityEngine;

public class EntityCollision : MonoBehaviour {

	public bool TriggerWorld;
	public System.Action<GameObject> OnHitWorld;
	public bool TriggerEntity;
	public System.Action<WorldEntity> OnHitEntity;

	void OnTriggerEnter(Collider collider) {
		WorldEntity entity = collider.gameObject.GetComponent<WorldEntity>();
		if (entity != null) {
			if (OnHitEntity != null && TriggerEntity) {
				OnHitEntity(entity);
			}
			return;
		} 
		if (OnHitWorld != null && TriggerWorld) {
			OnHitWorld(collider.gameObject);
		}
	}
}
