using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class DungeonTests
    {
        static byte[] Layout(DungeonGeneratorBase dungeon)
        {
            var ms = new MemoryStream();
            dungeon.SerializeMP(ms);
            return ms.ToArray();
        }

        [Fact]
        public void BiomePlacesDungeonsWhoseLayoutFollowsTheSeedAndSurvivesSaveAndSend()
        {
            Harness.Boot();
            TalDoriaWorldGen.Init();
            TalDoriaWorldGen.WorldSeed = 1234;
            var biome = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            string[] ids = biome.getDungeonIDList();
            Assert.NotEmpty(ids);
            Assert.All(ids, id => Assert.StartsWith("3_4_", id));
            DungeonGeneratorBase dungeon = biome.tryGetDungeon(ids[0]);
            dungeon.DoGeneration();
            byte[] layout = Layout(dungeon);

            // The same world seed makes the same biome, the same dungeons and the same layout.
            var again = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            Assert.Equal(ids, again.getDungeonIDList());
            DungeonGeneratorBase twin = again.tryGetDungeon(ids[0]);
            twin.DoGeneration();
            Assert.Equal(layout, Layout(twin));

            // Saved with the biome and read back: regenerated from the seed to the same layout.
            var save = new MemoryStream();
            biome.Serialize(save);
            save.Position = 0;
            var loaded = new WorldBiomeMiddleagesFarm(save);
            DungeonGeneratorBase read = loaded.tryGetDungeon(ids[0]);
            read.DoGeneration();
            Assert.Equal(layout, Layout(read));

            // Sent to a client and read back there: the same layout without generating.
            var sent = new MemoryStream(layout);
            var client = (DungeonGeneratorBase)System.Activator.CreateInstance(dungeon.GetType(), sent, true);
            Assert.Equal(layout, Layout(client));

            // Another world seed, another layout.
            TalDoriaWorldGen.WorldSeed = 999;
            var other = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            DungeonGeneratorBase otherDungeon = other.tryGetDungeon(other.getDungeonIDList()[0]);
            otherDungeon.DoGeneration();
            Assert.NotEqual(layout, Layout(otherDungeon));
        }
    }
}
