using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The world's content as a player meets it: DevPlayer travels with the developer chat commands and uses the interact key.</summary>
    public class PoiTests
    {
        /// <summary>Goes to the POI of that name in the nearest biome that has one (the n-th such biome): /tpb to the biome,
        /// /biome tppoi to the POI, frames until it has loaded; returns the biome (null, staying, when there is none).</summary>
        internal static WorldBiomeBase Visit(global::Player p, string poi, int n = 0)
        {
            WorldBiomeBase biome = Enumerable.Range(0, 49).Select(i => TalDoriaWorldGen.getBiomeAt((short)(i / 7 - 3), (short)(i % 7 - 3)))
                .OrderBy(b => Math.Abs(b.BiomeCoord.X) + Math.Abs(b.BiomeCoord.Y)).Where(b => Id(b, poi) > 0).Skip(n).FirstOrDefault();
            if (biome == null) return null;
            Travel(p, "/tpb " + biome.BiomeCoord.X + " " + biome.BiomeCoord.Y);
            Travel(p, "/biome tppoi " + (Id(biome, poi) - 200));
            return biome;
        }

        static int Id(WorldBiomeBase b, string poi) =>
            Enum.TryParse(b.BiomeType == EBiomes.Middleages ? typeof(Middleages.Prefabs) : typeof(Jungle.Prefabs), poi, out object id)
            && b.HugeObjectsDefinitions.Any(h => h.ObjectID == Convert.ToInt32(id)) ? Convert.ToInt32(id) : 0;

        /// <summary>Types a teleport command and lets the frames pass until the player has arrived and the place has loaded.</summary>
        internal static void Travel(global::Player p, string command)
        {
            ChatTests.Say(command);
            for (int i = 0; i < 900 && p.IsFreezed; i++) { Host.Player.Frame(); if (p.TutorialMode) TutorialTests.CloseDialogs(); }
            Host.Player.RunFrames(10);
        }

        internal static void Use() => Host.Player.RunFrames(Host.Player.Execute("key F") + 6);

        /// <summary>Walks with the movement keys (W/S/A/D go along the camera) until it stands within 1.5 m of the point.</summary>
        static void WalkTo(global::Player p, Vector3 to)
        {
            for (int i = 0; i < 60 && Vector3.Distance(new Vector3(to.x, 0f, to.z), new Vector3(p.Position.x, 0f, p.Position.z)) > 1.5f; i++)
            {
                Transform cam = CameraController.Instance.transform;
                float f = Vector3.Dot(to - p.Position, cam.forward), r = Vector3.Dot(to - p.Position, cam.right);
                Harness.Typed("hold " + (Math.Abs(f) > Math.Abs(r) ? (f > 0 ? "W" : "S") : (r > 0 ? "D" : "A")) + " 3");
            }
            Host.Player.RunFrames(30);
        }

        [Fact]
        public void TheLeatherCampsStationCraftsItsRecipesOnlyBesideIt()
        {
            global::Player p = CombatTests.Ready(Harness.HostGame("DevPlayer"));
            ChatTests.Say("/pl level DevPlayer 5");
            TutorialTests.CloseDialogs();
            ChatTests.Say("/item create Leather0Scrap 3");
            Visit(p, "POI_CampLeather");
            WorldObject station = UnityEngine.Object.FindObjectsOfType<WorldObject>().Single(o => o.CraftingTable == ECraftingTable.LeatherworkingStation);
            WalkTo(p, station.Position);
            // The crafting window's tab of the generic recipes, the leatherwork's first one: two scraps make a section.
            Harness.Typed("click BtnCrafting", "click SortingButton(Clone)");
            UICraftingCategory leather = UnityEngine.Object.FindObjectsOfType<UICraftingCategory>().Single(c => c.CategoryName.text == UIManager.GetLngInterface("CraftingWindow.Category.Leatherwork"));
            string entry = PointerTests.Typed(leather.ContentParent.GetChild(0).GetComponent<UIInterfaceEntry>().UpgradeSlot.gameObject);
            Harness.Typed("click " + entry);
            Assert.Equal("Leather0Section", WindowCrafting.Instance.ActiveRecipe.ID);
            uint xp = p.CurrentXP;
            Harness.Typed("click BtnCraft", "wait " + (int)(1.6f / PlayerLoopRunner.FrameTime));
            Assert.Equal((1, 1), (p.Backpack.CountItem("Leather0Section"), p.Backpack.CountItem("Leather0Scrap")));
            Assert.True(p.CurrentXP > xp);
            // With the scraps for another, a few steps on past the station the recipe's button is off.
            ChatTests.Say("/item create Leather0Scrap 1");
            WalkTo(p, station.Position + (station.Position - p.Position).normalized * 7f);
            Harness.Typed("click " + entry);
            Assert.False(WindowCrafting.Instance.GOBtnCraft.interactable);
        }

        [Fact]
        public void TheStartChestStandsBesideTheNewPlayerAndOpensWithItsLoot()
        {
            // A saved world (its seed) where the ground at the chest's place lies a step above the start spot.
            Harness.Boot();
            string world = Path.Combine(Application.persistentDataPath, "Worlds", Harness.AddCharacter("DevPlayer").getID(false));
            Directory.CreateDirectory(world);
            File.WriteAllText(Path.Combine(world, "seed"), "101");
            Host.Player.Execute("click BtnPlay");
            global::Player p = Harness.RunUntilIngame();
            WorldChest chest = UnityEngine.Object.FindObjectsOfType<WorldChest>().OrderBy(c => Vector3.Distance(c.Position, p.Position)).First();
            Assert.InRange(Vector3.Distance(chest.Position, p.Position), 0f, 3f);
            // Back on the start spot, facing the chest, the weapon swings until it opens.
            Travel(p, "/biome tppoi 20");
            bool opened = false;
            Vector3 at = chest.Position;
            chest.OnOpened += (s, e) => opened = true;
            for (int i = 0; i < 12 && !opened; i++)
            {
                Host.Player.RunFrames(Host.Player.Execute("hold Mouse0 10") + 30);
            }
            Assert.True(opened);
            // Its loot: apples, potatoes and gold dropped beside it (gold that falls within the player's reach is taken at once).
            bool Dropped(string loot) => UnityEngine.Object.FindObjectsOfType<WorldDrop>().Any(d => d.name.Contains("/" + loot) && Vector3.Distance(d.transform.position, at) < 3f);
            Assert.True(Dropped("Apple") && Dropped("Potato") && (Dropped("Gold") || p.Gold > 0));
        }
    }
}
