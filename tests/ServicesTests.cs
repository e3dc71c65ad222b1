/*
 * Exercises three services inside the booted harness: event delivery to a spawned mob through pre,
 * final and post listeners; savegame files written plain, compressed or keyed, both directly and
 * through the IO thread; and the language select field that switches and stores the UI language.
 * Each test calls Harness.Boot first and then reaches the managers through
 * BaseManager<T>.Instance, so it relies on that boot having set them up. Host.Player.RunFrames is
 * called wherever the code under test finishes on a later frame, as with spawning, async callbacks
 * or object destruction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        [Fact]
        public void EventHooksRunPreFinalAndPostAndACancelledEventStops()
        {
            Harness.Boot();
            EventManager events = BaseManager<EventManager>.Instance;
            Living target = BaseManager<MobDatabase>.Instance.SpawnMob("SlimeMA1", new Vector3(5f, 0f, 5f), 5, EMobStage.Normal, 1f, 0);
            // Lets the new mob run a couple of frames before its health stat is read and changed.
            Host.Player.RunFrames(2);
            float max = target.HealthStat.Value;
            // Leaves exactly 60 missing, so a heal of 100 shows the cap: the final listener
            // expects 60, and health ends back at max.
            target.HealthStat.CurrentValue = max - 60f;
            List<string> calls = new List<string>();
            // At the pre stage FinalRecover has not been computed yet, which is why the expected
            // entry is "pre 0" while the final listener sees 60.
            Action<WorldEntity, BaseEvent> pre = (we, be) => calls.Add("pre " + ((RecoverEvent)be).FinalRecover);
            events.addListener(target, EventManager.EConditionType.Pre, EventManager.EEventType.RecoverEvent, pre);
            events.addListener(target, EventManager.EConditionType.Final, EventManager.EEventType.RecoverEvent, (we, be) => calls.Add("final " + ((RecoverEvent)be).FinalRecover));
            events.addListener(target, EventManager.EConditionType.Post, EventManager.EEventType.RecoverEvent, (we, be) => calls.Add("post " + (we == target)));
            // Registered for a null entity; the expected call list shows it is not run for an
            // event received by target.
            events.addListener(null, EventManager.EConditionType.Pre, EventManager.EEventType.RecoverEvent, (we, be) => calls.Add("other target"));

            // Recovery is capped at what is missing.
            RecoverEvent heal = new RecoverEvent(EVitalType.Health, 100f, null, null);
            target.ReceiveEvent(heal);
            // Order matters here: pre, then final, then post, and the post listener gets the
            // target itself as its entity.
            Assert.Equal(new[] { "pre 0", "final 60", "post True" }, calls);
            Assert.Equal(max, target.HealthStat.CurrentValue);
            Assert.True(heal.IsUsed);
            Assert.Same(target, heal.Target);

            // A used event is not delivered again; one cancelled before the target handles it changes
            // nothing and reaches neither the final nor the post listeners.
            calls.Clear();
            target.ReceiveEvent(heal);
            Assert.Empty(calls);
            // A known value lets the cancelled heal and the blocked hit below be checked as
            // leaving health unchanged.
            target.HealthStat.CurrentValue = 40f;
            // Only the same delegate instance can be removed, which is why the first pre listener
            // was kept in a variable.
            events.remListener(target, EventManager.EConditionType.Pre, EventManager.EEventType.RecoverEvent, pre);
            // Cancels in the pre stage, before the target computes the recovery; the 10 points are
            // never applied.
            events.addListener(target, EventManager.EConditionType.Pre, EventManager.EEventType.RecoverEvent, (we, be) => { calls.Add("cancel"); be.setCancelled(BaseEvent.ECancelReason._Unknown); });
            target.ReceiveEvent(new RecoverEvent(EVitalType.Health, 10f, null, null));
            Assert.Equal(new[] { "cancel" }, calls);
            Assert.Equal(40f, target.HealthStat.CurrentValue);

            // A final listener can still stop the damage after the target computed it.
            calls.Clear();
            // Records FinalDamage (the full 15 here, as the assert expects) and then cancels, so
            // the 15 is never taken off the 40 health.
            events.addListener(target, EventManager.EConditionType.Final, EventManager.EEventType.DamageReceivedEvent, (we, be) => { calls.Add("final " + ((DamageEvent)be).FinalDamage); be.setCancelled(BaseEvent.ECancelReason.Damage_Blocked); });
            events.addListener(target, EventManager.EConditionType.Post, EventManager.EEventType.DamageReceivedEvent, (we, be) => calls.Add("post"));
            DamageEvent hit = new DamageEvent(15f, EDamageType.Physical, null, null);
            target.ReceiveEvent(hit);
            Assert.Equal(40f, target.HealthStat.CurrentValue);
            Assert.True(hit.IsCancelled);
            // Only the final entry is present: a cancel at the final stage keeps the post listener
            // from running.
            Assert.Equal(new[] { "final 15" }, calls);
        }

        /// <summary>
        /// Builds a new stream of 200 numbered lines for every call; the bytes are the same each
        /// time, so each load can be compared with one array.
        /// </summary>
        static MemoryStream Payload()
        {
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < 200; i++) ms.WriteToStream("savegame line " + i);
            return ms;
        }

        [Fact]
        public void SaveFilesArePlainCompressedOrEncryptedAndNeedTheirKey()
        {
            Harness.Boot();
            SGDataManager data = BaseManager<SGDataManager>.Instance;
            byte[] payload = Payload().ToArray();
            string dir = Application.persistentDataPath;

            // The three files differ only in the compress flag and the key: none, compressed, and
            // compressed with the key 4711.
            data.SaveSavegameData("Worlds/w/plain.dat", false, null, Payload());
            data.SaveSavegameData("Worlds/w/packed.dat", true, null, Payload());
            data.SaveSavegameData("Worlds/w/secret.dat", true, 4711, Payload());
            byte[] plain = File.ReadAllBytes(Path.Combine(dir, "Worlds/w/plain.dat")), packed = File.ReadAllBytes(Path.Combine(dir, "Worlds/w/packed.dat"));
            // The plain file starts with these six bytes, and the payload follows unchanged after
            // a 14-byte header.
            Assert.Equal(new byte[] { (byte)'S', (byte)'N', (byte)'X', 0, 0, 0 }, plain[..6]);
            Assert.Equal(payload, plain[14..]);
            // Across the three files, byte 4 follows the compress flag and byte 5 is set only when
            // a key was given.
            Assert.Equal(new byte[] { 1, 0 }, packed[4..6]);
            // The repeated text compresses to under a quarter of the plain size.
            Assert.True(packed.Length < plain.Length / 4);
            byte[] secret = File.ReadAllBytes(Path.Combine(dir, "Worlds/w/secret.dat"));
            Assert.Equal(new byte[] { 1, 1 }, secret[4..6]);
            // With a key, none of the line text can be found in the file bytes.
            Assert.DoesNotContain("savegame line", Encoding.UTF8.GetString(secret));

            Assert.Equal(payload, data.LoadSavegameData("Worlds/w/plain.dat", null).ToArray());
            Assert.Equal(payload, data.LoadSavegameData("Worlds/w/packed.dat", null).ToArray());
            // Saved with the number 4711 and opened with the string "4711"; the test expects both
            // forms of the key to match.
            Assert.Equal(payload, data.LoadSavegameData("Worlds/w/secret.dat", "4711").ToArray());
            // A keyed file loaded without a key gives null, just as a missing file does.
            Assert.Null(data.LoadSavegameData("Worlds/w/secret.dat", null));
            Assert.Null(data.LoadSavegameData("Worlds/w/missing.dat", null));
            // A wrong key fails the padding check, except by chance (about 1 in 256) on plain data.
            data.SaveSavegameData("Worlds/w/secret2.dat", false, "right", Payload());
            MemoryStream wrong = data.LoadSavegameData("Worlds/w/secret2.dat", "wrong");
            Assert.True(wrong == null || !wrong.ToArray().SequenceEqual(payload));

            // Async: the IO thread writes, reads, and the callbacks come in a frame on the main thread.
            data.SaveSavegameDataAsync("Worlds/w/async.dat", true, 99, Payload());
            Stopwatch clock = Stopwatch.StartNew();
            while (!data.HasSavegameData("Worlds/w/async.dat") && clock.ElapsedMilliseconds < 3000) System.Threading.Thread.Sleep(5);
            List<string> done = new List<string>();
            MemoryStream loaded = null;
            // Returns true when the read is queued; the callback gets the file name, the stream,
            // the caller's extra object and whether it was the first listener.
            Assert.True(data.LoadSavegameDataAsync("Worlds/w/async.dat", 99, (file, ms, extra, first) => { loaded = ms; done.Add(file + " " + extra + " " + first); }, "a"));
            Assert.True(data.LoadSavegameDataAsync("Worlds/w/async.dat", 99, (file, ms, extra, first) => done.Add(file + " " + extra + " " + first), "b"));
            // A missing file is refused at once and its callback is never queued, which is why two
            // callbacks are awaited below.
            Assert.False(data.LoadSavegameDataAsync("Worlds/w/missing.dat", 99, (file, ms, extra, first) => done.Add("missing"), null));
            // Callbacks are handed over on the main thread, so frames must run while waiting.
            while (done.Count < 2 && clock.ElapsedMilliseconds < 3000) { System.Threading.Thread.Sleep(5); Host.Player.RunFrames(1); }
            // The second caller joins the first read if the IO thread has not taken it yet (then it is not the first listener).
            Assert.Equal("Worlds/w/async.dat a True", done[0]);
            Assert.StartsWith("Worlds/w/async.dat b ", done[1]);
            Assert.Equal(payload, loaded.ToArray());

            // Without overwrite the move does not replace the existing plain.dat, and the source
            // stays in place.
            data.MoveSavegameData("Worlds/w/async.dat", "Worlds/w/plain.dat", false);
            Assert.True(data.HasSavegameData("Worlds/w/async.dat"));
            data.MoveSavegameData("Worlds/w/async.dat", "Worlds/w/plain.dat", true);
            Assert.False(data.HasSavegameData("Worlds/w/async.dat"));
            // plain.dat now holds the moved async file, so it needs that file's key, 99.
            Assert.Equal(payload, data.LoadSavegameData("Worlds/w/plain.dat", "99").ToArray());
            data.DeleteSavegameData("Worlds/w/plain.dat");
            Assert.False(data.HasSavegameData("Worlds/w/plain.dat"));
        }

        [Fact]
        public void LanguageSelectFieldSwitchesTheLanguageAndKeepsIt()
        {
            Harness.Boot();
            // The field and its two options exist before UISettingsLanguageSelect is added, and
            // the very next assert expects English already selected.
            GameObject go = new GameObject("LanguageSelect");
            UISelectField field = go.AddComponent<UISelectField>();
            field.options.AddRange(new[] { "English", "Deutsch" });
            go.AddComponent<UISettingsLanguageSelect>();
            Assert.Equal("English", field.value);
            Assert.Equal("Yes", UIManager.GetLngInterface("Yes"));

            field.SelectOptionByIndex(1);
            Assert.Equal(SGLocalizationManager.ELanguages.DE, BaseManager<SGLocalizationManager>.Instance.CurrentLanguage);
            Assert.Equal("Ja", UIManager.GetLngInterface("Yes"));
            // Under DE, CUtils.Format writes 1.5 with a decimal comma.
            Assert.Equal("1,5", CUtils.Format("{0}", 1.5f));
            Assert.Equal(1, PlayerPrefs.GetInt("Language"));
            // The choice is kept both in PlayerPrefs and as an int entry in playerprefs.txt under
            // the data path.
            Assert.Contains("Language=int:1", File.ReadAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt")));

            // The next start reads the language back; a destroyed field no longer switches it.
            SGLocalizationManager.createInstance();
            Assert.Equal(SGLocalizationManager.ELanguages.DE, BaseManager<SGLocalizationManager>.Instance.CurrentLanguage);
            UnityEngine.Object.Destroy(go);
            // Destroy takes effect only after a frame, so the selection after it must no longer
            // reach the manager.
            Host.Player.RunFrames(1);
            field.SelectOptionByIndex(0);
            Assert.Equal(SGLocalizationManager.ELanguages.DE, BaseManager<SGLocalizationManager>.Instance.CurrentLanguage);
        }
    }
}
