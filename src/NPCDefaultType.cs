/*
 * Adds nothing to NPCBaseType beyond its factory tag "Default".
 */
using UnityEngine;

[FactoryObject("Default")]
public class NPCDefaultType : NPCBaseType {
    public NPCDefaultType(string name)
        :base(name) {
    }
}
