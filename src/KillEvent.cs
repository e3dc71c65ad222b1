/// <summary>
/// Records a kill: who killed whom, the entity that landed the last hit, and that hit's damage
/// event. The four XP fields start at zero and stay public, so they are set after construction.
/// </summary>
public class KillEvent : BaseEvent
{
  public WorldEntity Who;
  public WorldEntity Whom;
  public WorldEntity WhoHadLastHit;
  public DamageEvent LastHit;
  public uint XPAmount;
  public float XPMod;
  public uint XPMaxPossible;
  public uint XPFinalAmount;

  public KillEvent(
    WorldEntity who,
    WorldEntity whom,
    WorldEntity whoHadLastHit,
    DamageEvent lastHit)
  {
    this.Who = who;
    this.Whom = whom;
    this.WhoHadLastHit = whoHadLastHit;
    this.LastHit = lastHit;
    this.XPAmount = 0U;
    this.XPMod = 0.0f;
    this.XPMaxPossible = 0U;
    this.XPFinalAmount = 0U;
  }
}
