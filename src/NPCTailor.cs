/// <summary>
/// Tailor NPC registered as "Tailor" that leads players to the tailor upgrade window. An
/// interaction first closes any upgrade window the player has open; if no tailor upgrade is left,
/// it says so and stops. With no talking lines the upgrade window opens at once. Otherwise the
/// lines play, and the last one offers an upgrade option and a close option, where answer 0 opens
/// the window.
/// </summary>
[FactoryObject("Tailor") ]
public class NPCTailor : NPCBaseType
{
    public NPCTailor(string name)
        : base(name)
    {

    }

    public override ECraftingTable meIsCraftingTable
    {
        // Reports the same crafting table as the master tailor.
        get { return ECraftingTable.MasterTailor; }
    }

    public override bool CanBeInteractedWith
    {
        get
        {
            // Always interactable, even without lines, because Interact handles that case itself.
            return true;
        }
    }

    public override bool Interact(Player p)
    {
        BaseManager<UpgradeWindowManager>.Instance.CloseWindowFor(p);
        if (!UpgradeWindowManager.IsAnyUpgradeLeftFor(p, new UpgradeWindowManager.UpgradeConfig(WindowUpgrade.UpgradeType.Tailor, null, this)))
        {
            // Returns false after showing the fully-upgraded line.
            BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine("FullyUpgraded"), p.Position));
            return false;
        }
        if (myTalkingLines.Length == 0)
        {
            openUpgradeWindow(p);
            return true;
        }
        return base.Interact(p);

    }

    protected override bool InteractLastLine(Player p)
    {
        // The line is read without advancing, so later interactions show this choice again.
        BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine(p, false),
            new string[] { getTalkOption(p, 0), getTalkOption(p, 1) },
            new ushort[] { TextIcon.INTERFACE_TAILOR, TextIcon.INTERFACE_CLOSE }, p.Position, OnTalkAnswer));
        return true;
    }

    private void OnTalkAnswer(Player p, int answer)
    {
        BaseManager<TalkingWindowManager>.Instance.CloseWindowFor(p);
        if (answer == 0)
        {
            openUpgradeWindow(p);
        }
    }

    private void openUpgradeWindow(Player p)
    {
        BaseManager<UpgradeWindowManager>.Instance.OpenWindowFor(p, new UpgradeWindowManager.UpgradeConfig(myNPC.getLocalizedName(), WindowUpgrade.UpgradeType.Tailor, this, p.Position));
    }

}
