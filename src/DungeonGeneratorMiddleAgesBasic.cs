/// <summary>
/// Defines six dungeon generator variants on top of DungeonGeneratorBasic, each supplying mostly
/// data: tile name, ID and amount tables, entrance object IDs, a music key and a mob set chosen in
/// InitMobs. Some also change generation settings before generation or add chest drops. Each getter
/// builds a fresh array on every call. BiomeDungeonController creates these by reflection with a
/// (string, string[]) argument list and saves them by Type name, so that constructor and the class
/// names must stay stable for saved lists to load.
/// </summary>
public class DungeonGeneratorJungleBasic : DungeonGeneratorBasic
{
    /// <summary>
    /// This is the argument list that Activator.CreateInstance in
    /// BiomeDungeonController.calcDungeonGenerator matches; without it, creating entries of this
    /// type fails at run time.
    /// </summary>
    public DungeonGeneratorJungleBasic(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms)
    {
        ;
    }

    /// <summary>
    /// The stream constructors pass everything to the base class; this class adds no fields, so
    /// nothing more is read.
    /// </summary>
    public DungeonGeneratorJungleBasic(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome)
    {
        ;
    }

    public DungeonGeneratorJungleBasic(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer)
    {
        ;
    }

    /// <summary>
    /// Index i here lines up with index i of TileIDs and TileAmounts: six entries in the order
    /// ground, straight, corner, T-junction, crossway, dead end.
    /// </summary>
    protected override string[] TileNames
    {
        get
        {
            return new string[]
            {
                "BasicGround",
                "BasicStraight",
                "BasicCorner",
                "BasicTJunction",
                "BasicCrossway",
                "BasicDeadEnd"
            };
        }
    }

    /// <summary>
    /// The IDs are simply the positions 0..5 of the matching names.
    /// </summary>
    protected override int[] TileIDs
    {
        get
        {
            return new int[]
            {
                0,
                1,
                2,
                3,
                4,
                5
            };
        }
    }

    /// <summary>
    /// The straight piece gets 5, and every other piece gets 1.
    /// </summary>
    protected override int[] TileAmounts
    {
        get
        {
            return new int[]
            {
                1,
                5,
                1,
                1,
                1,
                1
            };
        }
    }

    /// <summary>
    /// Shares entrance ID 110 with DungeonGeneratorMiddleAgesBasic; the other generators here use
    /// 111, 112, 113 and 120.
    /// </summary>
    public override byte[] DungeonEntranceObjectIDs
    {
        get
        {
            return new byte[]
            {
                110
            };
        }
    }

    public override string AudioBGM
    {
        get
        {
            return "TempleDungeon";
        }
    }

    /// <summary>
    /// Only picks which base-class mob set to initialise.
    /// </summary>
    protected override void InitMobs()
    {
        initBadTribesmen();
    }
}


/// <summary>
/// Same tile IDs and amounts as the jungle basic variant, with Root tile names, a separate entrance
/// ID and music key, goblins and one changed generation setting.
/// </summary>
public class DungeonGeneratorJungleRoot : DungeonGeneratorBasic
{
    public DungeonGeneratorJungleRoot(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms)
    {
        ;
    }

    public DungeonGeneratorJungleRoot(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome)
    {
        ;
    }

    public DungeonGeneratorJungleRoot(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer)
    {
        ;
    }

    protected override string[] TileNames
    {
        get
        {
            return new string[]
            {
                "RootGround",
                "RootStraight",
                "RootCorner",
                "RootTJunction",
                "RootCrossway",
                "RootDeadEnd"
            };
        }
    }

    protected override int[] TileIDs
    {
        get
        {
            return new int[]
            {
                0,
                1,
                2,
                3,
                4,
                5
            };
        }
    }

    protected override int[] TileAmounts
    {
        get
        {
            return new int[]
            {
                1,
                5,
                1,
                1,
                1,
                1
            };
        }
    }

    public override byte[] DungeonEntranceObjectIDs
    {
        get
        {
            return new byte[]
            {
                120
            };
        }
    }

    public override string AudioBGM
    {
        get
        {
            return "RootDungeon";
        }
    }

    protected override void OnBeforeGeneration()
    {
        // This is the only generation setting this class changes; when the hook runs is up to the
        // base class.
        NbOfRemovedTiles = 5;
    }

    protected override void InitMobs()
    {
        initGoblins();
    }
}



/// <summary>
/// DungeonDefinition saves the class name with Type.ToString and restores it with Type.GetType.
/// After a rename, saved entries for this class resolve to null and are dropped on load.
/// </summary>
public class DungeonGeneratorMiddleAgesBasic : DungeonGeneratorBasic
{
    public DungeonGeneratorMiddleAgesBasic(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesBasic(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesBasic(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer)
    {
        ;
    }

    protected override string[] TileNames
    {
        get
        {
            return new string[]
            {
                "WellGround",
                "WellStraight",
                "WellCorner",
                "WellTJunction",
                "WellCrossway",
                "WellDeadEnd"
            };
        }
    }

    protected override int[] TileIDs
    {
        get
        {
            return new int[]
            {
                0,
                1,
                2,
                3,
                4,
                5
            };
        }
    }

    protected override int[] TileAmounts
    {
        get
        {
            return new int[]
            {
                1,
                5,
                1,
                1,
                1,
                1
            };
        }
    }

    public override byte[] DungeonEntranceObjectIDs
    {
        get
        {
            return new byte[]
            {
                110
            };
        }
    }

    public override string AudioBGM
    {
        get
        {
            return "WellDungeon";
        }
    }

    protected override void InitMobs()
    {
        initSkeletons();
    }

    /// <summary>
    /// Adds one chanced drop group for bronze and silver chests only; other chest types get nothing
    /// here, and the base implementation is not called. Silver rolls 0.15 against bronze's 0.05 for
    /// the same item.
    /// </summary>
    public override void addSpecialDropsToChests(ItemDropContainer idc, EChestType chesttype)
    {
        if (chesttype == EChestType.DefaultBronze)
        {
            idc.addDropGroup(new DGChancedDropGroup(new DGItemDrop[]
            {
                new DGItemDrop("BleachedBone", 0.05f)
            }));
        }

        if (chesttype == EChestType.DefaultSilver)
        {
            idc.addDropGroup(new DGChancedDropGroup(new DGItemDrop[]
            {
                new DGItemDrop("BleachedBone", 0.15f)
            }));
        }
    }
}

/// <summary>
/// Supplies no tile names, IDs or amounts; it differs from the other variants through the settings
/// in OnBeforeGeneration.
/// </summary>
public class DungeonGeneratorMiddleAgesCave : DungeonGeneratorBasic
{
    public DungeonGeneratorMiddleAgesCave(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesCave(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesCave(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer)
    {
        ;
    }

    protected override string[] TileNames
    {
        get
        {
            return new string[]
            {

            };
        }
    }

    protected override int[] TileIDs
    {
        get
        {
            return new int[]
            {

            };
        }
    }

    protected override int[] TileAmounts
    {
        get
        {
            return new int[]
            {

            };
        }
    }

    public override byte[] DungeonEntranceObjectIDs
    {
        get
        {
            return new byte[]
            {
                111
            };
        }
    }

    public override string AudioBGM
    {
        get
        {
            return "FarmlandBiome";
        }
    }

    protected override void OnBeforeGeneration()
    {
        // Minimum and maximum section size are both 10, so section size has no spread. End room,
        // room tries and hallway stepping are all switched off.
        Section_MinSize = 10;
        Section_MaxSize = 10;
        NeedEndRoom = false;
        NbOfRoomTries = 0;
        STEP_HALLWAYS = false;
    }

    /// <summary>
    /// Bandits are the only mob set picked by this variant.
    /// </summary>
    protected override void InitMobs()
    {
        initBandits();
    }
}

/// <summary>
/// Variant with GY tile names, entrance ID 112, zombie mobs and UndeadTatters chest drops.
/// </summary>
public class DungeonGeneratorMiddleAgesGY : DungeonGeneratorBasic
{
    public DungeonGeneratorMiddleAgesGY(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesGY(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesGY(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer)
    {
        ;
    }

    protected override string[] TileNames
    {
        get
        {
            return new string[]
            {
                "GYGround",
                "GYStraight",
                "GYCorner",
                "GYTJunction",
                "GYCrossway",
                "GYDeadEnd"
            };
        }
    }

    protected override int[] TileIDs
    {
        get
        {
            return new int[]
            {
                0,
                1,
                2,
                3,
                4,
                5
            };
        }
    }

    protected override int[] TileAmounts
    {
        get
        {
            return new int[]
            {
                1,
                5,
                1,
                1,
                1,
                1
            };
        }
    }

    public override byte[] DungeonEntranceObjectIDs
    {
        get
        {
            return new byte[]
            {
                112
            };
        }
    }

    public override string AudioBGM
    {
        get
        {
            return "CryptDungeon";
        }
    }

    protected override void InitMobs()
    {
        initZombies();
    }

    /// <summary>
    /// Same bronze and silver split as the middle-ages variants, with a different item and lower
    /// odds: 0.04 and 0.1. Other chest types add nothing.
    /// </summary>
    public override void addSpecialDropsToChests(ItemDropContainer idc, EChestType chesttype)
    {
        if (chesttype == EChestType.DefaultBronze)
        {
            idc.addDropGroup(new DGChancedDropGroup(new DGItemDrop[]
            {
                new DGItemDrop("UndeadTatters", 0.04f)
            }));
        }

        if (chesttype == EChestType.DefaultSilver)
        {
            idc.addDropGroup(new DGChancedDropGroup(new DGItemDrop[]
            {
                new DGItemDrop("UndeadTatters", 0.1f)
            }));
        }
    }
}

/// <summary>
/// Shares skeleton mobs and BleachedBone drops at 0.05 and 0.15 with
/// DungeonGeneratorMiddleAgesBasic. It differs in tile names, entrance ID 113 and music key.
/// </summary>
public class DungeonGeneratorMiddleAgesMA : DungeonGeneratorBasic
{
    public DungeonGeneratorMiddleAgesMA(string dungeonNameKey, string[] rooms) : base(dungeonNameKey, rooms)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesMA(System.IO.MemoryStream ms, WorldBiomeBase myBiome) : base(ms, myBiome)
    {
        ;
    }

    public DungeonGeneratorMiddleAgesMA(System.IO.MemoryStream ms, bool multiplayer) : base(ms, multiplayer)
    {
        ;
    }

    protected override string[] TileNames
    {
        get
        {
            return new string[]
            {
                "MAGround",
                "MAStraight",
                "MACorner",
                "MATJunction",
                "MACrossway",
                "MADeadEnd"
            };
        }
    }

    protected override int[] TileIDs
    {
        get
        {
            return new int[]
            {
                0,
                1,
                2,
                3,
                4,
                5
            };
        }
    }

    protected override int[] TileAmounts
    {
        get
        {
            return new int[]
            {
                1,
                5,
                1,
                1,
                1,
                1
            };
        }
    }

    public override byte[] DungeonEntranceObjectIDs
    {
        get
        {
            return new byte[]
            {
                113
            };
        }
    }

    public override string AudioBGM
    {
        get
        {
            return "TortureDungeon";
        }
    }

    protected override void InitMobs()
    {
        initSkeletons();
    }

    /// <summary>
    /// Both checks run, but a chest has one type, so at most one group is added.
    /// </summary>
    public override void addSpecialDropsToChests(ItemDropContainer idc, EChestType chesttype)
    {
        if (chesttype == EChestType.DefaultBronze)
        {
            idc.addDropGroup(new DGChancedDropGroup(new DGItemDrop[]
            {
                new DGItemDrop("BleachedBone", 0.05f)
            }));
        }

        if (chesttype == EChestType.DefaultSilver)
        {
            idc.addDropGroup(new DGChancedDropGroup(new DGItemDrop[]
            {
                new DGItemDrop("BleachedBone", 0.15f)
            }));
        }
    }
}
