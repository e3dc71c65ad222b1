/*
 * Second skin tint marker; all behavior comes from CustomColor.
 */
using UnityEngine;

public class CustomSkin2Color : CustomColor {

	
}
