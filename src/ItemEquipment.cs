/*
 * An item worn in an equipment slot. It carries a list of stats, a level requirement, durability
 * and upgrade stages, and always stacks to one. Stats feed a ModifierGroup through
 * applyToModifierGroup. OnValuesChanged is raised when stats are added or removed, or when
 * durability changes on an item that has durability. MaxDurability of zero means the item has no
 * durability, and MaxStages of zero means it cannot be staged; the main constructor forces these
 * to zero for slots and rarities outside its listed sets. Both encodings append the durability,
 * stage, level, class, slot and stat fields after the ItemBase data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UdpKit;

public class ItemEquipment : ItemBase, IEquipableItem, ILevelDependent {
    /// <summary>
    /// Raised with this item as sender and null arguments. It is null during construction, so the
    /// setters the constructors call raise nothing.
    /// </summary>
    public EventHandler OnValuesChanged = null;

    private EEquipmentSlot m_Slot;
    private ushort m_durability;
    private ushort m_MaxDurability;
    private ushort m_curStage;
    private ushort m_maxStages;
    private ushort m_neededLevel;
    private EEquipmentClass m_equipmentClass;

    protected List<ItemAbility> myAbilities = null;
    protected List<ItemStat> myStats = null;

    /// <summary>
    /// The shorter constructors fill in zero stages, zero durability or no equipment class, and
    /// defer to the full constructor.
    /// </summary>
    public ItemEquipment(string id, ushort buyprice, ushort sellprice, ushort level, EItemRarity rarity, EEquipmentSlot slot)
        : this(id, buyprice, sellprice, level, 0, 0, rarity, slot, EEquipmentClass.None) { }

    public ItemEquipment(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxdurability, EItemRarity rarity, EEquipmentSlot slot)
        : this(id, buyprice, sellprice, level, 0, maxdurability, rarity, slot, EEquipmentClass.None) { }

    public ItemEquipment(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxdurability, EItemRarity rarity, EEquipmentSlot slot, EEquipmentClass equipmentClass)
        : this(id, buyprice, sellprice, level, 0, maxdurability, rarity, slot, equipmentClass) { }

    public ItemEquipment(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxstages, ushort maxdurability, EItemRarity rarity, EEquipmentSlot slot)
        : this(id, buyprice, sellprice, level, maxstages, maxdurability, rarity, slot, EEquipmentClass.None) { }

    /// <summary>
    /// Stack size is fixed at 1, and the ushort prices widen to the base's uint fields.
    /// </summary>
    public ItemEquipment(string id, ushort buyprice, ushort sellprice, ushort level, ushort maxstages, ushort maxdurability, EItemRarity rarity, EEquipmentSlot slot, EEquipmentClass equipmentClass) : base(id, buyprice, sellprice, 1, rarity) {
        myStats = new List<ItemStat>();
        myAbilities = new List<ItemAbility>();

        MaxDurability = maxdurability;
        m_durability = MaxDurability;

        m_maxStages = maxstages;
        m_curStage = 0;

        m_neededLevel = level;

        this.Slot = slot;

        EquipmentClass = equipmentClass;

        if (slot != EEquipmentSlot.Head && slot != EEquipmentSlot.Chest && slot != EEquipmentSlot.Hand && slot != EEquipmentSlot.Belt && slot != EEquipmentSlot.Feet && slot != EEquipmentSlot.MainHand && slot != EEquipmentSlot.OffHand) {
            // Setting MaxDurability to 0 also clamps the current durability to 0 through the
            // Durability setter, so an item in a slot outside this list has neither.
            MaxDurability = 0;
        }
        // Only the five listed rarities keep upgrade stages; for example, a Common item built with
        // maxstages 3 ends with MaxStages 0.
        if (rarity != EItemRarity.Rare && rarity != EItemRarity.Special && rarity != EItemRarity.Legendary && rarity != EItemRarity.Epic && rarity != EItemRarity.Artifact) {
            m_maxStages = 0;
        }
    }

    public ItemEquipment(MemoryStream ms) : base(ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version == 0) {
            // The lists are created here because this path does not run the main constructor.
            this.myStats = new List<ItemStat>();
            this.myAbilities = new List<ItemAbility>();

            this.m_durability = CUtils.ReadFromStreamUShort(ms);
            this.m_MaxDurability = CUtils.ReadFromStreamUShort(ms);
            this.m_curStage = CUtils.ReadFromStreamUShort(ms);
            this.m_maxStages = CUtils.ReadFromStreamUShort(ms);
            this.m_neededLevel = CUtils.ReadFromStreamUShort(ms);
            this.m_equipmentClass = (EEquipmentClass)CUtils.ReadFromStreamInt(ms);
            this.m_Slot = (EEquipmentSlot)CUtils.ReadFromStreamInt(ms);
            int stats = CUtils.ReadFromStreamInt(ms);
            // Rejects a negative count, or one larger than the bytes still unread, before looping.
            // For example, a count of 50 with 10 bytes left throws instead of reading past the
            // data.
            if (stats < 0 || stats > ms.Length - ms.Position) {
                throw new Exception("Illegal stat count");
            }
            for (int i = 0; i < stats; i++) {
                myStats.Add(new ItemStat(ms));
            }
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    public ItemEquipment(UdpPacket packet) : base(packet) { }

    /// <summary>
    /// Equipment is never stackable, so StackSize always reports 1.
    /// </summary>
    public override bool isStackable {
        get {
            return false;
        }
    }

    public override string getPrefabName() {
        return Slot.ToString() + "/" + ID;
    }

    /// <summary>
    /// Always true, so the stream format stores this item's own prices instead of the database
    /// defaults.
    /// </summary>
    public override bool OverrideDefaultPrice {
        get {
            return true;
        }
    }

    public EEquipmentSlot Slot {
        get {
            return m_Slot;
        }
        private set {
            m_Slot = value;
        }
    }

    public bool isVisualEquipment {
        get { return (int)Slot < 10; }
    }

    public ushort Durability {
        get {
            return m_durability;
        }
        set {
            // Values above MaxDurability are clamped; for example, with MaxDurability 50, setting
            // 80 stores 50.
            if (value > MaxDurability) {
                value = MaxDurability;
            }
            if (m_durability != value) {
                m_durability = value;
                // The event fires only when the value actually changes and the item has durability
                // at all.
                if (OnValuesChanged != null && MaxDurability > 0) {
                    OnValuesChanged.Invoke(this, null);
                }
            }
        }
    }

    public bool IsBroken {
        get {
            // Items without durability (MaxDurability 0) are never broken.
            return MaxDurability > 0 && Durability == 0; ;
        }
    }

    public ushort MaxDurability {
        get {
            return m_MaxDurability;
        }
        private set {
            m_MaxDurability = value;
            // Re-assigning through Durability clamps the current value to the new maximum.
            Durability = m_durability;
        }
    }

    public ushort CurStage {
        get {
            return m_curStage;
        }
        set {
            m_curStage = value;
            // Clamps to MaxStages; for example, with MaxStages 0 any value becomes 0.
            if (m_curStage > m_maxStages) {
                m_curStage = m_maxStages;
            }
        }
    }

    public ushort MaxStages {
        get {
            return m_maxStages;
        }
    }

    public ushort LevelRequirement {
        get {
            return m_neededLevel;
        }
    }

    public EEquipmentClass EquipmentClass {
        get {
            return m_equipmentClass;
        }
        private set {
            m_equipmentClass = value;
        }
    }

    public int AbilityCount {
        get { return myAbilities.Count; }
    }

    public ItemAbility GetAbility(int id) {
        return myAbilities[id];
    }

    public int StatCount {
        get { return myStats.Count; }
    }

    public ItemStat GetStat(int id) {
        return myStats[id];
    }

    /// <summary>
    /// Returns the first stat of the given type, or null if there is none.
    /// </summary>
    public ItemStat GetStat(EStatType type) {
        foreach (ItemStat stat in myStats) {
            if (stat.Type == type) {
                return stat;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the item itself so several AddStat calls can be chained.
    /// </summary>
    public ItemEquipment AddStat(ItemStat stat) {
        if (stat.Type == EStatType.Armorfactor) {
            stat.setHidden(true);
        }
        myStats.Add(stat);
        if (OnValuesChanged != null) {
            OnValuesChanged.Invoke(this, null);
        }
        return this;
    }

    public void RemoveStat(EStatType type) {
        for (int i = 0; i < myStats.Count; i++) {
            if (myStats[i].Type == type) {
                // Decrementing after RemoveAt rechecks the index that the next element has just
                // shifted into. For example, stats [A, A, B] with type A loses both A entries.
                myStats.RemoveAt(i--);
            }
        }
        if (OnValuesChanged != null) {
            OnValuesChanged.Invoke(this, null);
        }
    }

    public void RemoveStat(ItemStat stat) {
        myStats.Remove(stat);
        if (OnValuesChanged != null) {
            OnValuesChanged.Invoke(this, null);
        }
    }

    public void RemoveStat(int id) {
        myStats.RemoveAt(id);
        if (OnValuesChanged != null) {
            OnValuesChanged.Invoke(this, null);
        }
    }

    public ModifierGroup applyToModifierGroup(ModifierGroup group) {
        // Stats contribute unless the durability system is on and the item, having durability, is
        // at zero. For example, with the system on, MaxDurability 50 and Durability 0 add nothing,
        // while MaxDurability 0 always applies the stats.
        if (!CGlobals.PLAYER_DURABILITY_SYSTEM || MaxDurability == 0 || m_durability > 0) {
            foreach (ItemStat stat in myStats) {
                group.AddValue<StatModifierBaseAdd>(stat.Type, stat.Value);
            }
        }
        return group;
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);

        CUtils.WriteToStream(ms, (byte)0); //VERSION

        CUtils.WriteToStream(ms, this.m_durability);
        CUtils.WriteToStream(ms, this.m_MaxDurability);
        CUtils.WriteToStream(ms, this.m_curStage);
        CUtils.WriteToStream(ms, this.m_maxStages);
        CUtils.WriteToStream(ms, this.m_neededLevel);
        CUtils.WriteToStream(ms, (int)this.m_equipmentClass);
        CUtils.WriteToStream(ms, (int)this.m_Slot);
        CUtils.WriteToStream(ms, this.myStats.Count);
        foreach (ItemStat stat in this.myStats) {
            stat.Serialize(ms);
        }
    }

    /// <summary>
    /// Runs from the base UdpPacket constructor, so the lists must be created here.
    /// </summary>
    public override void Read(UdpPacket packet) {
        base.Read(packet);
        myStats = new List<ItemStat>();
        myAbilities = new List<ItemAbility>();

        this.m_durability = packet.ReadUShort();
        this.m_MaxDurability = packet.ReadUShort();
        this.m_curStage = packet.ReadUShort();
        this.m_maxStages = packet.ReadUShort();
        this.m_neededLevel = packet.ReadUShort();
        this.m_equipmentClass = (EEquipmentClass)packet.ReadInt();
        this.m_Slot = (EEquipmentSlot)packet.ReadInt();
        int stats = packet.ReadInt();
        // Rejects a negative count, or one the packet cannot supply, before reading stats.
        if (stats < 0 || !packet.CanRead(stats)) {
            throw new Exception("Illegal stat count");
        }
        for (int i = 0; i < stats; i++) {
            myStats.Add(new ItemStat(packet));
        }
    }

    public override void Write(UdpPacket packet) {
        base.Write(packet);

        packet.WriteUShort(this.m_durability);
        packet.WriteUShort(this.m_MaxDurability);
        packet.WriteUShort(this.m_curStage);
        packet.WriteUShort(this.m_maxStages);
        packet.WriteUShort(this.m_neededLevel);
        packet.WriteInt((int)this.m_equipmentClass);
        packet.WriteInt((int)this.m_Slot);
        packet.WriteInt(this.myStats.Count);
        foreach (ItemStat stat in this.myStats) {
            stat.Write(packet);
        }
    }
}
