/*
 * Adds nothing to NPCBaseType; only its factory tag "Guard" sets it apart.
 */
using UnityEngine;

[FactoryObject("Guard")]
public class NPCGuardType : NPCBaseType {
    public NPCGuardType(string name)
        :base(name) {
    }
}
