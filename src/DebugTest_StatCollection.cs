/*
 * Logs how a life stat linked to constitution reacts to equipment changes. CaseA applies an empty
 * equipment container's modifiers to a TestStatCollection first. It then equips a +10 constitution
 * chest piece, refills life, empties the chest slot and equips a +15 piece, logging the values
 * after each step. CaseB equips before applying the modifiers and is not called from Start.
 */
using UnityEngine;

public class DebugTest_StatCollection : MonoBehaviour
{
    private VitalStat life;
    private ModifiableStat cons;

    private void Start()
    {
        CaseA();
    }

    private void CaseA()
    {
        StatCollection sc = new TestStatCollection();

        life = sc.getStat<VitalStat>(EStatType.Life);
        cons = sc.getStat<ModifiableStat>(EStatType.Constitution);

        WriteData("start");

        life.SetValueCurrentToMax();

        WriteData("set to max");

        ItemEquipmentContainer itemContainer = new ItemEquipmentContainer();
        itemContainer.ModifierGroup.ApplyModifier(sc);

        WriteData("AppliedModifier");

        ItemEquipment eq1 = new ItemEquipment(string.Empty, 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Chest);
        ItemEquipment eq2 = new ItemEquipment(string.Empty, 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Chest);

        eq1.AddStat(new ItemStat(EStatType.Constitution, 10f));
        eq2.AddStat(new ItemStat(EStatType.Constitution, 15f));

        itemContainer.addEquipment(eq1);

        WriteData("added Equipment");

        life.SetValueCurrentToMax();

        WriteData("waited for max life");

        // Uses eq2's slot, which is the chest slot eq1 occupies, so this takes eq1 off before eq2
        // goes on.
        itemContainer.remEquipment(eq2.Slot, true);

        WriteData("start swapping");

        itemContainer.addEquipment(eq2);

        WriteData("swapping finished");

        WriteData("end");
    }

    private void CaseB()
    {
        StatCollection sc = new TestStatCollection();

        life = sc.getStat<VitalStat>(EStatType.Life);
        cons = sc.getStat<ModifiableStat>(EStatType.Constitution);

        WriteData("start");

        ItemEquipmentContainer itemContainer = new ItemEquipmentContainer();

        ItemEquipment eq1 = new ItemEquipment(string.Empty, 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Chest);
        eq1.AddStat(new ItemStat(EStatType.Constitution, 10f));

        itemContainer.addEquipment(eq1);

        itemContainer.ModifierGroup.ApplyModifier(sc);

        WriteData("AppliedModifier");

        life.SetValueCurrentToMax();

        WriteData("set to max");

        WriteData("end");
    }

    private void WriteData(string id)
    {
        Debug.LogWarning("< " + id + " >");

        // Logged as current/total(base;linked;modified) so each contribution to life can be seen.
        Debug.Log("Life: " + life.CurrentValue + "/" + life.Value + "(" + life.BaseValue + ";" + life.LinkedValue + ";" + life.ModifiedValue+")");
        Debug.Log("Constitution: " + cons.Value + "(" + cons.BaseValue + ";" + cons.ModifiedValue + ")");
    }
}

/// <summary>
/// Minimal stat collection for these tests: a Constitution stat and a Life vital stat with base 10,
/// linked to Constitution.
/// </summary>
public class TestStatCollection : StatCollection
{
    protected ModifiableStat Constitution;

    protected VitalStat Health;

    protected override void initStats()
    {
        Constitution = createStat<ModifiableStat>(EStatType.Constitution);

        Health = new VitalStat();
        Health = createStat<VitalStat>(EStatType.Life);

        Health.BaseValue = 10f;
        // The linker takes Constitution with factor 2f; its contribution shows up as LinkedValue
        // in WriteData.
        Health.addLinker(new StatLinkerBasic(Constitution, 2f));
    }
}
