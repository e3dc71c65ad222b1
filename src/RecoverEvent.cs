/// <summary>
/// Describes restoring a vital by RecoverAmount, with the sender and skill behind it.
/// MaxPossibleHeal and FinalRecover start at zero as public fields, so they are set after
/// construction.
/// </summary>
public class RecoverEvent : BaseEvent
{
  public EVitalType VitalType;
  public float RecoverAmount;
  public WorldEntity Sender;
  public LivingSkill Skill;
  public float MaxPossibleHeal;
  public float FinalRecover;

  public RecoverEvent(
    EVitalType vitalType,
    float amount,
    WorldEntity sender,
    LivingSkill skill)
  {
    this.VitalType = vitalType;
    this.RecoverAmount = amount;
    this.Sender = sender;
    this.Skill = skill;
    this.MaxPossibleHeal = 0.0f;
    this.FinalRecover = 0.0f;
  }
}
