using System.IO;

public class AddBuffFunction : BaseSkillFunction {
    protected string myEffect;
    protected SerializableDataHolder myParameter;

    /// <summary>
    /// Creates a new skill function that appies a buff.
    /// First value of parameter is the duration.
    /// </summary>
    /// <param name="targetType">The target type</param>
    /// <param name="targetIsEnemy">Is target an enemy</param>
    /// <param name="effect">The id of the buff to create</param>
    /// <param name="parameter">Parameters of the buff, first item is duration</param>
    public AddBuffFunction(TargetingHelper.ETarget targetType, bool targetIsEnemy, string effect, SerializableDataHolder parameter)
            : base(targetType, targetIsEnemy, 0, 0) {
        myEffect = effect;
        myParameter = parameter;
        setTargetClasses(BaseSkillFunction.ESkillTargetClasses.LivingsOnly);
    }

    public AddBuffFunction(MemoryStream ms) : base(ms) {
        myEffect = CUtils.ReadFromStreamString(ms);
        myParameter = new SerializableDataHolder(ms);
    }

    protected override void OnApplyTo(WorldEntity entity) {
        // Clients apply buffs only to their own player; on all others the server is in charge.
        if(GameVars.Session.IsClient && entity != EntityManager.getCurrentPlayer()) { return; } // clients only apply buffs to their own player
        Living liv = entity as Living;
        if(liv == null) { return; }

        BaseBuff bb = createBuff();
        if(bb == null) { return; } // wasn't able to be created

        // Outside the server, only local buffs are applied, so clients do not apply synced buffs
        // themselves.
        if(GameVars.Session.IsServerOrSingleplayer || bb.IsLocalBuff) {
            BuffFactory.applyBuffTo(bb, liv);
        }
    }

    public override string getTooltipLine() {
        BaseBuff bb = createBuff();
        // Fails if the effect ID is unknown, since createBuff then returns null.
        return bb.getSkillTooltipLine();
    }

    private BaseBuff createBuff() {
        BaseBuff bb = BuffFactory.Instance.createObject(myEffect);
        if(bb == null) { return null; }

        // The cursors are reset so each new buff reads the parameters from the first value, the
        // duration.
        myParameter.reset();
        bb.Init(mySkill, this, myLevel, myParameter);
        return bb;
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, myEffect);
        myParameter.Serialize(ms);
    }
}
