/*
 * Checks three of the game's own building blocks in isolation: the stream helpers, the stat
 * collection and the object factories. The stream helpers must read every supported type back in
 * the order it was written. The stat collection combines modifiers, links and formulas and raises
 * change events. The factories map names and numeric IDs to new objects. The stream check writes
 * everything first and reads it all back from position 0, so any reader that consumes a different
 * size than its writer shifts every later value. The stat check works on one collection whose
 * stats are linked, so each assert depends on the modifiers added before it.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OwnClassesTests
    {
        [Fact]
        public void EveryWrittenTypeReadsBackFromTheStream()
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteToStream((byte)200); ms.WriteToStream(true); ms.WriteToStream((short)-12345); ms.WriteToStream((ushort)65000);
            ms.WriteToStream(-123456789); ms.WriteToStream(4000000000u); ms.WriteToStream(-9000000000L); ms.WriteToStream(18000000000000000000UL);
            // A null string and a null array read back as null, while the empty string inside the
            // array stays empty, so null has a marker of its own.
            ms.WriteToStream(3.25f); ms.WriteToStream("Grüße|x"); ms.WriteToStream((string)null); ms.WriteToStream(new byte[] { 1, 2, 3 });
            // With an offset of 1 and a count of 2 only the bytes 8 and 7 are written, with no
            // length before them. They are read back as two single bytes.
            ms.WriteToStream((byte[])null); ms.WriteToStream(new byte[] { 9, 8, 7, 6 }, 1, 2);
            ms.WriteToStream(new[] { "a", "", "ccc" }); ms.WriteToStream(new ushort[] { 1, 65535 });
            ms.WriteToStream(new Vector2(1.5f, -2f)); ms.WriteToStream(new Vector3(1f, 2f, -3.5f)); ms.WriteToStream(new Rect(1f, 2f, 30f, 40f));
            // The Index is read back as three ints in the order X, Y, Z.
            ms.WriteToStream(new Index2D(-4, 7)); CUtils.WriteToStream(ms, new Uniblocks.Index(3, -2, 9));
            // With false the alpha is not stored: the 0.2 written comes back as 1.
            ms.WriteToStream(new Color(0.1f, 0.2f, 0.3f, 0.4f), true); ms.WriteToStream(new Color(0.5f, 0.6f, 0.7f, 0.2f), false);
            long end = ms.Position;

            ms.Position = 0;
            Assert.Equal(200, ms.ReadFromStreamByte()); Assert.True(ms.ReadFromStreamBool()); Assert.Equal(-12345, ms.ReadFromStreamShort());
            Assert.Equal(65000, ms.ReadFromStreamUShort()); Assert.Equal(-123456789, ms.ReadFromStreamInt()); Assert.Equal(4000000000u, ms.ReadFromStreamUInt());
            Assert.Equal(-9000000000L, ms.ReadFromStreamLong()); Assert.Equal(18000000000000000000UL, ms.ReadFromStreamULong());
            Assert.Equal(3.25f, ms.ReadFromStreamFloat()); Assert.Equal("Grüße|x", ms.ReadFromStreamString()); Assert.Null(ms.ReadFromStreamString());
            Assert.Equal(new byte[] { 1, 2, 3 }, ms.ReadFromStreamByteArray()); Assert.Null(ms.ReadFromStreamByteArray());
            Assert.Equal(8, ms.ReadFromStreamByte()); Assert.Equal(7, ms.ReadFromStreamByte());
            Assert.Equal(new[] { "a", "", "ccc" }, ms.ReadFromStreamStringArray()); Assert.Equal(new ushort[] { 1, 65535 }, ms.ReadFromStreamUShortArray());
            Assert.Equal(new Vector2(1.5f, -2f), ms.ReadFromStreamVector2()); Assert.Equal(new Vector3(1f, 2f, -3.5f), ms.ReadFromStreamVector3());
            Assert.Equal(new Rect(1f, 2f, 30f, 40f), ms.ReadFromStreamRect()); Assert.Equal(new Index2D(-4, 7), ms.ReadFromStreamIndex2D());
            Assert.Equal(new[] { 3, -2, 9 }, new[] { ms.ReadFromStreamInt(), ms.ReadFromStreamInt(), ms.ReadFromStreamInt() });
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), ms.ReadFromStreamColor(true));
            Assert.Equal(new Color(0.5f, 0.6f, 0.7f, 1f), ms.ReadFromStreamColor(false));
            Assert.Equal(end, ms.Position);
            // One more read past the end throws instead of returning a default value.
            Assert.Throws<EndOfStreamException>(() => ms.ReadFromStreamInt());

            // CopyStream with a length copies exactly that much from the position on.
            ms.Position = 1;
            MemoryStream part = new MemoryStream();
            // The 3-byte buffer is smaller than the 5 bytes asked for, so the copy runs in several
            // chunks and must still stop at exactly 5.
            CUtils.CopyStream(ms, part, new byte[3], 5);
            // The range [1..6] selects the five bytes at indices 1 to 5.
            Assert.Equal(ms.ToArray()[1..6], part.ToArray());
        }

        [Fact]
        public void ModifiersAndLinksChangeStatsAndRaiseTheirEvents()
        {
            PlayerStatCollection stats = new PlayerStatCollection();
            ModifiableStat constitution = stats.getStat<ModifiableStat>(EStatType.Constitution);
            ModifiableStat strength = stats.getStat<ModifiableStat>(EStatType.Strength);
            VitalStat health = stats.getStat<VitalStat>(EStatType.Life);
            FormulaStat melee = stats.getStat<FormulaStat>(EStatType.DamageMelee);
            int maxChanges = 0, currentChanges = 0;
            health.OnValueChange += (s, e) => maxChanges++;
            health.OnCurrentValueChange += (s, e) => currentChanges++;
            health.SetValueCurrentToMax();
            Assert.Equal(100f, health.CurrentValue);
            // Raising the current value to the base maximum of 100 fires exactly one current-value
            // event.
            Assert.Equal(1, currentChanges);

            // Constitution links to health two to one.
            StatModifierBaseAdd con = new StatModifierBaseAdd(10f);
            constitution.addModifier(con, true);
            Assert.Equal(120f, health.Value);
            // The link may fire more than once, so only "at least one" is asserted.
            Assert.True(maxChanges >= 1);
            // Raising the maximum leaves the current value at 100, so it is no longer at max.
            Assert.Equal(100f, health.CurrentValue);
            Assert.False(health.isMax);

            // Base adds, then total percent, then total adds: (120 + 10) * 1.5 + 20.
            health.addModifier(new StatModifierTotalAdd(20f), false);
            health.addModifier(new StatModifierTotalPercent(1.5f), false);
            health.addModifier(new StatModifierBaseAdd(10f), true);
            Assert.Equal(215f, health.Value);

            // Of two non-stacking modifiers of one order only the higher counts; a change of its value
            // goes through the link and the formula.
            StatModifierBaseAdd low = new StatModifierBaseAdd(5f, false), high = new StatModifierBaseAdd(8f, false);
            strength.addModifier(low, true);
            strength.addModifier(high, true);
            // Both modifiers are non-stacking, so 5 is ignored and only 8 counts.
            Assert.Equal(8f, strength.Value);
            // The three checked points, at strength 8, 25 and 5, fit 1 + strength / 100.
            Assert.Equal(1.08f, melee.Value, 4);
            // Changing the modifier's Value after it was added updates strength and melee without
            // adding it again.
            high.Value = 25f;
            Assert.Equal(1.25f, melee.Value, 4);
            // Removing the higher modifier lets the lower one, 5, count again.
            strength.removeModifier(high, true);
            Assert.Equal(1.05f, melee.Value, 4);

            // A lower maximum pulls the current value down unless the vitals are frozen.
            health.SetValueCurrentToMax();
            stats.FreezeVitalStats();
            con.Value = 0f;
            // Frozen, the current value stays at 215 even though con at 0 lowers the maximum.
            Assert.Equal(215f, health.CurrentValue);
            stats.UnfreezeVitalStats();
            constitution.removeModifier(con, true);
            // With con at 0 the formula gives (100 + 10) × 1.5 + 20 = 185. After both steps the
            // current value is pulled down to that.
            Assert.Equal(185f, health.Value);
            Assert.Equal(185f, health.CurrentValue);
            health.CurrentValue = -5f;
            // A negative current value counts as zero.
            Assert.True(health.isZero);
        }

        [Fact]
        public void FactoriesFindTheirObjectsByNameAndByID()
        {
            Harness.Boot();

            BaseBuff stat = BuffFactory.Instance.createObject("Stat");
            Assert.IsType<StatBuff>(stat);
            // "Stat" maps to ID 6. Asking by that ID gives the same type but a separate instance.
            Assert.Equal(6, stat.ID);
            BaseBuff byId = BuffFactory.Instance.createObject(6);
            Assert.IsType<StatBuff>(byId);
            Assert.NotSame(stat, byId);
            BaseBuff burning = BuffFactory.Instance.createObject(4);
            Assert.IsAssignableFrom<DOTDebuff>(burning);
            Assert.Equal("Burning", burning.Name);
            // An unknown ID or name gives null rather than throwing.
            Assert.Null(BuffFactory.Instance.createObject(99));
            Assert.Null(BuffFactory.Instance.createObject("Nothing"));

            Assert.IsType<SlimeBrain>(BrainFactory.Instance.createObject("Slime"));
            Assert.IsType<DefaultAIRangeBrain>(BrainFactory.Instance.createObject("DefaultRange"));
            Assert.Null(BrainFactory.Instance.createObject(0));
            Assert.IsType<EvadeCommand>(CommandFactory.Instance.createObject("Evade"));
            Assert.IsType<AttackCommand>(CommandFactory.Instance.createObject("BaseAttack"));
            // Reached through the generic base's Instance instead of the derived type's.
            Assert.IsType<NPCMasterSmithType>(BaseFactory<NPCTypeFactory, NPCBaseType>.Instance.createObject("MasterSmith"));
            Assert.Null(NPCTypeFactory.Instance.createObject("Vault"));
        }
    }
}
