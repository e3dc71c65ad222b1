/*
 * Eye-specific tint marker; all behavior comes from CustomColor.
 */
using UnityEngine;

public class CustomEyeColor : CustomColor {

}
