using UnityEngine;
/// <summary>
/// A resource that stays in place after its last hit instead of being destroyed. Its state turns
/// negative, and a Fruits child on the model is shown only while the state is positive.
/// </summary>
public class WorldRegrowResource : WorldResource, IDropDropper {
	
	private GameObject GOFruits;
	
	protected override void OnStateUpdate (int newState)
	{
		base.OnStateUpdate (newState);
		if (newState < 0) {
			MinimapIcon = EMinimapIcon.None;
		}
		if (ResourceParent != null && ResourceParent.childCount > 0) {
			GOFruits = ResourceParent.GetChild(0).Find("Fruits").gameObject;
		}
		if (GOFruits != null) {
			GOFruits.SetActive(newState > 0);
		}
	}
	
	protected override void OnLastHit ()
	{
		myObjectEntity.MyState = -Mathf.Abs(myObjectEntity.MyState);
		myCollider.enabled = false;
	}
}
