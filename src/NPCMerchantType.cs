/*
 * Gives an NPC a shop. GenerateNew lets the virtual fillItemList call addToShop into a scratch
 * list, then freezes it into itemList, stamps the world time and marks the NPC dirty. With no
 * talking lines the shop opens directly; otherwise the base dialog ends in InteractLastLine, which
 * offers the shop. Serialize and Deserialize persist the stock, and stale stock is regenerated on
 * load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[FactoryObject("Merchant")]
public class NPCMerchantType : NPCBaseType {

	public ItemBase[] itemList;
    /// <summary>
    /// Exists only from GenerateNew on, so addToShop should be called from fillItemList.
    /// </summary>
    private List<ItemBase> m_tempList;
    /// <summary>
    /// Measured in TalDoriaWorldGen.WorldSeconds and checked against
    /// CGlobals.TIME_UNTIL_SHOP_REFRESH on load.
    /// </summary>
    private float m_lastGenerateTime;

    public NPCMerchantType(string name)
		:base(name) {
	}

    public virtual float PriceFactor {
        get {
            return 1;
        }
    }

    public override void GenerateNew() {
        this.itemList = null;
        m_tempList = new List<ItemBase>();

        this.fillItemList();

        this.itemList = m_tempList.ToArray();
        m_lastGenerateTime = TalDoriaWorldGen.WorldSeconds;
        this.myNPC.markAsDirty();
    }

    /// <summary>
    /// A null result from CreateItem is ignored, and an item already in the list is not added
    /// twice.
    /// </summary>
    protected void addToShop(ItemBase item) {
        if(item == null)
            return;

        if(!m_tempList.Contains(item)) {
            m_tempList.Add(item);
        }
    }

    /// <summary>
    /// Each threshold is checked on its own; a level 22 NPC gets HealPotion0 to 2 and RepairKit0 to
    /// 3, seven items in all.
    /// </summary>
    protected virtual void fillItemList() {
        this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion0"));
        if(myNPC.Level >= 10) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion1"));
        }
        if(myNPC.Level >= 20) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion2"));
        }
        if(myNPC.Level >= 30) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion3"));
        }
        if(myNPC.Level >= 40) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion4"));
        }
        if(myNPC.Level >= 50) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion5"));
        }

        this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit0"));
        if(myNPC.Level >= 15) {
            this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit1"));
        }
        if(myNPC.Level >= 5) {
            this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit2"));
        }
        if(myNPC.Level >= 20) {
            this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit3"));
        }
        if(myNPC.Level >= 25) {
            this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit4"));
        }
        if(myNPC.Level >= 40) {
            this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit5"));
        }
    }

    public override bool CanBeInteractedWith{
        get {
            return this.itemList != null && this.itemList.Length > 0;
        }
    }

    public override bool Interact(Player p) {
        
        // Any open shop or upgrade window is closed before a new one may be opened.
        BaseManager<ShopWindowManager>.Instance.CloseWindowFor(p);
        BaseManager<UpgradeWindowManager>.Instance.CloseWindowFor(p);
        if(this.myTalkingLines.Length == 0) {
            if(this.itemList.Length == 0) {
                return false;
            }
            this.OpenShop(p);
            return true;
        } else {
            return base.Interact(p);
        }
    }

    /// <summary>
    /// Empty stock shows the last line with no options. Otherwise two options follow, the first
    /// marked with the shop icon, and the answer goes to OnTalkAnswer.
    /// </summary>
    protected override bool InteractLastLine(Player p) {
        if(this.itemList.Length == 0) {
            BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(this.getTalkingHeader(), this.getTalkingLine(p, true), p.Position, null));
        } else {
            BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(this.getTalkingHeader(), this.getTalkingLine(p, false), new string[] { this.getTalkOption(p, 0), this.getTalkOption(p, 1) }, new ushort[] { TextIcon.INTERFACE_SHOP, 0 }, p.Position, OnTalkAnswer));
        }
        return true;
    }

    private void OnTalkAnswer(Player p, int answer) {
        BaseManager<TalkingWindowManager>.Instance.CloseWindowFor(p);
        // Answer 0 is the first, shop-marked option; any other answer only closes the window.
        if(answer == 0) {
            this.OpenShop(p);
        }
    }

    protected void OpenShop(Player p) {
        BaseManager<ShopWindowManager>.Instance.OpenWindowFor(p, new ShopWindowManager.ShopConfig(myNPC.getNameID(), null, this.PriceFactor, this.itemList, p.Position));
    }

    /// <summary>
    /// After the base data come version byte 1, the generation time and the item count, then each
    /// item's type name and own data; Deserialize reads them in the same order.
    /// </summary>
    public override void Serialize(MemoryStream ms) {
		base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)1);
        CUtils.WriteToStream(ms, this.m_lastGenerateTime);
        CUtils.WriteToStream(ms, this.itemList.Length);
        foreach(ItemBase i in this.itemList) {
            if(i == null)
                continue;
            CUtils.WriteToStream(ms, i.GetType().ToString());
            i.Serialize(ms);
        }
	}

	public override void Deserialize(MemoryStream ms) {
		base.Deserialize(ms);
        byte version = CUtils.ReadFromStreamByte(ms);
        if(version >= 0) {
            // Version 0 data has no time field. Its time of 0 makes the check below regenerate
            // once enough world time has passed.
            if(version >= 1) {
                this.m_lastGenerateTime = CUtils.ReadFromStreamFloat(ms);
            } else {
                this.m_lastGenerateTime = 0;
            }
            int count = CUtils.ReadFromStreamInt(ms);
            // A count outside 0 to 100 aborts the load.
            if(count < 0 || count > 100)
                throw new Exception();
            this.itemList = new ItemBase[count];
            for(int i = 0; i < count; i++) {
                // The name written by GetType().ToString() is resolved back to a type, which must
                // be a concrete ItemBase; its stream-taking constructor reads the item's own data.
                Type itemType = Type.GetType(CUtils.ReadFromStreamString(ms));
                if(itemType == null || itemType.IsAbstract || !typeof(ItemBase).IsAssignableFrom(itemType))
                    throw new Exception();
                this.itemList[i] = (ItemBase)Activator.CreateInstance(itemType, new object[]{ms});
            }
            if(TalDoriaWorldGen.WorldSeconds - this.m_lastGenerateTime > CGlobals.TIME_UNTIL_SHOP_REFRESH) {
                this.GenerateNew();
            }
        }
	}
}
