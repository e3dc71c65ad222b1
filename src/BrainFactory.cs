/// <summary>
/// Declares a factory type parameterized on itself and BaseAIBrain, with no members of its own.
/// </summary>
[Factory]
public class BrainFactory : BaseFactory<BrainFactory, BaseAIBrain>
{
}
