using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The world's content as a player meets it: DevPlayer travels with the developer chat commands and uses the interact key.</summary>
    public class PoiTests
    {
        /// <summary>Goes to the POI of that name in the nearest biome that has one (the n-th such biome): /tpb to the biome,
        /// /biome tppoi to the POI, frames until it has loaded; returns the biome.</summary>
        internal static WorldBiomeBase Visit(global::Player p, string poi, int n = 0)
        {
            WorldBiomeBase biome = Enumerable.Range(0, 49).Select(i => TalDoriaWorldGen.getBiomeAt((short)(i / 7 - 3), (short)(i % 7 - 3)))
                .OrderBy(b => Math.Abs(b.BiomeCoord.X) + Math.Abs(b.BiomeCoord.Y)).Where(b => Id(b, poi) > 0).Skip(n).First();
            Travel(p, "/tpb " + biome.BiomeCoord.X + " " + biome.BiomeCoord.Y);
            Travel(p, "/biome tppoi " + (Id(biome, poi) - 200));
            Floor(p);
            return biome;
        }

        static int Id(WorldBiomeBase b, string poi) =>
            Enum.TryParse(b.BiomeType == EBiomes.Middleages ? typeof(Middleages.Prefabs) : typeof(Jungle.Prefabs), poi, out object id)
            && b.HugeObjectsDefinitions.Any(h => h.ObjectID == Convert.ToInt32(id)) ? Convert.ToInt32(id) : 0;

        /// <summary>Types a teleport command and lets the frames pass until the player has arrived and the place has loaded.</summary>
        internal static void Travel(global::Player p, string command)
        {
            ChatTests.Say(command);
            Host.Player.RunFrames(5);
            for (int i = 0; i < 900 && p.IsFreezed; i++) { Host.Player.Frame(); if (p.TutorialMode) TutorialTests.CloseDialogs(); }
            Host.Player.RunFrames(10);
        }

        /// <summary>The terrain has no colliders here: a floor keeps the player where it arrived.</summary>
        internal static void Floor(global::Player p)
        {
            GameObject floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("World") };
            floor.transform.position = p.Position - new Vector3(0, 0.5f, 0);
            floor.AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);
        }

        internal static void Use() => Host.Player.RunFrames(Host.Player.Execute("key F") + 6);
    }
}
