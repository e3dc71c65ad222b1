// Plain slips of the first commit (issue 27), each shown where no job test reaches it; grouped by area.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SlipTests
    {
        static void Boot() { Harness.Boot(); GameVars.Session.IsIngame = false; }

        static Mob Spawn(string id, Vector3 at) => MobDatabase.Instance.SpawnMob(id, at, 1, EMobStage.Normal, 1f, 0);

        // World: a region id gives back its biome's coordinates on every side of the start biome.
        [Fact]
        public void RegionIdsDecodeToTheirBiomeOnEverySide()
        {
            foreach (var (x, y) in new[] { (3, 2), (1, -1), (-1, 1), (-2, -3), (0, 0) })
            {
                TalDoriaWorldGen.retrieveCoordFromRegionID(TalDoriaWorldGen.calcRegionID(x, y), out int dx, out int dy);
                Assert.Equal((x, y), (dx, dy));
            }
        }

    }
}
