/*
 * Turns off interaction on every Selectable found under this object at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoDisableSelectable : MonoBehaviour
{
	void Start ()
	{
	    foreach (var sel in GetComponentsInChildren<Selectable>())
	    {
	        sel.interactable = false;
	    }
	}
}
