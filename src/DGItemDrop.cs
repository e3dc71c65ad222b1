/*
 * Describes one possible drop: an item ID, a chance, a quantity and an extra luck bonus. The base
 * create asks ItemDatabase for the stored ID. Subclasses override create to generate items and
 * call getLuckFactor for their luck input. Drop groups read Quantity and RealChance, and chanced
 * groups compare calcModifiedChance with a roll.
 */
using System.IO;

public class DGItemDrop : ISerializable
{
    private string m_itemID;
    private float m_chance;
    private ushort m_quantity;
    /// <summary>
    /// This bonus is added to the player's luck before the luck modifier is computed; the shorter
    /// constructors set it to 0.
    /// </summary>
    private float m_addLuck;

    public DGItemDrop(string itemID) : this(itemID, 1, 0, 1) { }

    public DGItemDrop(string itemID, float chance) : this(itemID, chance, 0, 1) { }

    public DGItemDrop(string itemID, float chance, float addLuck) : this(itemID, chance, addLuck, 1) { }

    public DGItemDrop(string itemID, float chance, ushort quantity) : this(itemID, chance, 0, quantity) { }

    public DGItemDrop(string itemID, float chance, float addLuck, ushort quantity) 
    {
        m_itemID = itemID;
        m_chance = chance;
        m_addLuck = addLuck;
        m_quantity = quantity;
    }

    public DGItemDrop(MemoryStream ms)
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        switch (version)
        {
            // Only the ID, chance and quantity are in the stream, so the luck bonus keeps its
            // default of 0 after reading.
            case (byte)0:
                {
                    m_itemID = CUtils.ReadFromStreamString(ms);
                    m_chance = CUtils.ReadFromStreamFloat(ms);
                    m_quantity = CUtils.ReadFromStreamUShort(ms);
                    break;
                }
            default:
                throw new System.Exception("Illegal version");
        }
    }

    public string ItemID
    {
        get { return m_itemID; }
    }

    public float RealChance
    {
        get { return m_chance; }
    }

    public ushort Quantity
    {
        get { return m_quantity; }
    }

    public virtual ItemBase create(IDropDropper dropper, Player p)
    {
        return ItemDatabase.Instance.CreateItem(m_itemID);
    }

    public float calcModifiedChance(Player p)
    {
        // The player's luck plus the bonus becomes a factor that scales RealChance, and
        // StatHelper.modifyChance caps the result.
        return StatHelper.modifyChance(RealChance, getLuckFactor(p));
    }

    protected float getLuckFactor(Player p)
    {
        return StatHelper.getLuckModifier(p.getStat(EStatType.Luck).Value + m_addLuck);
    }

    public virtual void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_itemID);
        CUtils.WriteToStream(ms, m_chance);
        CUtils.WriteToStream(ms, m_quantity);
    }
}
