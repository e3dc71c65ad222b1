/*
 * Runs the upgrade window for two services: a tailor that adds backpack slots and a traveling
 * merchant that raises its own stage. DoConfigProcessing fills a config's requirements and price
 * from static tables keyed by the player's gained slots or the merchant's stage, and OpenWindow
 * shows them through WindowUpgrade. A client request becomes EventUpgradeExecution. In the server
 * or singleplayer branch, the code checks gold and items, removes them, applies ExecuteUpgrade,
 * reports success or failure and closes the window on success. CloseAllWindowFrom closes every
 * stored window tied to one NPC type.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.IO;

[Manager("Upgrade Window Manager")]
public class UpgradeWindowManager : BaseWindowManager<UpgradeWindowManager, UpgradeWindowManager.UpgradeConfig>
{
    public class UpgradeConfig : ISerializable, BaseWindowManager<UpgradeWindowManager, UpgradeWindowManager.UpgradeConfig>.WindowConfig
    {
        public string NPCName;
        public WindowUpgrade.UpgradeType UpgradeType;
        public CountedItem TargetItem;

        public CountedItem[] Requirements;
        public uint Price;

        /// <summary>
        /// Ties a window to the NPC that opened it. CloseAllWindowFrom and the traveling merchant
        /// cases read it, and it is not serialized.
        /// </summary>
        public NPCBaseType NPCType;

        public UpgradeConfig() { }
        /// <summary>
        /// This variant uses an empty name and a zero position.
        /// </summary>
        public UpgradeConfig(WindowUpgrade.UpgradeType type, CountedItem forItem, NPCBaseType npcType) : this(string.Empty, type, forItem, npcType, Vector3.zero) { }
        public UpgradeConfig(string windowName, WindowUpgrade.UpgradeType type, NPCBaseType npcType, Vector3 position) : this(windowName, type, null, npcType, position) { }
        public UpgradeConfig(string windowName, WindowUpgrade.UpgradeType type, CountedItem forItem, NPCBaseType npcType, Vector3 position)
        {
            NPCName = windowName;
            UpgradeType = type;
            TargetItem = forItem;
            NPCType = npcType;
            Position = position;
        }

        /// <summary>
        /// Mirrors Serialize: name, type as a byte, an item flag with the optional item, a byte
        /// count of requirements, then the price. NPCType and Position are not in the stream.
        /// </summary>
        public UpgradeConfig(MemoryStream ms)
        {
            NPCName = CUtils.ReadFromStreamString(ms);
            UpgradeType = (WindowUpgrade.UpgradeType)CUtils.ReadFromStreamByte(ms);

            bool hasItem = CUtils.ReadFromStreamBool(ms);
            if (hasItem)
            {
                TargetItem = new CountedItem(ms);
            }

            int reqAmount = CUtils.ReadFromStreamByte(ms);
            Requirements = new CountedItem[reqAmount];
            for (int i = 0; i < reqAmount; i++)
            {
                Requirements[i] = new CountedItem(ms);
            }

            Price = CUtils.ReadFromStreamUInt(ms);
        }

        public Vector3 Position { get; private set; }

        public void Serialize(MemoryStream ms)
        {
            CUtils.WriteToStream(ms, NPCName);
            CUtils.WriteToStream(ms, (byte)UpgradeType);
            CUtils.WriteToStream(ms, TargetItem != null);
            if (TargetItem != null)
                TargetItem.Serialize(ms);

            // The requirement count is clamped to 255 to fit the byte prefix, and only that many
            // are written. Requirements.Length is read here, so Requirements must already be set,
            // as DoConfigProcessing does, before writing.
            byte rAmount = (byte)Math.Min(0xFF, Requirements.Length);
            CUtils.WriteToStream(ms, rAmount);
            for (int i = 0; i < rAmount; i++)
                Requirements[i].Serialize(ms);

            CUtils.WriteToStream(ms, Price);
        }
    }

    protected override byte getGameDataChannelID()
    {
        return MultiplayerGameManager.GAMECHANNEL_ID_UPGRADEWINDOW;
    }

    protected override void sendClosingEvent(Player p)
    {
        EventUpgradeClose e = EventUpgradeClose.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
        e.Send();
    }

    /// <summary>
    /// Gold is checked first, then backpack items. Items are removed before gold is taken, so if
    /// removeItems fails the player keeps their gold. ExecuteUpgrade runs only after both succeed,
    /// using the Requirements and Price stored in the config rather than recomputing them.
    /// </summary>
    private bool PlayerTryToUpgrade(Player p)
    {
        UpgradeConfig config = getConfig(p);
        if (config == null) { return false; }

        if (p.Gold >= config.Price)
        {
            if (p.Backpack.ContainsItems(config.Requirements))
            {
                // Execute
                if (!p.removeItems(config.Requirements)) { return false; }
                p.ReceiveEvent(new ChangeGoldEvent((int)-config.Price, ECauseReason.Buy));
                ExecuteUpgrade(p, config);

                return true;
            }
            Debug.Log("Not enough items!");
        }
        else
            Debug.Log("Not enough gold [" + p.Gold + "/" + config.Price + "]");
        return false;
    }

    public override void OpenWindow(UpgradeConfig config)
    {
        WindowUpgrade.Instance.setWindowName(UIManager.GetLngNPCNameOneLine(config.NPCName));
        WindowUpgrade.Instance.setTargetItem(config.TargetItem);
        WindowUpgrade.Instance.setRequirements(config.Requirements);
        WindowUpgrade.Instance.setUpgradeType(config.UpgradeType);
        WindowUpgrade.Instance.setPrice(config.Price);
        WindowUpgrade.Instance.Show();
    }

    public override void CloseWindow()
    {
        WindowUpgrade.Instance.Hide();
    }

    public void CloseAllWindowFrom(NPCBaseType npctype)
    {
        // Works only in the server or singleplayer branch and only while Bolt is running;
        // otherwise nothing is closed.
        if (!GameVars.Session.IsServerOrSingleplayer || !BoltNetwork.isRunning) { return; }

        // Matching players are collected first and removed afterwards, because removing from
        // ListWindows inside the foreach would change the collection being enumerated.
        List<Player> togo = new List<Player>();
        foreach (KeyValuePair<Player, UpgradeConfig> item in ListWindows)
        {
            // Window was registered with same NPCType
            if (item.Value.NPCType == npctype)
            {
                togo.Add(item.Key);
            }
        }

        foreach (Player p in togo)
        {
            ListWindows.Remove(p);
            // The current player's window is hidden directly, while remote players get the closing
            // event.
            if (EntityManager.getCurrentPlayer() == p)
            {
                CloseWindow();
            }
            else
            {
                sendClosingEvent(p);
            }
        }
    }

    protected override void DoConfigProcessing(Player p, UpgradeConfig config)
    {
        // Overwrites any requirements and price with values computed from the player's current
        // backpack slots or the merchant's current stage.
        config.Requirements = CalcRequirementsFor(p, config);
        config.Price = CalcPriceFor(p, config);
    }

    public void DoUpgrade()
    {
        DoUpgradeFor(EntityManager.getCurrentPlayer());
    }

    public void DoUpgradeFor(Player p)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            bool result = PlayerTryToUpgrade(p);
            if (p == EntityManager.getCurrentPlayer())
                OnUpgradeAnswer(result);
            else
            {
                EventUpgradeAnswer e = EventUpgradeAnswer.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                e.IsSuccess = result;
                e.Send();
            }

            if (result)
                CloseWindowFor(p);
        }
        else
        {
            EventUpgradeExecution e = EventUpgradeExecution.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            e.Send();
        }
    }

    public void OnUpgradeAnswer(bool isSuccess)
    {
        if (isSuccess)
            WindowUpgrade.Instance.PlaySound_Success();
        else
            WindowUpgrade.Instance.PlaySound_Fail();
    }

    #region STATIC HELPER METHODS
    /// <summary>
    /// Tailor upgrades remain while usable slots are below the maximum. Merchant upgrades remain
    /// while the stage is below 9, matching the nine entries of the merchant price table (stages 0
    /// to 8). A null NPCType means no upgrade is left.
    /// </summary>
    public static bool IsAnyUpgradeLeftFor(Player p, UpgradeConfig config)
    {
        switch (config.UpgradeType)
        {
            case WindowUpgrade.UpgradeType.Tailor:
                return (p.Backpack.UseableSlots < CGlobals.PLAYER_MAX_BACKPACK_SLOTS);
            case WindowUpgrade.UpgradeType.TravelingMerchant:
                NPCTravelingMerchantType tm = (config.NPCType as NPCTravelingMerchantType);
                if (config.NPCType == null) { return false; }
                return tm.MyStage < 9;
        }
        return false;
    }

    /// <summary>
    /// Tailor prices are indexed by the slots already gained: with usable slots equal to the
    /// starting count the index is 0 and the price 250. Merchant prices are indexed by the current
    /// stage, so stage 3 costs 75000. Unknown types and out-of-range indexes cost 0.
    /// </summary>
    public static uint CalcPriceFor(Player p, UpgradeConfig config)
    {
        switch (config.UpgradeType)
        {
            case WindowUpgrade.UpgradeType.Tailor:
                int targetid = (p.Backpack.UseableSlots - CGlobals.PLAYER_START_BACKPACK_SLOTS);
                return getFabricPrice(targetid);
            case WindowUpgrade.UpgradeType.TravelingMerchant:
                NPCTravelingMerchantType tm = (config.NPCType as NPCTravelingMerchantType);
                if (config.NPCType == null) { return 0; }
                return getTravelingMerchantPrice(tm.MyStage);
        }
        return 0;
    }

    /// <summary>
    /// Worked tailor example: index 9 needs 3 Fabric1Bolt, 4 Leather1Section and 8 Fabric1Thread. A
    /// negative index yields no requirements.
    /// </summary>
    public static CountedItem[] CalcRequirementsFor(Player p, UpgradeConfig config)
    {
        switch (config.UpgradeType)
        {
            case WindowUpgrade.UpgradeType.Tailor:
                int targetid = (p.Backpack.UseableSlots - CGlobals.PLAYER_START_BACKPACK_SLOTS);
                if (targetid < 0) { return new CountedItem[0]; }
                ItemBase fabric = ItemDatabase.Instance.CreateItem(getTailorFabricType(targetid));
                ItemBase leather = ItemDatabase.Instance.CreateItem(getTailorLeatherType(targetid));
                ItemBase thread = ItemDatabase.Instance.CreateItem(getTailorThreadType(targetid));
                return new CountedItem[3]{
                    new CountedItem(fabric, (ushort)getTailorFabricAmount(targetid)),
                    new CountedItem(leather, (ushort)getTailorLeatherAmount(targetid)),
                    new CountedItem(thread, (ushort)getTailorThreadAmount(targetid))
                };
            // Worked merchant example: stage 3 needs 15 Wood1Plank and 9 Metal1Ingot.
            case WindowUpgrade.UpgradeType.TravelingMerchant:
                NPCTravelingMerchantType tm = (config.NPCType as NPCTravelingMerchantType);
                if (config.NPCType == null) { return new CountedItem[0]; }
                byte level = tm.MyStage;
                ItemBase wood = ItemDatabase.Instance.CreateItem(getTravelingMerchantWoodType(level));
                ItemBase metal = ItemDatabase.Instance.CreateItem(getTravelingMerchantOreType(level));
                return new CountedItem[2]{
                    new CountedItem(wood, (ushort)getTravelingMerchantWoodAmount(level)),
                    new CountedItem(metal, (ushort)getTravelingMerchantOreAmount(level))
                };
        }
        return new CountedItem[0];
    }

    /// <summary>
    /// Applies the effect after payment. For the tailor, both announcement kinds are raised for the
    /// player and the backpack gains a slot. A remote player is also sent
    /// EventInventorySlotIncrease so their own backpack follows. For the merchant, the NPC's stage
    /// goes up, which moves the next price and requirements to the following table entry.
    /// </summary>
    public static void ExecuteUpgrade(Player p, UpgradeConfig config)
    {
        switch (config.UpgradeType)
        {
            case WindowUpgrade.UpgradeType.Tailor:
                ScreenAnnouncement.Instance.beginAnnouncementCreationFor(p);
                ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("BAMessage.TailorUpgrade"));
                ScreenAnnouncement.Instance.endAnnouncementCreation();

                ReceiveAnnouncement.Instance.AddAnnouncementFor(p, new LngTextToken("BAMessage.TailorUpgrade"));
                p.Backpack.increaseSlotAmount();

                if (p != EntityManager.getCurrentPlayer())
                {
                    EventInventorySlotIncrease e = EventInventorySlotIncrease.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                    e.Send();
                }
                break;
            case WindowUpgrade.UpgradeType.TravelingMerchant:
                NPCTravelingMerchantType tm = (config.NPCType as NPCTravelingMerchantType);
                if (config.NPCType == null) { return; }
                ReceiveAnnouncement.Instance.AddAnnouncementFor(p, new LngTextToken("RAMessage.TravelingMerchantUpgrade"));
                tm.IncreaseStage();
                break;
        }
    }
    #endregion

    #region Traveling Merchant
    /// <summary>
    /// Price indexed by stage; stages outside 0 to 8 return 0.
    /// </summary>
    private static uint getTravelingMerchantPrice(int level)
    {
        uint[] levels = new uint[]{
            1000,
            7500,
            30000,
            75000,
            200000,
            500000,
            1250000,
            3000000,
            7500000
        };

        if (level < 0 || level >= levels.Length) { return 0; }

        return levels[level];
    }

    /// <summary>
    /// The wood tier rises every two stages, stage 10 and above use the top tier, and negative
    /// stages fall back to tier 0.
    /// </summary>
    private static string getTravelingMerchantWoodType(int id)
    {
        if (id >= 0 && id < 2)
            return "Wood0Plank";
        if (id >= 2 && id < 4)
            return "Wood1Plank";
        if (id >= 4 && id < 6)
            return "Wood2Plank";
        if (id >= 6 && id < 8)
            return "Wood3Plank";
        if (id >= 8 && id < 10)
            return "Wood4Plank";
        if (id >= 10)
            return "Wood5Plank";

        return "Wood0Plank";
    }

    /// <summary>
    /// Within each tier the plank amount grows by 5 per stage, and a negative stage gives 0.
    /// </summary>
    private static ushort getTravelingMerchantWoodAmount(int id)
    {
        if (id >= 0 && id < 2)
            return (ushort)(5 + 10 * id);                 // 0:5,   1:15   
        if (id >= 2 && id < 4)
            return (ushort)(10 + (id - 2) * 5);           // 2:10,  3:15
        if (id >= 4 && id < 6)
            return (ushort)(20 + (id - 4) * 5);           // 4:20,  5:25
        if (id >= 6 && id < 8)
            return (ushort)(20 + (id - 6) * 5);           // 6:20,  7:25
        if (id >= 8 && id < 10)
            return (ushort)(25 + (id - 8) * 5);           // 8:25,  9:30
        if (id >= 10)
            return (ushort)(25 + (id - 9) * 5);           // 10:30, 11:35

        return 0;
    }

    /// <summary>
    /// Uses the same two-stage tiers as the wood type, so both materials of one upgrade come from
    /// the same tier.
    /// </summary>
    private static string getTravelingMerchantOreType(int id)
    {
        if (id >= 0 && id < 2)
            return "Metal0Ingot";
        if (id >= 2 && id < 4)
            return "Metal1Ingot";
        if (id >= 4 && id < 6)
            return "Metal2Ingot";
        if (id >= 6 && id < 8)
            return "Metal3Ingot";
        if (id >= 8 && id < 10)
            return "Metal4Ingot";
        if (id >= 10)
            return "Metal5Ingot";

        return "Metal0Ingot";
    }

    /// <summary>
    /// Within each tier the ingot amount grows by 3 per stage, and a negative stage gives 0.
    /// </summary>
    private static ushort getTravelingMerchantOreAmount(int id)
    {
        if (id >= 0 && id < 2)
            return (ushort)(3 + 3 * id);                   // 0:3,  1:6
        if (id >= 2 && id < 4)
            return (ushort)(6 + (id - 2) * 3);           // 2:6,  3:9
        if (id >= 4 && id < 6)
            return (ushort)(12 + (id - 4) * 3);          // 4:12, 5:15
        if (id >= 6 && id < 8)
            return (ushort)(12 + (id - 6) * 3);          // 6:12, 7:15
        if (id >= 8 && id < 10)
            return (ushort)(15 + (id - 8) * 3);          // 8:15, 9:18
        if (id >= 10)
            return (ushort)(15 + (id - 9) * 3);          // 10:18,11:21

        return 0;
    }
    #endregion

    #region Tailor
    /// <summary>
    /// Forty prices cover indexes 0 to 39. Index 39 costs 100000000, and any index outside that
    /// range returns 0.
    /// </summary>
    private static uint getFabricPrice(int id)
    {
        uint[] prices = new uint[]{
            250,
            500,
            1000,
            2000,
            3500, //4
            5500,
            8500,
            13000,
            20000,
            30000, //9
            45000,
            67500,
            100000,
            145000,
            210000, //14
            300000,
            430000,
            600000,
            825000,
            1100000, //19
            1400000,
            1750000,
            2150000,
            2600000,
            3100000, //24
            3650000,
            4250000,
            5000000,
            6000000,
            7250000, //29
            9000000,
            11250000,
            14250000,
            18250000,
            23500000, //34
            30500000,
            40000000,
            53000000,
            72000000,
            100000000
        };

        if (id < 0 || id >= prices.Length) { return 0; }
        return prices[id];
    }

    /// <summary>
    /// Leather, fabric and thread types share the same tier bounds (0-6, 7-13, 14-18, 19-23, 24-29,
    /// 30 and up), so one tailor upgrade always asks for materials of a single tier. Negative
    /// indexes fall back to tier 0.
    /// </summary>
    private static string getTailorLeatherType(int id)
    {
        if (id >= 0 && id < 7)
            return "Leather0Section";
        if (id >= 7 && id < 14)
            return "Leather1Section";
        if (id >= 14 && id < 19)
            return "Leather2Section";
        if (id >= 19 && id < 24)
            return "Leather3Section";
        if (id >= 24 && id < 30)
            return "Leather4Section";
        if (id >= 30)
            return "Leather5Section";

        return "Leather0Section";
    }

    /// <summary>
    /// Leather amounts restart at each tier boundary and then rise by 1 or 2 per step. A negative
    /// index gives 0.
    /// </summary>
    private static ushort getTailorLeatherAmount(int id)
    {
        if (id >= 0 && id < 7)
            return (ushort)(1 + id);                   // 0:1,  1:2,  2:3,  3:4,  4:5,  5:6,  6:7
        if (id >= 7 && id < 14)
            return (ushort)(2 + id - 7);               // 7:2,  8:3,  9:4,  10:5, 11:6, 12:7, 13:8
        if (id >= 14 && id < 19)
            return (ushort)(3 + 2 * (id - 14));          // 14:3, 15:5, 16:7, 17:9, 18:11
        if (id >= 19 && id < 24)
            return (ushort)(4 + 2 * (id - 19));          // 19:4, 20:6, 21:8, 22:10,23:12
        if (id >= 24 && id < 30)
            return (ushort)(4 + 2 * (id - 24));          // 24:4, 25:6, 26:8, 27:10,28:12,29:14
        if (id >= 30)
            return (ushort)(3 + 2 * (id - 24));          // 30:15, 31:17, 32:19, 33:21, 34:23

        return 0;
    }

    private static string getTailorFabricType(int id)
    {
        if (id >= 0 && id < 7)
            return "Fabric0Bolt";
        if (id >= 7 && id < 14)
            return "Fabric1Bolt";
        if (id >= 14 && id < 19)
            return "Fabric2Bolt";
        if (id >= 19 && id < 24)
            return "Fabric3Bolt";
        if (id >= 24 && id < 30)
            return "Fabric4Bolt";
        if (id >= 30)
            return "Fabric5Bolt";

        return "Fabric0Bolt";
    }

    /// <summary>
    /// Fabric amounts rise by one every two steps in the first two tiers and by one per step
    /// afterwards. A negative index gives 0.
    /// </summary>
    private static ushort getTailorFabricAmount(int id)
    {
        if (id >= 0 && id < 7)
            return (ushort)(1 + id / 2);               // 0:1,  1:1,  2:2,    3:2,    4:3,    5:3,    6:4
        if (id >= 7 && id < 14)
            return (ushort)(2 + (id - 7) / 2);         // 7:2,  8:2,  9:3,    10:3,   11:4,   12:4,   13:5
        if (id >= 14 && id < 19)
            return (ushort)(3 + (id - 14));            // 14:3, 15:4, 16:5,   17:6,   18:7
        if (id >= 19 && id < 24)
            return (ushort)(4 + (id - 19));            // 19:4, 20:5, 21:6,   22:7,   23:8
        if (id >= 24 && id < 30)
            return (ushort)(4 + (id - 24));            // 24:4, 25:5, 26:6,   27:7,   28:8,   29:9
        if (id >= 30)
            return (ushort)(3 + (id - 24));            // 30:9, 31:10, 32:11, 33:12, 34:13

        return 0;
    }

    private static string getTailorThreadType(int id)
    {
        if (id >= 0 && id < 7)
            return "Fabric0Thread";
        if (id >= 7 && id < 14)
            return "Fabric1Thread";
        if (id >= 14 && id < 19)
            return "Fabric2Thread";
        if (id >= 19 && id < 24)
            return "Fabric3Thread";
        if (id >= 24 && id < 30)
            return "Fabric4Thread";
        if (id >= 30)
            return "Fabric5Thread";

        return "Fabric0Thread";
    }

    /// <summary>
    /// Every tailor upgrade asks for 8 threads, whatever the index.
    /// </summary>
    private static ushort getTailorThreadAmount(int id)
    {
        return 8;
    }
    #endregion
}
