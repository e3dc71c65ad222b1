/*
 * Holds either a skill or a counted item for a UI slot and keeps its icon, rarity background and
 * cooldown overlay in step with it. The mySkill and myCountedItem setters attach and detach the
 * skill's events and the player's cooldown events whenever the content changes. Assigning
 * myCountedItem also raises OnChangedAmount, which setReference uses to mirror another object's
 * count into this one. Equip, drop, destroy, sell and consume requests go to the current player
 * through mySlotID, so the owning slot must call setSlotID first. The tooltip methods compare the
 * player's damage and toughness with and without the item and build one tooltip, or two for rings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Each item from backack or skill from currentskills implements this script. In-game objects (like skills) have also this script.
public class UISlotObject : MonoBehaviour
{
    /// <summary>
    /// Raised with the new count, or 0 when cleared, on every assignment to myCountedItem.
    /// setReference subscribes this object's setAmount to another object's event.
    /// </summary>
    public Action<ushort> OnChangedAmount;

    /// <summary>
    /// Stays -1 until setSlotID is called. Every player action below passes it as the backpack
    /// slot.
    /// </summary>
    protected int mySlotID = -1;
    private LivingSkill m_mySkill;
    private CountedItem m_cItem;
    private UISlotCooldown m_myCooldown;
    public Image BGRarity;
    public Image TargetImage;
    /// <summary>
    /// Set by tryToSellItem and read later in OnNumberChosen, possibly after the number window
    /// closes. It decides whether a sale needs confirmation.
    /// </summary>
    private bool fastSelling;

    public bool IsSkill
    {
        get
        {
            return m_mySkill != null;
        }
    }

    /// <summary>
    /// Expects a skill to be assigned, since m_mySkill is read directly. Returns false when there
    /// is no current player.
    /// </summary>
    public bool CanCastSkill
    {
        get
        {
            Player p = EntityManager.getCurrentPlayer();
            if (p == null)
                return false;

            return m_mySkill.checkRequirements(p);
        }
    }

    public bool IsItem
    {
        get
        {
            return myCountedItem != null;
        }
    }

    public bool IsConsumable
    {
        get
        {
            // True only for item content whose Item is an ItemConsumable. Skills and empty objects
            // give false.
            return myCountedItem != null && myCountedItem.Item is ItemConsumable;
        }
    }

    public bool IsEquipment
    {
        get
        {
            return myCountedItem != null && myCountedItem.Item is ItemEquipment;
        }
    }

    public ItemConsumable ObjectAsConsumable
    {
        get
        {
            return myCountedItem != null ? myCountedItem.Item as ItemConsumable : null;
        }
    }
    
    public ItemEquipment ObjectAsEquipment
    {
        get
        {
            return myCountedItem != null ? myCountedItem.Item as ItemEquipment : null;
        }
    }

    public string ItemName
    {
        get
        {
            return myCountedItem != null ? myCountedItem.Item.getName() : null;
        }
    }

    public string ItemRarity
    {
        get
        {
            // With no item the junk rarity colour is returned, so callers always get a colour
            // string.
            return myCountedItem != null ? RarityHelper.getHexFromRarity(myCountedItem.Item.Rarity) : RarityHelper.getHexFromRarity(EItemRarity.Junk);
        }
    }

    /// <summary>
    /// The setter unhooks the old skill's power crystal event and the player's cooldown events
    /// before the swap, then hooks the new skill. This stops repeated assignments from stacking
    /// handlers. Assigning null only unhooks.
    /// </summary>
    protected LivingSkill mySkill {
        get {
            return m_mySkill;
        }
        set {
            if (m_mySkill != null) {
                m_mySkill.OnPowerCrystalsUsedChanged -= OnSkillpointsChanged;
                unregisterCooldown();
            }

            m_mySkill = value;

            if (m_mySkill != null) {
                m_mySkill.OnPowerCrystalsUsedChanged += OnSkillpointsChanged;
                registerCooldown();
            }
        }
    }

    void OnSkillpointsChanged(object sender, EventArgs e) {
        updateVisual();
    }

    void OnCooldownStarted(object sender, EventArgs e) {
        updateCooldown();
    }

    void OnCooldownFinished(object sender, EventArgs e) {
        updateCooldown();
    }

    /// <summary>
    /// Cooldown events follow consumables only: the old value is unhooked if it was a consumable,
    /// and the new one is hooked if it is one. OnChangedAmount fires on every assignment, including
    /// null, which reports 0.
    /// </summary>
    protected CountedItem myCountedItem {
        get {
            return m_cItem;
        }
        set {
            CountedItem old = m_cItem;
            if (old != null && old.Item is ItemConsumable) {
                unregisterCooldown();
            }

            m_cItem = value;

            if (OnChangedAmount != null) {
                OnChangedAmount(m_cItem != null ? (ushort)m_cItem.Count : (ushort)0);
            }

            if (m_cItem != null && m_cItem.Item is ItemConsumable) {
                registerCooldown();
            }
        }
    }

    /// <summary>
    /// Replacing the overlay resets the old one, then syncs the new one with the current cooldown
    /// and lets it blink. Assigning the same overlay again does nothing.
    /// </summary>
    protected UISlotCooldown myCooldown {
        get {
            return m_myCooldown;
        }

        set {
            if (m_myCooldown != value) {
                if (m_myCooldown != null) {
                    m_myCooldown.resetCooldown(false);
                }

                m_myCooldown = value;
                updateCooldown();
                if (m_myCooldown != null) {
                    m_myCooldown.tryBlink();
                }
            }
        }
    }

    /// <summary>
    /// Must be set before any player action, because every such call passes mySlotID.
    /// </summary>
    public void setSlotID(int id)
    {
        mySlotID = id;
    }

    /// <summary>
    /// Subscribes to whichever player is current at call time. unregisterCooldown can remove the
    /// handlers only while that same player is still current.
    /// </summary>
    private void registerCooldown() {
        Player p = EntityManager.getCurrentPlayer();
        p.OnCooldownStarted += OnCooldownStarted;
        p.OnCooldownFinished += OnCooldownFinished;
    }

    private void unregisterCooldown() {
        Player p = EntityManager.getCurrentPlayer();
        p.OnCooldownStarted -= OnCooldownStarted;
        p.OnCooldownFinished -= OnCooldownFinished;
    }

    /// <summary>
    /// Re-syncs the overlay when the object becomes active, since cooldown events may have fired
    /// while it was inactive.
    /// </summary>
    void OnEnable() {
        updateCooldown();
    }

    /// <summary>
    /// Clearing the skill unhooks player and skill events, a consumable's cooldown events and the
    /// mirrored reference are unhooked too, so nothing calls into a destroyed object.
    /// </summary>
    void OnDestroy() {
        mySkill = null;
        if (IsConsumable) {
            unregisterCooldown();
        }
        setReference(null);
        myCooldown = null;
    }

    /// <summary>
    /// The item is cleared after the skill is set, so only the skill remains. Clearing the item
    /// also fires OnChangedAmount(0).
    /// </summary>
    public void setSkill(LivingSkill newSkill) {
        mySkill = newSkill;
        myCountedItem = null;

        updateIcon();
    }

    /// <summary>
    /// The item is set before the skill is cleared, so OnChangedAmount reports the new count, and
    /// only the item remains.
    /// </summary>
    public void setItem(CountedItem newItem) {
        myCountedItem = newItem;
        mySkill = null;

        updateIcon();
    }

    public void setCooldown(UISlotCooldown cooldown) {
        myCooldown = cooldown;
    }

    /// <summary>
    /// Equipment icons are looked up by ID and slot, other items by ID, and skills by icon ID. The
    /// background sprite name is "BG" followed by the rarity name. A missing icon falls back to
    /// "_Unknown". With neither item nor skill, the background sprite is left unchanged.
    /// </summary>
    void updateIcon() {
        Sprite icon = null;

        if (IsItem) {
            ItemEquipment eq = myCountedItem.Item as ItemEquipment;
            if (eq != null) {
                icon = BaseManager<SGDataManager>.Instance.LoadIconEquipment(eq.ID, eq.Slot);
            } else {
                icon = BaseManager<SGDataManager>.Instance.LoadIconItem(myCountedItem.Item.ID);
            }
            // BGRarity
            BGRarity.sprite = BaseManager<SGDataManager>.Instance.LoadIcon("BG" + myCountedItem.Item.Rarity.ToString());
        } else if (IsSkill) {
            icon = BaseManager<SGDataManager>.Instance.LoadIconSkill(mySkill.IconID);
            // BGRarity
            BGRarity.sprite = BaseManager<SGDataManager>.Instance.LoadIcon("BG" + mySkill.getRarity().ToString());
        }

        if (icon == null)
        {
            icon = BaseManager<SGDataManager>.Instance.LoadIcon("_Unknown");
        }

        updateCooldown();
        TargetImage.sprite = icon;

    }

    public void updateVisual() {
        updateIcon();
        updateCooldown();
    }

    /// <summary>
    /// Does nothing without an active overlay. A skill takes priority as the cooldown source, and
    /// an item counts only if it implements ICooldownable. If the shared cooldown ID is not
    /// running, the overlay resets. Otherwise it gets the player's time for that ID and the
    /// object's CooldownTime.
    /// </summary>
    private void updateCooldown() {
        if (myCooldown == null || !myCooldown.isActiveAndEnabled) {
            return;
        }

        Player p = EntityManager.getCurrentPlayer();

        ICooldownable cd = mySkill != null ? (ICooldownable)mySkill : null;
        if (cd == null) {
            cd = myCountedItem != null ? myCountedItem.Item as ICooldownable : null;
        }

        if (cd == null || !p.isCoolingDown(cd.SharedCooldownID)) {
            myCooldown.resetCooldown(true);
        } else {
            myCooldown.setCooldown(p.getCooldownTime(cd.SharedCooldownID), cd.CooldownTime);
        }
    }

    /// <summary>
    /// False for skills, empty objects and items that are not ItemEquipment. Otherwise true only
    /// when the item's slot equals slot.
    /// </summary>
    public bool isEquipmentFor(EEquipmentSlot slot)
    {
        if(!IsItem)
        {
            return false;
        }
        ItemEquipment eq = myCountedItem.Item as ItemEquipment;
        if (eq == null)
        {
            return false;
        }

        return eq.Slot == slot;
    }

    /// <summary>
    /// Needs an item to be set. For non-equipment the as-cast hands null to canEquip, so the
    /// player's equipment decides.
    /// </summary>
    public bool isEquippable()
    {
        return EntityManager.getCurrentPlayer().Equipment.canEquip(myCountedItem.Item as ItemEquipment);
    }

    /// <summary>
    /// Unequips the given slot of the current player, whatever this object holds.
    /// </summary>
    public bool moveEquipmentToBackpack(EEquipmentSlot slot)
    {
        Player p = EntityManager.getCurrentPlayer();
        return p.unequipItem(slot);
    }

    public bool equipItem(bool modifier)
    {
        Player p = EntityManager.getCurrentPlayer();
        return p.equipItem(mySlotID, modifier);
    }

    public bool destroyItem(ushort amount)
    {
        Player p = EntityManager.getCurrentPlayer();
        return p.removeItem(mySlotID, amount, ECauseReason.Destroy, false);
    }

    public bool dropItem(ushort amount)
    {
        Player p = EntityManager.getCurrentPlayer();
        return p.dropItem(mySlotID, amount);
    }
    
    /// <summary>
    /// Returns false for empty or unsellable items. Otherwise it returns true at once, because the
    /// sale may still wait on the number window and a confirmation. Holding Left Control, or
    /// selling a junk item, skips the confirmation.
    /// </summary>
    public bool tryToSellItem()
    {
        if(myCountedItem == null || !myCountedItem.Item.IsSellable)
        {
            return false;
        }
        
        // Selling Valuable
        fastSelling = Input.GetKey(KeyCode.LeftControl) || myCountedItem.Item.Rarity == EItemRarity.Junk;

        // A single item skips the number window. Larger stacks open it with the stack count and
        // the item's sell price.
        if (myCountedItem.Count == 1)
        {
            OnNumberChosen(1,null);
        } else
        {
            WindowNumberRequest.Instance.OpenWindow(OnNumberChosen, null, 1, myCountedItem.Count, myCountedItem.Count, (int)myCountedItem.Item.SellPrice);
        }
        return true;
    }
	
	/// <summary>
	/// A negative count stops here. In fast selling the k items are sold at once. Otherwise the
	/// confirmation text gets the "3x "-style prefix for k above one, and k is passed on to
	/// OnSellItem.
	/// </summary>
	void OnNumberChosen(int k, object value)
	{
		if (k < 0) return;

        if (!fastSelling)
        {
            WindowDialog.Instance.OpenConfirmation(CUtils.Format(UIManager.GetLngInterface("Backpack.SellItem"), (k > 1 ? k + "x " : "") + myCountedItem.Item.getName(), RarityHelper.getHexFromRarity(myCountedItem.Item.Rarity)), OnSellItem, k);
        } else
        {
            OnSellItem(true, k);
        }
	}

	void OnSellItem(bool b, object value)
	{
		// A declined confirmation ends here. The count comes back from the dialog as an object and
		// is narrowed to ushort for the shop manager.
		if (!b) return;
		int amount = (int)value;
		BaseManager<ShopWindowManager>.Instance.SellItem(mySlotID, (ushort)amount);
	}

    /// <summary>
    /// Requires a skill. It is cast by ID at the player's current ground target.
    /// </summary>
    public bool castSkill(Player p)
    {
        return p.castSkill(mySkill.ID,p.getGroundTarget());
    }

    /// <summary>
    /// The player consumes from mySlotID, then the overlay is refreshed so a cooldown started by
    /// the use shows at once.
    /// </summary>
    public bool useConsumableAt(int slotid, Player p)
    {
        bool r = p.useConsumableAt(mySlotID);
        updateCooldown();
        return r;
    }

    /// <summary>
    /// Returns false when the content is not a consumable. Otherwise the item itself, not a slot,
    /// is handed to the player.
    /// </summary>
    public bool useConsumable(Player p)
    {
        ItemConsumable consume = myCountedItem != null ? myCountedItem.Item as ItemConsumable : null;
        if (consume == null)
        {
            return false;
        }

        bool r = p.useConsumable(consume);
        updateCooldown();
        return r;
    }

    /// <summary>
    /// Copies through the setters, so this object gets its own event subscriptions rather than
    /// sharing the other's. Because the item is set last, an item clone's final OnChangedAmount
    /// reports the item's count.
    /// </summary>
    public void cloneFrom(UISlotObject other)
    {
        mySkill = other.mySkill;
        myCountedItem = other.myCountedItem;

        updateIcon();
    }

    /// <summary>
    /// An unequipped ring gets special handling. If a ring slot is free, one tooltip is built, with
    /// alternative set only when a ring is already worn: no ring worn gives false, one worn gives
    /// true. If both ring slots are full, two tooltips are built, with alternative false and then
    /// true. Every other case gives one tooltip with alternative false.
    /// </summary>
    public UITooltipCreaterBase[] createTooltip(Canvas canvas) {
        Player p = EntityManager.getCurrentPlayer();

        ItemEquipment eq = myCountedItem != null ? myCountedItem.Item as ItemEquipment : null;
        if(eq != null && !p.Equipment.hasEquipped(eq) && eq.Slot == EEquipmentSlot.Ring)
        {
            if(p.Equipment.hasSpace(EEquipmentSlot.Ring))
            {
                return new UITooltipCreaterBase[] { internCreateTooltip(canvas, p.Equipment.hasEquipped(EEquipmentSlot.Ring) ? true : false) };
            } else
            {
                return new UITooltipCreaterBase[] { internCreateTooltip(canvas, false), internCreateTooltip(canvas, true) };
            }
        }
        else
        {
            return new UITooltipCreaterBase[] { internCreateTooltip(canvas, false) };
        }
    }

    /// <summary>
    /// Types are tested in a fixed order: weapon, offhand, other equipment, random equipment,
    /// consumable, upgrade, then plain item, and the first match wins. Compare values are the stat
    /// with a temporary equipment clone minus the current stat. For example, damage 40 now and 55
    /// with the clone gives +15. Returns null for an empty object.
    /// </summary>
    private UITooltipCreaterBase internCreateTooltip(Canvas canvas, bool alternative)
    {
        Player p = EntityManager.getCurrentPlayer();

        if (IsItem)
        {
            ItemWeapon weapon = myCountedItem.Item as ItemWeapon;
            if (weapon != null)
            {
                float currentDamage = p.getHelperAttribute(EHelperAttribute.Damage);
                float currentToughness = p.getHelperAttribute(EHelperAttribute.Toughness);

                float newDamage = currentDamage;
                float newToughness = currentToughness;

                // An item that is already worn keeps new equal to current, so both differences are
                // 0.
                if (!p.Equipment.hasEquipped(weapon))
                {
                    ItemEquipmentContainer con = p.Equipment.createTempCloneWith(weapon, alternative);
                    newDamage = p.getHelperAttribute(EHelperAttribute.Damage, con);
                    newToughness = p.getHelperAttribute(EHelperAttribute.Toughness, con);
                }

                UITooltipCreaterWeapon obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterWeapon>(); ;

                if (!p.Equipment.canEquipWeaponType(weapon.WeaponType))
                {
                    obj.warnClass();
                }

                if (!p.Equipment.hasCorrectLevelFor(weapon))
                {
                    obj.warnLevel();
                }

                if (weapon.IsBroken)
                {
                    obj.warnBroken();
                }

                obj.setCompareValues(newDamage - currentDamage, newToughness - currentToughness);
                obj.prepareTooltip(myCountedItem);

                return obj;
            }
            else
            {
                ItemOffhand offhand = myCountedItem.Item as ItemOffhand;
                if (offhand != null)
                {
                    float currentDamage = p.getHelperAttribute(EHelperAttribute.Damage);
                    float currentToughness = p.getHelperAttribute(EHelperAttribute.Toughness);

                    float newDamage = currentDamage;
                    float newToughness = currentToughness;

                    if (!p.Equipment.hasEquipped(offhand))
                    {
                        ItemEquipmentContainer con = p.Equipment.createTempCloneWith(offhand, alternative);
                        newDamage = p.getHelperAttribute(EHelperAttribute.Damage, con);
                        newToughness = p.getHelperAttribute(EHelperAttribute.Toughness, con);
                    }

                    UITooltipCreaterOffhand obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterOffhand>(); ;

                    if (!p.Equipment.canEquipOffhandType(offhand.OffhandType))
                    {
                        obj.warnClass();
                    }

                    if (!p.Equipment.hasCorrectLevelFor(offhand))
                    {
                        obj.warnLevel();
                    }

                    if (offhand.IsBroken)
                    {
                        obj.warnBroken();
                    }

                    obj.setCompareValues(newDamage - currentDamage, newToughness - currentToughness);
                    obj.prepareTooltip(myCountedItem);

                    return obj;
                }
                else
                {
                    ItemEquipment equipment = myCountedItem.Item as ItemEquipment;
                    if (equipment != null)
                    {
                        float currentDamage = p.getHelperAttribute(EHelperAttribute.Damage);
                        float currentToughness = p.getHelperAttribute(EHelperAttribute.Toughness);

                        float newDamage = currentDamage;
                        float newToughness = currentToughness;

                        if (!p.Equipment.hasEquipped(equipment))
                        {
                            ItemEquipmentContainer con = p.Equipment.createTempCloneWith(equipment, alternative);
                            newDamage = p.getHelperAttribute(EHelperAttribute.Damage, con);
                            newToughness = p.getHelperAttribute(EHelperAttribute.Toughness, con);
                        }


                        UITooltipCreaterEquipment obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterEquipment>();
                        if (!p.Equipment.canEquipEquipmentType(equipment.EquipmentClass))
                        {
                            obj.warnClass();
                        }

                        if (!p.Equipment.hasCorrectLevelFor(equipment))
                        {
                            obj.warnLevel();
                        }

                        if (equipment.IsBroken)
                        {
                            obj.warnBroken();
                        }

                        obj.setCompareValues(newDamage - currentDamage, newToughness - currentToughness);
                        obj.prepareTooltip(myCountedItem);

                        return obj;
                    }
                    else
                    {
                        ItemRandomEquipment equipment2 = myCountedItem.Item as ItemRandomEquipment;
                        if (equipment2 != null)
                        {

                            UITooltipCreaterRandomEquipment obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterRandomEquipment>();
                            if (!p.Equipment.canEquipEquipmentType(equipment2.EquipmentClass))
                            {
                                obj.warnClass();
                            }

                            // Random equipment checks the level directly against the player's
                            // Level rather than through hasCorrectLevelFor, and it gets no compare
                            // values.
                            if (p.Level < equipment2.LevelRequirement)
                            {
                                obj.warnLevel();
                            }

                            obj.prepareTooltip(myCountedItem);

                            return obj;
                        }
                        else
                        {
                            ItemConsumable consume = myCountedItem.Item as ItemConsumable;
                            if (consume != null)
                            {
                                UITooltipCreaterConsumable obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterConsumable>();
                                if (p.Level < consume.LevelRequirement)
                                {
                                    obj.warnLevel();
                                }

                                obj.prepareTooltip(myCountedItem);

                                return obj;
                            }
                            else if(myCountedItem.Item as ItemUpgrade != null)
                            {
                                UITooltipCreaterUpgrade obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterUpgrade>();
                                obj.prepareTooltip(myCountedItem);

                                return obj;
                            } else
                            {
                                UITooltipCreaterItem obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterItem>();
                                obj.prepareTooltip(myCountedItem);

                                return obj;
                            }
                        }
                    }
                } 
            }
        } else if (IsSkill)
        {
            // Skills get a single skill tooltip without warnings or compare values.
            UITooltipCreaterSkill obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterSkill>();
            obj.prepareTooltip(mySkill);
            return obj;
        }

        return null;
    }

    /// <summary>
    /// Builds tooltips for the items the hovered one would replace, in a first and an alternative
    /// pass, and keeps whichever are non-null. Returns null, not an empty array, when neither pass
    /// yields one.
    /// </summary>
    public UITooltipCreaterBase[] createHelperTooltip(Canvas canvas)
    {
        UITooltipCreaterBase first = internCreateHelperTooltip(canvas, false);
        UITooltipCreaterBase second = internCreateHelperTooltip(canvas, true);
        
        if(first != null && second != null)
        {
            return new UITooltipCreaterBase[] { first, second };
        } else if(first != null && second == null)
        {
            return new UITooltipCreaterBase[] { first };
        } else if(first == null && second != null)
        {
            return new UITooltipCreaterBase[] { second };
        } else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null unless the target slot is taken by another item. A worn item or a free slot
    /// leaves nothing to compare against. Skills and plain items also give null.
    /// </summary>
    private UITooltipCreaterBase internCreateHelperTooltip(Canvas canvas, bool alternative)
    {
        Player p = EntityManager.getCurrentPlayer();

        if (IsItem)
        {
            ItemWeapon weapon = myCountedItem.Item as ItemWeapon;
            // Weapons and offhands have only one slot, so the alternative pass skips them; of the rest only rings have a second slot.
            if (weapon != null && !alternative)
            {
                if (p.Equipment.hasEquipped(weapon) || p.Equipment.hasSpace(weapon.Slot))
                {
                    return null;
                }
                else
                {
                    // olditem is the worn weapon this one would replace. The warnings judge that
                    // worn item, it is wrapped as a stack of one, and warnEquipped marks it as the
                    // current piece.
                    ItemEquipment olditem = p.Equipment.getEquipment(weapon.Slot);

                    UITooltipCreaterWeapon obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterWeapon>();

                    if (!EntityManager.getCurrentPlayer().Equipment.canEquip(olditem))
                    {
                        obj.warnClass();
                    }

                    if (!EntityManager.getCurrentPlayer().Equipment.hasCorrectLevelFor(olditem))
                    {
                        obj.warnLevel();
                    }

                    if (olditem.IsBroken)
                    {
                        obj.warnBroken();
                    }


                    obj.warnEquipped();
                    obj.prepareTooltip(new CountedItem(olditem, 1));

                    return obj;
                }

            }
            else
            {
                ItemOffhand offhand = myCountedItem.Item as ItemOffhand;
                if (offhand != null && !alternative)
                {
                    if (p.Equipment.hasEquipped(offhand) || p.Equipment.hasSpace(offhand.Slot))
                    {
                        return null;
                    }
                    else
                    {
                        ItemEquipment olditem = p.Equipment.getEquipment(offhand.Slot);

                        UITooltipCreaterOffhand obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterOffhand>();

                        if (!EntityManager.getCurrentPlayer().Equipment.canEquip(olditem))
                        {
                            obj.warnClass();
                        }

                        if (!EntityManager.getCurrentPlayer().Equipment.hasCorrectLevelFor(olditem))
                        {
                            obj.warnLevel();
                        }

                        if (olditem.IsBroken)
                        {
                            obj.warnBroken();
                        }


                        obj.warnEquipped();
                        obj.prepareTooltip(new CountedItem(olditem, 1));

                        return obj;
                    }

                }
                else
                {
                    ItemEquipment equipment = myCountedItem.Item as ItemEquipment;
                    // Non-ring equipment takes part only in the first pass. Rings also take part
                    // in the alternative pass.
                    if (equipment != null && (!alternative || equipment.Slot == EEquipmentSlot.Ring))
                    {
                        if (p.Equipment.hasEquipped(equipment) || p.Equipment.hasSpace(equipment.Slot))
                        {
                            return null;
                        }
                        else
                        {
                            // In the alternative pass a ring compares against the second ring
                            // slot. With both ring slots full, the first tooltip shows the Ring
                            // item and the second shows the Ring2 item, flagged by
                            // warnAlternative.
                            EEquipmentSlot otherSlot = equipment.Slot;
                            if(otherSlot == EEquipmentSlot.Ring && alternative)
                            {
                                otherSlot = EEquipmentSlot.Ring2;
                            }
                            ItemEquipment olditem = p.Equipment.getEquipment(otherSlot);

                            UITooltipCreaterEquipment obj = UITooltipCreaterBase.createTooltip(canvas).AddComponent<UITooltipCreaterEquipment>();

                            if (!EntityManager.getCurrentPlayer().Equipment.canEquip(olditem))
                            {
                                obj.warnClass();
                            }

                            if (!EntityManager.getCurrentPlayer().Equipment.hasCorrectLevelFor(olditem))
                            {
                                obj.warnLevel();
                            }

                            if (olditem.IsBroken)
                            {
                                obj.warnBroken();
                            }

                            if (alternative)
                            {
                                obj.warnAlternative();
                            }


                            obj.warnEquipped();
                            obj.prepareTooltip(new CountedItem(olditem, 1));

                            return obj;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Instantiates the "Icon" UI prefab and returns its UISlotObject component. GetComponent
    /// yields null if the prefab lacks one.
    /// </summary>
    public static UISlotObject createSlotObject()
    {
        GameObject itemicon = GameObject.Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("Icon"));
        return itemicon.GetComponent<UISlotObject>();
    }

    /// <summary>
    /// Keeps the same item but wraps it in a new CountedItem with the given count, which raises
    /// OnChangedAmount again. It needs an item to be set. This is the handler setReference hooks,
    /// so a referenced object's count change flows into this one.
    /// </summary>
    public void setAmount(ushort m_amount)
    {
        this.myCountedItem = new CountedItem(myCountedItem.Item,m_amount);
    }

    /// <summary>
    /// Returns the total of this item ID across the player's backpack, not this stack's count. An
    /// empty object or a skill reports 1.
    /// </summary>
    public int getAmount()
    {
        // not equipment
        if (myCountedItem == null)
        {
            return 1;
        }

        Player p = EntityManager.getCurrentPlayer();
        int a = p.Backpack.CountItem(myCountedItem.ID);

        return a;
    }

    /// <summary>
    /// Returns this stack's own count, or 1 when no item is held. OnClick uses it to decide whether
    /// to ask for a number.
    /// </summary>
    public int getStackAmount()
    {
        if (myCountedItem == null)
        {
            return 1;
        }

        return myCountedItem.Count;
    }

    UISlotObject m_myReference;

    /// <summary>
    /// Moves the setAmount subscription from the old reference to the new one, so only one source
    /// feeds this object. Passing null just detaches.
    /// </summary>
    public void setReference(UISlotObject obj)
    {
        if(m_myReference != null)
        {
            m_myReference.OnChangedAmount -= setAmount;
        }

        m_myReference = obj;

        if(m_myReference != null)
        {
            m_myReference.OnChangedAmount += setAmount;
        }
    }

    /// <summary>
    /// Returns the item ID first, then the skill ID, or null when the object is empty.
    /// </summary>
    public string getID()
    {
        if(myCountedItem != null)
        {
            return myCountedItem.Item.ID;
        }
        else if(mySkill != null)
        {
            return mySkill.ID;
        }
        return null;
    }
}
