/**
 * List of all prefabs used in this biome. The Name should be a
 * CleanUpName of an existing prefab stored in this biomes prefab
 * folder.
 **/
[BiomePrefabList(EBiomes.Middleages)]
public static class Middleages
{

    /// <summary>
    /// Values are set explicitly and don't follow member order: CutTreeA comes first but takes 14,
    /// after Root0 at 13, while numbering starts at 1 with CutTreeB.
    /// </summary>
    public enum Prefabs
    {
        CutTreeA                                = 14,   // not 0: 0 means no object
        CutTreeB                                = 1,
        CutTreeC                                = 2,

        FlowerA                                 = 3,
        FlowerB                                 = 4,
        FlowerC                                 = 5,

        /// <summary>
        /// Mushroom entries take 6 to 12, continuing from the flowers at 3 to 5.
        /// </summary>
        MushChamBrownA                          = 6,
        MushChamWhiteA                          = 7,
        MushPfiffA                              = 8,
        MushPfiffB                              = 9,
        Mushroom_1                              = 10,
        Mushroom_2                              = 11,
        MushSteinA                              = 12,
        /// <summary>
        /// Value 15 is unused between Root0 and Tree_Birch1.
        /// </summary>
        Root0                                   = 13,
        /// <summary>
        /// Birch numbers don't follow their names: Tree_Birch1 is 16 and Tree_Birch0 is 19, with
        /// the firs at 17 and 18 between them.
        /// </summary>
        Tree_Birch1                             = 16,
        Tree_Fir0                               = 17,
        Tree_Fir1                               = 18,
        Tree_Birch0                             = 19,

        /// <summary>
        /// Stones take 20 to 22.
        /// </summary>
        BigStone1                               = 20,
        BigStone2                               = 21,
        BigStone3                               = 22,

        /// <summary>
        /// Tree_Birch2 and Tree_Birch3 take 23 and 24, after the stones.
        /// </summary>
        Tree_Birch2                             = 23,
        Tree_Birch3                             = 24,

        /// <summary>
        /// 25 to 29 stay unassigned; the GY_ plants and trees run from 30 to 38.
        /// </summary>
        GY_Plant_1                              = 30,
        GY_Plant_2                              = 31,
        GY_Plant_3                              = 32,
        GY_Plant_4                              = 33,

        GY_Tree_1                               = 34,
        GY_Tree_2                               = 35,
        GY_Tree_3                               = 36,
        GY_Tree_4                               = 37,
        /// <summary>
        /// This is the last decorative value; 39 to 99 are unassigned before the common entries.
        /// </summary>
        GY_Tree_5                               = 38,


        /**
         * Common prefabs 
         */
    
        BiomePassage0                           = 100,      //Teleport passage to another biome
        /// <summary>
        /// Entrances take 110 to 113 in a row, while Jungle uses 110 and 120 for other entrances,
        /// so these numbers only identify a prefab within this biome list.
        /// </summary>
        WellEntrance0                           = 110,      //Well - Simple dungeon entrance
        CaveEntrance0                           = 111,      //Forest basic dungeon entrance
        GY_DungeonEntrance0                     = 112,      //Graveyard basic dungeon entrance
        MA_DungeonEntrance0                     = 113,      //Middleages basic dungeon entrance
        /// <summary>
        /// This matches the Jungle list, where POI_Teleporter is also 150 and BiomePassage0 is 100.
        /// </summary>
        POI_Teleporter                          = 150,      //Teleporter
       
        /**
         * Middle Ages specific prefabs (POIs)
         */
    
        POI_Farm                                = 200,
        /// <summary>
        /// POI entries run from 200 to 231 with no gap, one value per member.
        /// </summary>
        POI_OrcVillage                          = 201,
        POI_Field_Corn                          = 202,
        POI_Field_Corn_Chest                    = 203,
        POI_Field_Wheat                         = 204,
        POI_Field_Harvested                     = 205,
        /// <summary>
        /// Graveyard decorations are not contiguous: they take 206 to 208 here and 224 for
        /// POI_GY_DecoSmall2b.
        /// </summary>
        POI_GY_DecoSmall0                       = 206,
        POI_GY_DecoSmall1a                      = 207,
        POI_GY_DecoSmall1b                      = 208,
        POI_Graveyard1                          = 209,
        POI_TravMerchBirch1                     = 210,
        POI_TravMerchBirch2                     = 211,
        POI_TravMerchPine1                      = 212,
        POI_TravMerchPine2                      = 213,
        POI_BanditCamp                          = 214,
        POI_BanditCamp_Birch                    = 215,
        POI_OrcCamp_1                           = 216,
        POI_OrcCamp_2                           = 217,
        POI_TravMerchSmall_1                    = 218,
        POI_TravMerchSmall_2                    = 219,
        POI_StartSpot                           = 220,
        POI_BanditTower                         = 221,
        POI_TravTailor1                         = 222,
        POI_TravTailor2                         = 223,
        POI_GY_DecoSmall2b                      = 224,
        POI_BrokenTree                          = 225,
        /// <summary>
        /// POI_Village is 226 here but 200 in Jungle, and POI_Lumberjack is 227 here but 213 there.
        /// </summary>
        POI_Village                             = 226,
        POI_Lumberjack                          = 227,
        POI_CuttedTree                          = 228,
        POI_CampLeather                         = 229,
        POI_Village2                            = 230,
        /// <summary>
        /// This is the highest value in the list; a new POI would take 232 unless a gap is reused.
        /// </summary>
        POI_KnightBase                          = 231
    }
}
