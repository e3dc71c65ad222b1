/// <summary>
/// Lets an AI brain drive a mob the same way player input does. Init binds the brain and the mob,
/// every adapter update runs the brain, and changeInput/changeAxis write into the base adapter's
/// input for that update.
/// </summary>
public class AIAdapter : BaseAdapter {
    
    public BaseAIBrain AIBrain;

    public void Init(BaseAIBrain brain, Mob mob)
	{
		AIBrain = brain;
        AIBrain.Init(this, mob);
	}

    public void Destroy()
    {
        if (AIBrain != null)
        {
            AIBrain.Destroy();
        }
    }

    protected override void OnUpdateAdapter()
	{
        if (AIBrain == null)
		{
            return;
        }
        AIBrain.Update();
    }

    public void changeInput(string key, bool down, bool pressed) {
        setInput(key, down, pressed);
    }

    public void changeAxis(string key, float val) {
        setAxis(key, val);
    }
}
