using UnityEngine;

[FactoryObject("DefaultRange")]
public class DefaultAIRangeBrain : DefaultAIBrain {

	public DefaultAIRangeBrain(string name)
	: base(name) {}
	protected override void OnInit() {
		//auf was der mob reagiert. Hier tick regeln. Eine sekunde ist unrealistisch wenn der ai denkt! => 0,5sec denken
		setThinkInterval(0.5f);

		//range fighter
		addBehaviour(new AttackBehaviour.AttackConfig(0.25f*MyMob.getAttackDistance(), 0.65f*MyMob.getAttackDistance(), 0.5f, 0.25f, 0.25f, 3.0f));
	}
}
