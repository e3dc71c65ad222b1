/// <summary>
/// Describes one change to an inventory as an event. Each constructor picks the change type and
/// fills only the fields that kind of change needs. Every constructor sets CountedItem and Amount,
/// so handlers can read the item and its quantity the same way for every kind. SlotItem is filled
/// only where hasSlot is true.
/// </summary>
public class InventoryChangedEvent : BaseEvent
{
  public InventoryChangedEvent.EChangeType ChangeType;
  /// <summary>
  /// True only for Remove and Drop, the two constructors that fill SlotItem.
  /// </summary>
  public bool hasSlot;
  public CountedItem CountedItem;
  public SlotItem SlotItem;
  public ushort Amount;
  public ItemEquipment ItemEquipment;
  public ItemConsumable ItemConsumable;
  public bool AutoEquip;
  public ECauseReason ChangeReason;

  public InventoryChangedEvent(CountedItem item, ECauseReason reason)
  {
    this.ChangeType = InventoryChangedEvent.EChangeType.Receive;
    this.hasSlot = false;
    this.CountedItem = item;
    this.ChangeReason = reason;
    // Amount mirrors the whole stack, so a received item with Count 5 gives Amount 5.
    this.Amount = item.Count;
  }

  public InventoryChangedEvent(SlotItem slotItem, ushort amount, ECauseReason reason)
  {
    this.ChangeType = InventoryChangedEvent.EChangeType.Remove;
    this.hasSlot = true;
    this.SlotItem = slotItem;
    this.Amount = amount;
    this.ChangeReason = reason;
    // CountedItem is the slot's item cast to CountedItem, while Amount comes from the caller and
    // not from the slot's count.
    this.CountedItem = (CountedItem) this.SlotItem;
  }

  public InventoryChangedEvent(bool equipping, ItemEquipment equip, ECauseReason reason)
  {
    this.ChangeType = equipping ? InventoryChangedEvent.EChangeType.Equip : InventoryChangedEvent.EChangeType.Unequip;
    this.ItemEquipment = equip;
    this.ChangeReason = reason;
    // True only when equipping for a reason other than InventoryChanged; unequipping always gives
    // false.
    this.AutoEquip = equipping && reason != ECauseReason.InventoryChanged;
    this.hasSlot = false;
    this.Amount = (ushort) 1;
    // Equip and unequip count a single piece, wrapping the equipment in a new CountedItem of 1.
    this.CountedItem = new CountedItem((ItemBase) this.ItemEquipment, this.Amount);
  }

  public InventoryChangedEvent(SlotItem slotItem, ushort amount)
  {
    this.ChangeType = InventoryChangedEvent.EChangeType.Drop;
    this.hasSlot = true;
    this.SlotItem = slotItem;
    this.Amount = amount;
    // Drops fix their reason to Dropping rather than taking one from the caller.
    this.ChangeReason = ECauseReason.Dropping;
    this.CountedItem = (CountedItem) slotItem;
  }

  public InventoryChangedEvent(ItemConsumable consumable)
  {
    this.ChangeType = InventoryChangedEvent.EChangeType.Use;
    this.ItemConsumable = consumable;
    this.hasSlot = false;
    this.ChangeReason = ECauseReason.Use;
    this.Amount = (ushort) 1;
    this.CountedItem = new CountedItem((ItemBase) this.ItemConsumable, this.Amount);
  }

  public enum EChangeType
  {
    Receive,
    Remove,
    Drop,
    Equip,
    Unequip,
    Use,
    /// <summary>
    /// No constructor in this class sets Swap.
    /// </summary>
    Swap,
  }
}
