/*
 * Holds the data every item shares (ID, stack size, rarity, buy and sell prices, account binding
 * and crafter name) and encodes it in two ways. Serialize and the MemoryStream constructor form a
 * versioned stream format. In that format prices are stored only when OverrideDefaultPrice is
 * true; otherwise they are fetched from ItemDatabase on load. Read, Write and the UdpPacket
 * constructor form a packet format with no version byte that always carries both prices.
 * Subclasses extend both formats by calling the base method first and then appending their own
 * fields, so reading must follow the same order.
 */
using System;
using System.IO;
using UdpKit;

public class ItemBase : ISerializable, Bolt.IProtocolToken {

    private string m_ID;
    private string m_CrafterName;
    private ushort m_myStackSize;
    private uint m_buyPrice;
    private uint m_sellPrice;
    protected EItemRarity myRarity;

    /// <summary>
    /// Used when defining items in code. The stack size is stored as given, and StackSize reports 1
    /// for any value below 2.
    /// </summary>
    public ItemBase(string id, uint buyprice, uint sellprice, ushort stacksize, EItemRarity rarity) {
        m_ID = id;
        m_buyPrice = buyprice;
        m_sellPrice = sellprice;
        m_myStackSize = stacksize;
        myRarity = rarity;
    }

    public ItemBase(MemoryStream ms) {
        byte version = CUtils.ReadFromStreamByte(ms);
        if (version >= 0) {
            m_ID = CUtils.ReadFromStreamString(ms);
            m_myStackSize = CUtils.ReadFromStreamUShort(ms);
            myRarity = (EItemRarity)CUtils.ReadFromStreamInt(ms);
            // The flag mirrors OverrideDefaultPrice at write time. When it is false the stream
            // holds no prices, so the defaults are looked up by ID, which must already have been
            // read above.
            bool hasPriceInfo = CUtils.ReadFromStreamBool(ms);
            if (hasPriceInfo) {
                m_buyPrice = CUtils.ReadFromStreamUInt(ms);
                m_sellPrice = CUtils.ReadFromStreamUInt(ms);
            }
            else {
                //if no data use default
                m_buyPrice = ItemDatabase.Instance.getBuyPriceForItem(ID);
                m_sellPrice = ItemDatabase.Instance.getSellPriceForItem(ID);
            }
            IsAccountBound = CUtils.ReadFromStreamBool(ms);
        }
        else {
            throw new Exception("Illegal version");
        }
    }

    /// <summary>
    /// Read is virtual, so a subclass's override runs here, before that subclass's own constructor
    /// body.
    /// </summary>
    public ItemBase(UdpPacket packet) {
        Read(packet);
    }

    public string ID {
        get { return m_ID; }
    }

    public string CrafterName {
        get { return m_CrafterName; }
    }

    /// <summary>
    /// A stored stack size of 0 or 1 both count as not stackable.
    /// </summary>
    public virtual bool isStackable {
        get { return m_myStackSize > 1; }
    }

    public ushort StackSize {
        // Example: a stored size of 20 gives 20, while 0 or 1 gives 1. Any subclass that overrides
        // isStackable to return false always reports 1.
        get { return isStackable ? m_myStackSize : (ushort)1; }
        protected set {
            m_myStackSize = value;
            // Clamps 0 up to 1 so a stack never has size zero.
            if (m_myStackSize < 1) m_myStackSize = 1;
        }
    }

    public virtual bool OverrideDefaultPrice {
        get { return false; }
    }

    public virtual uint BuyPrice {
        get { return m_buyPrice; }
    }

    public virtual uint SellPrice {
        get { return m_sellPrice; }
    }

    /// <summary>
    /// A buy price of zero marks the item as not buyable, and the same rule applies to IsSellable
    /// below.
    /// </summary>
    public virtual bool IsBuyable {
        get { return m_buyPrice != 0; }
    }

    public virtual bool IsSellable {
        get { return m_sellPrice != 0; }
    }

    public virtual EItemRarity Rarity {
        get { return myRarity; }
    }

    public virtual bool AutoCollect {
        get { return false; }
    }

    public bool IsAccountBound { get; private set; }

    public virtual string getName() {
        return UIManager.GetLngItem(getNameID());
    }

    public virtual string getNameID() {
        return ID + ".Name";
    }

    public virtual bool getDescription(out string description) {
        description = string.Empty;
        // Returns false with an empty description when the localization has no "<ID>.Desc" entry
        // or that entry is empty.
        if (!UIManager.HasLngItem(ID + ".Desc")) {
            return false;
        }
        description = UIManager.GetLngItem(ID + ".Desc");
        return !string.IsNullOrEmpty(description);
    }

    public virtual string getPrefabName() {
        return "Generic/" + ID;
    }

    public override string ToString() {
        return getName();
    }

    public void setAccountBound() {
        IsAccountBound = true;
    }

    public void setCraftedBy(string name) {
        m_CrafterName = name;
    }

    public virtual void Serialize(MemoryStream ms) {
        CUtils.WriteToStream(ms, (byte)0); //VERSION
        CUtils.WriteToStream(ms, ID);
        CUtils.WriteToStream(ms, m_myStackSize);
        CUtils.WriteToStream(ms, (int)myRarity);
        CUtils.WriteToStream(ms, OverrideDefaultPrice);
        if (OverrideDefaultPrice) {
            CUtils.WriteToStream(ms, m_buyPrice);
            CUtils.WriteToStream(ms, m_sellPrice);
        }
        CUtils.WriteToStream(ms, IsAccountBound);
    }

    public virtual void Read(UdpPacket packet) {
        m_ID = packet.ReadString();
        m_myStackSize = packet.ReadUShort();
        myRarity = (EItemRarity)packet.ReadInt();
        m_buyPrice = packet.ReadUInt();
        m_sellPrice = packet.ReadUInt();
        IsAccountBound = packet.ReadBool();
    }

    public virtual void Write(UdpPacket packet) {
        packet.WriteString(ID);
        packet.WriteUShort(m_myStackSize);
        packet.WriteInt((int)myRarity);
        packet.WriteUInt(m_buyPrice);
        packet.WriteUInt(m_sellPrice);
        packet.WriteBool(IsAccountBound);
    }
}
