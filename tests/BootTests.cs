/*
 * Two xUnit tests check start-up through the Harness. After Harness.Boot, every type marked with
 * the Manager attribute must have a non-null static _instance on its base class, and loading must
 * be finished. Exactly four Factory-marked types must each hold a non-empty name map, the MainMenu
 * scene must be loaded, and the startup object must hold a ManagerUpdater in place of its
 * StartupScript. The second test advances frames through Host.Player to check that a one-second
 * timed call fires once, neither early nor again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void BootCreatesManagersAndFactoriesAndLoadsMainMenu()
        {
            GameObject startup = Harness.Boot();

            // Reflection over the game assembly finds the managers by attribute, so a newly marked
            // manager is checked without changing this test.
            var managers = Harness.Game.GetTypes().Where(t => t.IsDefined(typeof(Manager), false)).ToList();
            Assert.NotEmpty(managers);
            foreach (Type t in managers)
                Assert.NotNull(Harness.StaticField(t.BaseType, "_instance"));
            Assert.True(MainManager.loadingFinished());

            var factories = Harness.Game.GetTypes().Where(t => t.IsDefined(typeof(Factory), false)).ToList();
            Assert.Equal(4, factories.Count);
            foreach (Type t in factories)
            {
                object factory = Harness.StaticField(t.BaseType, "_instance");
                Assert.NotNull(factory);
                // m_byName is a private instance field on the factory's base type. It is read as a
                // non-generic IDictionary, so its key and value types need not be known here.
                var byName = (System.Collections.IDictionary)t.BaseType.GetField("m_byName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(factory);
                Assert.NotEmpty(byName.Keys.Cast<object>());
            }

            Assert.True(SceneManager.GetSceneByName("MainMenu").isLoaded);
            Assert.Null(startup.GetComponent<StartupScript>());
            Assert.NotNull(startup.GetComponent<ManagerUpdater>());
        }

        [Fact]
        public void TimedCallFiresAfterItsDelayAndNotBefore()
        {
            Harness.Boot();
            int calls = 0;
            BaseManager<SGTimeManager>.Instance.addTimedCall(() => calls++, 1f, false);
            // The frames add up to 0.9 s, with the count truncated, so the clock stays under the 1
            // s delay. The next run adds 0.2 s plus one frame, which carries it past 1 s.
            Host.Player.RunFrames((int)(0.9f / PlayerLoopRunner.FrameTime));
            Assert.Equal(0, calls);
            Host.Player.RunFrames((int)(0.2f / PlayerLoopRunner.FrameTime) + 1);
            Assert.Equal(1, calls);
            // A further 60 frames must not raise the count, so the call fires only once.
            Host.Player.RunFrames(60);
            Assert.Equal(1, calls);
        }
    }
}
