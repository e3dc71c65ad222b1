/// <summary>
/// Lists world resource kinds in numbered blocks that start at 1 (metal), 11 (ore), 21 (trees), 41
/// (gems), 61 (fruit trees), 81 (bushes), 101 (herb plants) and 141 (shrooms), with 0 meaning none.
/// A member without a value counts on from the one before it, so adding a member inside a block
/// shifts every later value in that block.
/// </summary>
public enum EWorldResourceType
{
	/// <summary> None. </summary>
    _None = 0, 	

    // ========================================
    // Main Types
    // ========================================

    //Metal
    Metal0Vein = 1,
    Metal1Vein,
    Metal2Vein,
    Metal3Vein,
	Metal4Vein,
    /// <summary>
    /// Metal5Vein is 6, so 7 to 10 stay free before CoalVein.
    /// </summary>
    Metal5Vein,

    //Ore
    CoalVein = 11,
    VulcaniteVein,
    ObsidianVein,

    // Trees
    Wood0Tree = 21,
    Wood1Tree,
    Wood2Tree,
    Wood3Tree,
    Wood4Tree,
    Wood5Tree,

    //Gems
    RubyVein = 41,
    SapphireVein,
    EmeraldVein,
    AmethystVein,
    AmberVein,
    OnyxVein,

	// ========================================
    // Fruit Plants
    // ========================================

    // Trees with fruit
    AppleTree = 61,
    OrangeTree,            
    LemonTree,             
    CherryTree,            
    BananaTree,             
    CoconutTree,            
    CocoaBeanTree,             
    MangoTree,

    //Bushes
    GrapeBush = 81,
    RaspberryBush,
    BlackberryBush,
    BlueberryBush,
    CactusFruitBush,


	// ========================================
    // Herb Plants
    // ========================================

    //Field crop    
    WheatPlant = 101,
    PotatoPlant,
    CornPlant,
    StrawberryPlant,
    SunflowerPlant,

    //Vegetable   
    CucumberPlant,
    /// <summary>
    /// Cucumber counts on from Sunflower (105) to 106, so this member is 107; the vegetable, grain,
    /// herb and root members have no values of their own.
    /// </summary>
    TomatoPlant,
    LettucePlant,
    BellPepperPlant,
    LeekPlant,  
    CarrotPlant,          
    BroccoliPlant,          
    ChiliPlant,          
    BeanPlant,          
    SpinachPlant,       

    //Grain - Flax
    PineapplePlant,    
    OnionPlant,      
    GrainPlant,      
    MelonPlant,      
    FlaxSeedPlant,      
    PumpkinPlant,      

    //Magical herbs
    HealingHerbsPlant,      
    MagicalHerbsPlant,      

    //Root plants
    RubyRootPlant,      
    SaphhireRootPlant,      
    EmeraldRootPlant,      
    AmethystRootPlant,      
    AmberRootPlant,      
    /// <summary>
    /// Ends the herb run at 129, which leaves 130 to 140 free before the shrooms.
    /// </summary>
    OnyxRootPlant,      

   
	// ========================================
    // Shroom Plants
    // ========================================

    //Shrooms
    MushroomShroom = 141,    
    ChanterelleShroom,    
    BotelusShroom,    
    MorelShroom,    
    TruffleShroom,    
    FlyAgaricShroom,    
    GlowlingShroom
}
