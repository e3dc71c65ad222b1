/*
 * Writes a localized label for the player's current area: the biome outdoors or the dungeon
 * indoors, with its difficulty range and area type. It refreshes on each area change event and
 * once at init.
 */
using System;

public class UIGetCurrentAreaLabel : UIAutoFillText {

    public string LanguageKey;

    public override void OnInit() {
        myPlayer.OnAreaChanged += OnAreaChanged;

        OnAreaChanged(myPlayer, null);

    }

    public override void OnDeinit() {
        myPlayer.OnAreaChanged -= OnAreaChanged;

    }

    public void OnAreaChanged(object sender, EventArgs args) {
        Player p = sender as Player;
        if (p == null) {
            return;
        }

        ICalledArea area;

        // Biome coordinates come from the main player's biome even when the area shown is a
        // dungeon.
        WorldBiomeBase biome = TalDoriaWorldGen.getMainPlayerBiome();

        string areaType;

        if (!p.IsInterior) {
            area = TalDoriaWorldGen.getMainPlayerBiome();
            areaType = UIManager.GetLngInterface("AreaType.Biome");
        } else {
            area = BaseManager<DungeonManager>.Instance.getDungeon(p.DungeonID);
            areaType = UIManager.GetLngInterface("AreaType.Dungeon");
        }

        // When no area is found, the previous text stays.
        if (area != null) {

            string difficulty = area.MaxAreaDifficulty.ToString();

            // Different bounds show as a range, so 3 and 5 give "3 - 5", while equal bounds show
            // one number.
            if (area.MaxAreaDifficulty != area.MinAreaDifficulty) {
                difficulty = area.MinAreaDifficulty + " - " + area.MaxAreaDifficulty;
            }

            // The format arguments, in order, are the area name, difficulty, area type, biome X
            // and biome Y.
            myText.text = CUtils.Format(UIManager.GetLngInterface(LanguageKey), UIManager.GetLngInterface(area.AreaNameKey), difficulty, areaType, biome.BiomeCoord.X, biome.BiomeCoord.Y);
        }
    }

}
