/**
 * List of all prefabs used in this biome. The Name should be a
 * CleanUpName of an existing prefab stored in this biomes prefab
 * folder.
 **/
[BiomePrefabList(EBiomes.Jungle)]
public static class Jungle
{

    /// <summary>
    /// Each value is set explicitly, so reordering members keeps their numbers; no member takes 0
    /// and no two members share a value.
    /// </summary>
    public enum Prefabs
    {
        Tree_1                                      = 1,
        Tree_1A                                     = 2,
        Tree_1B                                     = 3,
        Tree_1C                                     = 4,
        Tree_2                                      = 5,
        Tree_2A                                     = 6,
        /// <summary>
        /// 7 and 8 are skipped, so Tree_4 is 9, and there is no Tree_3 member.
        /// </summary>
        Tree_4                                      = 9,
        /// <summary>
        /// After this member, 11 to 19 stay unassigned up to Flower_1 at 20.
        /// </summary>
        Tree_5_v1                                   = 10,

        Flower_1                                    = 20,
        Flower_2                                    = 21,

        /// <summary>
        /// Flowers and grass run on without a gap from 20 to 24.
        /// </summary>
        Grass_1                                     = 22,
        Grass_5                                     = 23,
        Grass_6                                     = 24,

        Plant_1                                     = 25,
        Plant_2                                     = 26,
        Plant_4                                     = 27,
        Plant_5                                     = 28,
        Plant_7                                     = 29,
        Plant_8                                     = 30,
        Plant_9                                     = 31,

        /// <summary>
        /// Roots take 32 to 35, right after Plant_9 at 31.
        /// </summary>
        Root_1                                      = 32,
        Root_2                                      = 33,
        Root_3                                      = 34,
        Root_4                                      = 35,

        /// <summary>
        /// Plant_3 comes after the roots and takes the next free number, 36, instead of a slot in
        /// the Plant_ run from 25 to 31.
        /// </summary>
        Plant_3                                     = 36,

        /// <summary>
        /// 38 and 39 are left free, so the mushroom run starts at 40.
        /// </summary>
        FireBowlSmallRed                            = 37,
        /// <summary>
        /// Mushroom entries fill 40 through 70 without a gap.
        /// </summary>
        MushBig_1A                                  = 40,
        MushBig_2A                                  = 41,
        MushBig_3A                                  = 42,
        MushMed_1A                                  = 43,
        MushMed_2A                                  = 44,
        MushMed_3A                                  = 45,
        MushFatRed_1                                = 46,
        MushFatRed_2                                = 47,
        MushFatRed_3                                = 48,
        MushFatRed_4                                = 49,
        MushPink_1                                  = 50,
        MushPink_2                                  = 51,
        MushPink_3                                  = 52,
        MushPink_4                                  = 53,
        MushPink_5                                  = 54,
        MushPink_6                                  = 55,
        MushPink_7                                  = 56,
        MushYellow_1                                = 57,
        MushYellow_2                                = 58,
        MushYellow_3                                = 59,
        MushSmall_1                                 = 60,
        MushSmall_2                                 = 61,
        MushSmall_3                                 = 62,
        MushSmall_4                                 = 63,
        MushSmall_5                                 = 64,
        MushSmall_6                                 = 65,
        MushSwarm_1                                 = 66,
        MushSwarm_2                                 = 67,
        MushSwarm_3                                 = 68,
        MushBlue_1                                  = 69,
        /// <summary>
        /// This is the last decorative value; 71 to 99 are unassigned before the common entries.
        /// </summary>
        MushBlue_2                                  = 70,

        /**
         * Common prefabs 
         */

        BiomePassage0                               = 100,      //Teleport passage to another biome
        /// <summary>
        /// Common entries sit at 100, 110, 120 and 150. The same number can name a different prefab
        /// in another biome list: 110 is WellEntrance0 in Middleages.
        /// </summary>
        DungeonEntranceBasic0                       = 110,
        DungeonEntranceRoot0                        = 120,

        /// <summary>
        /// POI_Teleporter is 150 and BiomePassage0 is 100 in the Middleages list as well.
        /// </summary>
        POI_Teleporter                              = 150,      //Teleporter

        /**
        * Jungle special prefabs (POIs)
        */

        POI_Village                                 = 200,
        /// <summary>
        /// POI entries count up by one from POI_Village at 200. POI_Village is 226 in Middleages,
        /// so a value only has meaning together with its biome list.
        /// </summary>
        POI_TravMerchMaya1                          = 201,
        POI_TravMerchMaya2                          = 202,
        POI_StoneCircle                             = 203,
        POI_StoneCircle_B                           = 204,
        POI_House                                   = 205,
        POI_Statue_1                                = 206,
        POI_Statue_2                                = 207,
        POI_MagicMushroom                           = 208,
        /// <summary>
        /// POI_TravMerchSmall_1 and _2 are 209 and 210 here but 218 and 219 in Middleages.
        /// </summary>
        POI_TravMerchSmall_1                        = 209,
        POI_TravMerchSmall_2                        = 210,
        POI_TravTailor1                             = 211,
        POI_TravTailor2                             = 212,
        /// <summary>
        /// This is the highest value in the list; 214 is the next unused POI number.
        /// </summary>
        POI_Lumberjack                              = 213
    }
}
