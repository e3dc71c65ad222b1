/*
 * Routes game events between the entities they concern. Listeners register under a key made of a
 * target entity, a stage and an event type, and raiseEvent calls only the listeners for that exact
 * key. EventReceived runs an incoming event through the stages around the target entity's own
 * handler. LivingDie builds kill events when a Living dies and hands experience to players.
 * Listeners can mark an event used or cancelled; EventReceived checks this only on entry, while
 * LivingDie checks it after each stage.
 */
using UnityEngine;
using System.Collections.Generic;

[Manager("Event Manager")]
public class EventManager : BaseManager<EventManager>
{
    /// <summary>
    /// Pre is raised before an entity handles the event and Post after it was used. Final is raised
    /// in between: directly for kills, and through the event's final action for damage and
    /// recovery.
    /// </summary>
    public enum EConditionType : int
    {
        Pre = 0,
        Final,
        Post
    }

    public enum EEventType : int
    {
        // action does something
        DamageInflictedEvent = 0,
        DamageReceivedEvent,
        RecoverEvent,
        ChangeGoldEvent,
        ReceiveXPEvent,
        DieEvent,
        KillEvent,
        // Events that pop up because of something
        InventoryChangedEvent,
        InterfaceToggleEvent,
        Teleport
    }

    // event-conditions describe the event-state and should be a unique dictionary key (as structs are comparable)
    private struct EventCondition
    {
        /// <summary>
        /// The target for this event handler.
        /// For example: only on player X or on all entities?
        /// </summary>
        public WorldEntity Target;

        public EConditionType ConditionType;

        public EEventType EventType;

        public EventCondition(WorldEntity target, EConditionType conditionType, EEventType eventType)
        {
            Target = target;
            ConditionType = conditionType;
            EventType = eventType;
        }
    }

    /// <summary>
    /// Each key is compared by all three fields of the struct. A list is created on the first
    /// addListener for a key and is kept even after it becomes empty.
    /// </summary>
    private Dictionary<EventCondition, List<System.Action<WorldEntity, BaseEvent>>> m_eventListenerList;

    #region Base-Methods

    /// <summary>
    /// The public methods read this table, so OnAwake must have run before any of them is called.
    /// </summary>
    public override void OnAwake()
    {
        m_eventListenerList = new Dictionary<EventCondition, List<System.Action<WorldEntity, BaseEvent>>>();
    }

    #endregion
    
    #region Public

	public void raiseEvent(WorldEntity target, EConditionType cType, EEventType eType, BaseEvent be)
    {
        List<System.Action<WorldEntity, BaseEvent>> list = null;
        if (m_eventListenerList.TryGetValue(new EventCondition(target, cType, eType), out list))
        {
            // Listeners are called from a copy of the list, so one that adds or removes listeners
            // for this key during the call does not disturb the loop; the change takes effect on
            // the next raise.
            System.Action<WorldEntity, BaseEvent>[] arr = list.ToArray();
            foreach (System.Action<WorldEntity, BaseEvent> ac in arr)
            {
                if (ac != null)
                {
                    ac(target, be);
                }
            }
        }
	}

    /// <summary>
    /// Adds a listener for a specific event to the event manager. The event must have 'target' as its target!
    /// </summary>
    /// <param name="target">The WorldEntity targeted by the event.</param>
    /// <param name="cType">The condition of the event - it's current state pretty much.</param>
    /// <param name="eType">The type of the event.</param>
    public void addListener(WorldEntity target,
                            EConditionType cType,
                            EEventType eType,
                            System.Action<WorldEntity, BaseEvent> action)
    {
        List<System.Action<WorldEntity, BaseEvent>> list = null;
        EventCondition ec = new EventCondition(target, cType, eType);

        if (!m_eventListenerList.TryGetValue(ec, out list))
        {
            list = new List<System.Action<WorldEntity, BaseEvent>>();
            m_eventListenerList.Add(ec, list);
        }

        // Adding the same action twice makes it run twice per raise.
        list.Add(action);
    }

    public void remListener(WorldEntity target, EConditionType cType, EEventType eType, System.Action<WorldEntity, BaseEvent> action)
    {
        List<System.Action<WorldEntity, BaseEvent>> list = null;
        if(m_eventListenerList.TryGetValue(new EventCondition(target, cType, eType), out list))
        {
            // List.Remove drops only the first matching entry, so an action added twice needs two
            // removals; an unknown key or action is ignored.
            list.Remove(action);
        }
    }

    /// <summary>
    /// Dispatches on the event's runtime type: damage, recover, gold change or XP. Any other event
    /// type passes through without effect.
    /// </summary>
    public void EventReceived(WorldEntity we, BaseEvent be)
    {
        // An event already used or cancelled is dropped before any listener sees it.
        if(be.IsUsed || be.IsCancelled)
            return;

        if ((be as DamageEvent) is DamageEvent)
        {
            DamageEvent e_dmg = be as DamageEvent;
            
            // The event is marked cancelled, but the Pre listeners and the entity's OnDmgEvent
            // still receive it, with IsCancelled set.
            if (!we.CanReceiveDamage)
                e_dmg.setCancelled(BaseEvent.ECancelReason.Damage_Invulnerable);

            raiseEvent(e_dmg.Sender, EConditionType.Pre, EEventType.DamageInflictedEvent, be);
            raiseEvent(we, EConditionType.Pre, EEventType.DamageReceivedEvent, be);
            // Final listeners are not raised here; they run only when something, such as the
            // entity's handler, calls makeFinal on the event.
            be.setFinalAction(() =>{
                raiseEvent(e_dmg.Sender, EConditionType.Final, EEventType.DamageInflictedEvent, be);
                raiseEvent(we, EConditionType.Final, EEventType.DamageReceivedEvent, be);
            });
            we.OnDmgEvent(e_dmg);
            
            // Post listeners run only if the handler marked the event used.
            if (be.IsUsed)
            {
                raiseEvent(e_dmg.Sender, EConditionType.Post, EEventType.DamageInflictedEvent, be);
                raiseEvent(we, EConditionType.Post, EEventType.DamageReceivedEvent, be);
            }
        }
        else if ((be as RecoverEvent) is RecoverEvent)
        {
            RecoverEvent e_rec = be as RecoverEvent;
            raiseEvent(we, EConditionType.Pre, EEventType.RecoverEvent, be);
            be.setFinalAction(() =>
            {
                raiseEvent(we, EConditionType.Final, EEventType.RecoverEvent, be);
            });
            we.OnRecoverEvent(e_rec);
            if (be.IsUsed)
            {
                raiseEvent(we, EConditionType.Post, EEventType.RecoverEvent, be);
            }
        }
        else if (be as ChangeGoldEvent is ChangeGoldEvent)
        {
            ChangeGoldEvent e_cge = be as ChangeGoldEvent;
            // Gold and XP changes have only a Pre and a Post stage, with no Final.
            raiseEvent(we, EConditionType.Pre, EEventType.ChangeGoldEvent, be);
            we.OnGoldChangeEvent(e_cge);
            if (be.IsUsed)
            {
                raiseEvent(we, EConditionType.Post, EEventType.ChangeGoldEvent, be);
            }
        }
        else if (be as ReceiveXPEvent is ReceiveXPEvent)
        {
            ReceiveXPEvent e_xp = be as ReceiveXPEvent;
            raiseEvent(we, EConditionType.Pre, EEventType.ReceiveXPEvent, be);
            we.OnXPReceivedEvent(e_xp);
            if (be.IsUsed)
            {
                raiseEvent(we, EConditionType.Post, EEventType.ReceiveXPEvent, be);
            }
        }
    }

    /// <summary>
    /// A death with no deadly damage event raises nothing. If the dead Living offers a positive XP
    /// reward, each aggroed player gets a separate kill event and XP. Otherwise a single kill event
    /// is raised for the damage sender and the dead Living.
    /// </summary>
    public void LivingDie(Living who, DamageEvent deadlyEvent)
    {
        if (deadlyEvent == null)
            return;

        IHasXPReward xp = who as IHasXPReward;

        if (xp != null && xp.XPAmount > 0) // only grant xp if the enemy does grant xp
        {
            // get all players
            Player[] arr_pl = xp.getAllAggroedPlayer();
            KillEvent[] arr_raisedEvent = new KillEvent[arr_pl.Length];

            for (int i = 0; i < arr_raisedEvent.Length; i++)
                arr_raisedEvent[i] = new KillEvent(arr_pl[i], who, deadlyEvent.Sender, deadlyEvent);

            // distribute
            // get a group xp modifier (e.g. not calculated per target!)
            float mod = calcGroupMod(arr_pl, who);
            // Each player's event goes through Pre, Final, the XP grant and Post, and at each
            // stage the player's listeners and the dead Living's listeners are both raised. If a
            // listener marks the event used or cancelled during Pre or Final, the rest is skipped
            // for that player only.
            for (int i = 0; i < arr_raisedEvent.Length; i++)
            {
                arr_raisedEvent[i].XPAmount = xp.XPAmount;
                arr_raisedEvent[i].XPMod = mod;
                // The cap is worked out per player, from a helper value for that player and global
                // factors.
                arr_raisedEvent[i].XPMaxPossible = (uint)(CGlobals.PLAYER_XP_MAXFACTOR * (CGlobals.MOBDB_XP_REWARD_FACTOR * LivingHelper.getVioletMobLevel(arr_pl[i]) + CGlobals.MOBDB_XP_REWARD_ADD));

                raiseEvent(arr_pl[i], EConditionType.Pre, EEventType.KillEvent, arr_raisedEvent[i]);
                raiseEvent(who, EConditionType.Pre, EEventType.KillEvent, arr_raisedEvent[i]);

                if (arr_raisedEvent[i].IsUsed || arr_raisedEvent[i].IsCancelled)
                    continue;

                // get the final xp value
                arr_raisedEvent[i].XPFinalAmount = (uint)Mathf.Min((Mathf.Max(1, arr_raisedEvent[i].XPAmount * arr_raisedEvent[i].XPMod)), arr_raisedEvent[i].XPMaxPossible);

                raiseEvent(arr_pl[i], EConditionType.Final, EEventType.KillEvent, arr_raisedEvent[i]);
                raiseEvent(who, EConditionType.Final, EEventType.KillEvent, arr_raisedEvent[i]);

                if (arr_raisedEvent[i].IsUsed || arr_raisedEvent[i].IsCancelled)
                    continue;

                if (arr_raisedEvent[i].XPFinalAmount > 0)
                    arr_pl[i].ReceiveEvent(new ReceiveXPEvent(arr_raisedEvent[i].XPFinalAmount, ECauseReason.EnemyDefeated));

                arr_raisedEvent[i].setUsed();

                raiseEvent(arr_pl[i], EConditionType.Post, EEventType.KillEvent, arr_raisedEvent[i]);
                raiseEvent(who, EConditionType.Post, EEventType.KillEvent, arr_raisedEvent[i]);
            }
        }
        else
        {
            // raise only once 
            KillEvent ke = new KillEvent(deadlyEvent.Sender, who, deadlyEvent.Sender, deadlyEvent);
            raiseEvent(deadlyEvent.Sender, EConditionType.Pre, EEventType.KillEvent, ke);
            raiseEvent(who, EConditionType.Pre, EEventType.KillEvent, ke);

            if (ke.IsUsed || ke.IsCancelled)
                return;

            // This branch has no Final stage and grants no XP; unless a Pre listener marked the
            // event used or cancelled, it is marked used here and Post follows.
            ke.setUsed();

            raiseEvent(deadlyEvent.Sender, EConditionType.Post, EEventType.KillEvent, ke);
            raiseEvent(who, EConditionType.Post, EEventType.KillEvent, ke);
        }
    }

    /// <summary>
    /// Returns one XP multiplier for the whole group. It multiplies every player's modifier against
    /// the dead Living, lowers the result for groups and randomizes it; a null or empty list gives
    /// 0.
    /// </summary>
    private float calcGroupMod(Player[] playerList, Living diedLiving)
    {
        if (playerList == null || playerList.Length == 0)
            return 0.0f;

        // get multiplier for a single player
        float mod = 1.0f;
        foreach (Player p in playerList)
            mod *= LivingHelper.getXPModifier(p, diedLiving);

        // A zero modifier from any one player cancels XP for the whole group. Otherwise three
        // players with a product of 1 get 1 × 2/4 = 0.5, then a random factor between 0.9 and 1.1,
        // which gives 0.45 to 0.55.
        if (mod <= 0)
            return 0;

        // bonus grouping
        if (playerList.Length > 1)
            mod *= 2.0f / (playerList.Length + 1);

        // randomize
        mod *= 0.9f + 0.2f * Random.value;


        return mod;
    }

    #endregion
}
