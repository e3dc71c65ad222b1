/*
 * Default melee brain for NPCs that also roams within 3 units when the NPC's behaviour is Roaming.
 */
using UnityEngine;

[FactoryObject("DefaultNPC")]
public class DefaultNPCBrain : DefaultAIBrain {
	protected NPC MyNPC;
	public DefaultNPCBrain(string name)
	: base(name) {}
	
	
	protected override void OnInit() {
		base.OnInit();
		MyNPC = MyMob as NPC;
		doRoaming = MyNPC.NPCBehaviour == ENPCBehaviour.Roaming;
		myRoamingRange = 3.0f;
	}
}
