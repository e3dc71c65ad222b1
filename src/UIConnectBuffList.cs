/*
 * Keeps one buff slot per visible buff of the player, keyed by the buff's unique ID. OnInit
 * subscribes to the player's buff list event and runs a full refresh at once. Each refresh
 * reconciles the slots with the current list, while per-buff duration and stack handlers update
 * only the matching slot. OnDeinit detaches these handlers from every buff still in the player's
 * list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UIConnectBuffList : UIAutoFill {

    /// <summary>
    /// Slots by UniqueBuffID; only OnBuffListChanged adds or removes entries.
    /// </summary>
    private Dictionary<int, UIBuffSlot> m_buffSlots;

    public override void OnAwake() {
        m_buffSlots = new Dictionary<int, UIBuffSlot>();
    }

    public override void OnInit() {
        myPlayer.OnBuffListChanged += OnBuffListChanged;

        // Null event args are enough, because the handler only reads the sender.
        OnBuffListChanged(myPlayer, null);
    }

    public override void OnDeinit() {
        myPlayer.OnBuffListChanged -= OnBuffListChanged;

        for (int i = 0; i < myPlayer.BuffCount; i++) {
            BaseBuff buff = myPlayer.getBuffFromList(i);
            buff.OnDurationChanged -= OnDurationChanged;
            BaseStackableBuff stackableBuff = buff as BaseStackableBuff;
            if (stackableBuff != null) {
                stackableBuff.OnStacksChanged -= OnStacksChanged;
            }
        }
    }

    private void OnBuffListChanged(object sender, EventArgs e) {
        Player p = sender as Player;

        if (p == null) {
            return;
        }

        // Every known ID starts as a deletion candidate, and each visible buff strikes its own
        // out, so the IDs left belong to buffs that are gone or now hidden.
        List<int> toDelete = new List<int>();

        foreach (int id in m_buffSlots.Keys) {
            toDelete.Add(id);
        }

        for (int i = 0; i < p.BuffCount; i++) {

            BaseBuff buff = p.getBuffFromList(i);

            // A hidden buff keeps its ID in toDelete, so a slot shown for it earlier is destroyed
            // below.
            if (buff.IsHidden) {
                continue;
            }

            toDelete.Remove(buff.UniqueBuffID);

            bool isNew = false;
            UIBuffSlot slot;

            if (!m_buffSlots.TryGetValue(buff.UniqueBuffID, out slot)) {
                slot = UIBuffSlot.create();
                isNew = true;
            }

            Sprite s = BaseManager<SGDataManager>.Instance.LoadIconSkill(buff.IconID);

            // An icon that fails to load falls back to the "_Unknown" icon.
            if (s == null) {
                s = BaseManager<SGDataManager>.Instance.LoadIcon("_Unknown");
            }

            slot.Icon.sprite = s;
            // The handler is removed before it is added, so each buff holds it at most once.
            buff.OnDurationChanged -= OnDurationChanged;
            buff.OnDurationChanged += OnDurationChanged;
            slot.setDuration(buff.Duration, buff.RemainingTime);

            BaseStackableBuff stackableBuff = buff as BaseStackableBuff;

            if (stackableBuff != null) {

                stackableBuff.OnStacksChanged -= OnStacksChanged;
                stackableBuff.OnStacksChanged += OnStacksChanged;
                slot.setStackAmounts(stackableBuff.CurrentStacks);

            } else {
                // Buffs that cannot stack show a stack count of 1.
                slot.setStackAmounts(1);
            }

            slot.setPositive(buff.IsPositive);
            slot.setTooltip(buff.getTooltipHeader(), buff.getTooltipLine());

            // Passing false keeps the slot's local layout values instead of preserving its world
            // position.
            slot.transform.SetParent(transform, false);

            // A new slot enters the map only after it is fully set up; existing slots were updated
            // in place.
            if (isNew) {
                m_buffSlots.Add(buff.UniqueBuffID, slot);
            }

        }

        foreach (int toDestroy in toDelete) {
            // Guards against a slot or its GameObject that was already destroyed, but the map
            // entry is removed either way.
            if (m_buffSlots[toDestroy] != null && m_buffSlots[toDestroy].gameObject != null) {
                GameObject.Destroy(m_buffSlots[toDestroy].gameObject);
            }

            m_buffSlots.Remove(toDestroy);
        }
    }

    private void OnDurationChanged(object sender, EventArgs e) {
        BaseBuff b = sender as BaseBuff;
        if (b == null) {
            return;
        }

        UIBuffSlot slot;

        // Events from a buff that has no slot are ignored.
        if (m_buffSlots.TryGetValue(b.UniqueBuffID, out slot)) {
            slot.setDuration(b.Duration, b.RemainingTime);
        }
    }

    private void OnStacksChanged(object sender, EventArgs e) {
        BaseStackableBuff b = sender as BaseStackableBuff;
        if (b == null) {
            return;
        }

        UIBuffSlot slot;

        if (m_buffSlots.TryGetValue(b.UniqueBuffID, out slot)) {
            slot.setStackAmounts(b.CurrentStacks);
        }
    }
}
