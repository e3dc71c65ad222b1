/*
 * Handles NPC shop windows. The host keeps each player's ShopConfig and checks buy and sell
 * requests against that config, the player's gold and the player's backpack, while clients send
 * those requests as events. Each outcome goes back to OnShopAnswer, either locally or as an
 * EventShopAnswer to the remote player, and OnShopAnswer plays the matching sound. ShopConfig
 * serializes itself for transfer and writes each item's runtime type name so the receiver can
 * rebuild the right ItemBase subclass.
 */
using System.IO;
using UnityEngine;

[Manager("Shop Window Manager")]
public class ShopWindowManager : BaseWindowManager<ShopWindowManager, ShopWindowManager.ShopConfig>
{
    public class ShopConfig : ISerializable, WindowConfig
    {
        public string NPCName;
        public string CurrencyItem;
        /// <summary>
        /// Multiplies BuyPrice when buying; selling pays SellPrice without it.
        /// </summary>
        public float PriceFactor;
        public ItemBase[] ItemList;
        public Vector3 Position { get; private set; }
        

        public ShopConfig(){}

        public ShopConfig(string windowName, string currencyItem, float priceFactor, ItemBase[] itemList, Vector3 position)
        {
            NPCName = windowName;
            CurrencyItem = currencyItem;
            PriceFactor = priceFactor;
            ItemList = itemList;
            Position = position;
        }
        public ShopConfig(MemoryStream ms)
        {
            NPCName = CUtils.ReadFromStreamString(ms);
            CurrencyItem = CUtils.ReadFromStreamString(ms);
            PriceFactor = CUtils.ReadFromStreamFloat(ms);
            // The count is a single byte, which matches the 255 cap in Serialize.
            int length = CUtils.ReadFromStreamByte(ms);
            ItemList = new ItemBase[length];
            for(int i = 0; i < length; ++i)
            {
                // The type is found from its written name and built with the stream as its
                // constructor argument. Each item type therefore needs a constructor taking the
                // MemoryStream that reads its own data straight after the name.
                System.Type compType = System.Type.GetType(CUtils.ReadFromStreamString(ms));
                ItemList[i] = (ItemBase)System.Activator.CreateInstance(compType, ms);
            }
        }
        public void Serialize(MemoryStream ms)
        {
            CUtils.WriteToStream(ms, NPCName);
            CUtils.WriteToStream(ms, CurrencyItem);
            CUtils.WriteToStream(ms, PriceFactor);
            // Writes at most 255 items; a longer list is cut off on the wire while OpenWindow on
            // the host still shows all of them.
            byte length = (byte)System.Math.Min(255, ItemList.Length);
            CUtils.WriteToStream(ms, length);
            for(int i = 0; i < length; ++i)
            {
                CUtils.WriteToStream(ms, ItemList[i].GetType().ToString());
                ItemList[i].Serialize(ms);
            }
        }

    }


    #region Protected Stuff
    protected override byte getGameDataChannelID()
    {
        return MultiplayerGameManager.GAMECHANNEL_ID_SHOPWINDOW;
    }

    protected override void sendClosingEvent(Player p)
    {
        EventShopClose e = EventShopClose.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
        e.Send();
    }

    /// <summary>
    /// id is an index into the config's ItemList. The method fails with no open shop or with an
    /// index out of range.
    /// </summary>
    private bool PlayerTryToBuyItem(Player p, int id, ushort amount)
    {
        ShopConfig cfg = getConfig(p);
        if (cfg == null) return false;
        if (cfg.ItemList == null || id < 0 || id >= cfg.ItemList.Length) return false;
        ItemBase i = cfg.ItemList[id];
        if (i.IsBuyable)
        {
            // Example: BuyPrice 10, amount 3 and factor 1.25 give 37.5, and the int cast truncates
            // this to 37.
            int price = (int)(i.BuyPrice * amount * cfg.PriceFactor);
            if (p.Gold >= price)
            {
                p.receiveItem(new CountedItem(i, amount), ECauseReason.Buy);
                // Gold is taken as a negative ChangeGoldEvent after the item is granted.
                p.ReceiveEvent(new ChangeGoldEvent((int)-price, ECauseReason.Buy));
                Debug.Log("Buy item [" + id + "] called <" + amount + "x " + i.getName() + ">. Price: " + price + " (" + i.BuyPrice * cfg.PriceFactor + " ea)");
                return true;
            }
            else
            {
                Debug.LogWarning("Not enough money to buy item [" + id + "] called <" + amount + "x " + i.getName() + ">. Price: " + i.BuyPrice * amount + " (" + i.BuyPrice * cfg.PriceFactor + " ea) (Player only have " + p.Gold + ")");
            }
        }
        else
        {
            Debug.LogWarning("Tried to buy item [" + id + "] called <" + i.getName() + "> [NOT BUYABLE]");
        }
        return false;
    }

    /// <summary>
    /// Here id is a backpack slot, not a shop index. An open shop is required, an amount of 0 is
    /// rejected, and the item is not checked against the shop's list.
    /// </summary>
    private bool PlayerTryToSellItem(Player p, int id, ushort amount)
    {
        if (amount < 1) return false;
        ShopConfig cfg = getConfig(p);
        if (cfg == null) return false;
        SlotItem i = p.Backpack.getItemFromSlot(id);
        if (i == null) return false;
        if (i.Item.IsSellable)
        {
            // A false return is logged as an attempt to sell more than the slot holds.
            if (p.removeItem(i.SlotID, amount, ECauseReason.Sell, false))
            {
                // The cast applies to SellPrice alone, before the multiplication by amount.
                p.ReceiveEvent(new ChangeGoldEvent((int)i.Item.SellPrice * amount, ECauseReason.Sell));
                Debug.Log("Sell item [" + id + "] called <" + amount + "x " + i.Item.getName() + ">. Price: " + amount * i.Item.SellPrice + " (" + i.Item.SellPrice + " ea)");
                return true;
            }
            else
            {
                Debug.LogWarning("Tried to sell too many items [" + id + "] called <" + i.Count+ "x " + i.Item.getName() + ">. Price: " + i.Count * i.Item.SellPrice + " (" + i.Item.SellPrice + " ea)");
            }
        }
        else
        {
            Debug.LogWarning("Tried to sell item [" + id + "] called <" + i.Count + "x " + i.Item.getName() + "> [NOT SELLABLE]");
        }
        return false;
    }

    #endregion

    #region General Window Stuff
    public override void OpenWindow(ShopConfig config)
    {
        WindowShop.Instance.setShopName(UIManager.GetLngNPCNameOneLine(config.NPCName));
        WindowShop.Instance.setCurrency(config.CurrencyItem);
        WindowShop.Instance.setFactor(config.PriceFactor);
        // Each item is listed with a count of 1; how many to buy is sent later with BuyItem.
        CountedItem[] itemlist = new CountedItem[config.ItemList.Length];
        for (int i = 0; i < itemlist.Length; ++i)
        {
            itemlist[i] = new CountedItem(config.ItemList[i], 1);
        }
        WindowShop.Instance.setItemList(itemlist);
        WindowShop.Instance.Show();
    }

    public override void CloseWindow()
    {
        WindowShop.Instance.Hide();
    }

    #endregion

    #region Buying
    public void BuyItem(int id, ushort amount)
    {
        BuyItemFor(EntityManager.getCurrentPlayer(), id, amount);
    }
    /// <summary>
    /// The host validates and answers directly, while a client forwards the index and amount to the
    /// server and waits for EventShopAnswer.
    /// </summary>
    public void BuyItemFor(Player p, int id, ushort amount)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            bool isSuccess = PlayerTryToBuyItem(p, id, amount);
            if (p == EntityManager.getCurrentPlayer())
            {
                OnShopAnswer(false, isSuccess);
            }
            else
            {
                EventShopAnswer e = EventShopAnswer.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                e.IsSell = false;
                e.IsSuccess = isSuccess;
                e.Send();
            }
        }
        else
        {
            EventShopBuy e = EventShopBuy.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            e.ID = id;
            e.Amount = amount;
            e.Send();
        }
    }
    #endregion

    #region Selling
    public void SellItem(int id, ushort amount)
    {
        SellItemFor(EntityManager.getCurrentPlayer(), id, amount);
    }
    public void SellItemFor(Player p, int id, ushort amount)
    {
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            bool isSuccess = PlayerTryToSellItem(p, id, amount);
            if (p == EntityManager.getCurrentPlayer())
            {
                OnShopAnswer(true, isSuccess);
            }
            else
            {
                EventShopAnswer e = EventShopAnswer.Create(GameVars.Session.getConnectionFromPlayer(p), Bolt.ReliabilityModes.ReliableOrdered);
                e.IsSell = true;
                e.IsSuccess = isSuccess;
                e.Send();
            }
        }
        else
        {
            EventShopSell e = EventShopSell.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);
            e.ID = id;
            e.Amount = amount;
            e.Send();
        }
    }
    #endregion

    /// <summary>
    /// isSell picks between the buy and sell sound pairs, and isSuccess picks success or fail
    /// within that pair.
    /// </summary>
    public void OnShopAnswer(bool isSell, bool isSuccess)
    {
        if (!isSell)
        {
            if (isSuccess)
            {
                WindowShop.Instance.PlaySound_BuySuccess();
            }
            else
            {
                WindowShop.Instance.PlaySound_BuyFail();
            }
        }
        else if (isSuccess)
        {
            WindowShop.Instance.PlaySound_SellSuccess();
        }
        else
        {
            WindowShop.Instance.PlaySound_SellFail();
        }
    }

}
