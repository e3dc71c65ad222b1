/*
 * Factory that produces NPCBaseType objects through the generic BaseFactory.
 */
using Bolt;


[Factory]
public class NPCTypeFactory : BaseFactory<NPCTypeFactory, NPCBaseType>
{
	public NPCTypeFactory() : base()
    {

	}
}
