/*
 * Drives one attack of an AI-controlled mob through a fixed sequence of sub-states, with each
 * timed phase counting down a duration copied from an AttackConfig. nextState moves one step
 * forward and loads the timer for the state it enters. Wait spends the in-game frame delta on the
 * current timer and advances once the timer drops below zero, while IsReady spends the delta
 * without advancing. DoAttack feeds an attack input to an AIAdapter, and checkCondition tests the
 * mob against the attached Condition.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class AttackBehaviour {
    /// <summary>
    /// States run in declared order; GetIntoReach has no timer and leaves only through an explicit
    /// nextState call, and Finished is terminal.
    /// </summary>
    public enum SubState {
        GetIntoReach = 0,
        WaitAndWalk = 1,
        WaitBeforeAttack = 2,
        Execution = 3,
        WaitAfterAttack = 4,
        Finished = 5,
    }

    private Condition m_condition;
    private AttackConfig m_attackConfig;
    /// <summary>
    /// Countdown timers in seconds of in-game time, one per timed state; each is filled only when
    /// nextState enters its state.
    /// </summary>
    private float m_waitAndWalk, m_waitBefore, m_waitExecution, m_waitAfter;
    private SubState state = SubState.GetIntoReach;


    /// <summary>
    /// Defaults to a Condition with only a chance of 1 and no life, mana or stamina limits, so
    /// checkCondition returns true for any mob.
    /// </summary>
    public AttackBehaviour(AttackConfig attackconfig) : this(new Condition(1), attackconfig) {

    }

    public AttackBehaviour(Condition condition, AttackConfig attackconfig) {
        m_condition = condition;
        m_attackConfig = attackconfig;
    }

    public AttackConfig AttackCFG {
        get { return m_attackConfig; }
    }

    public SubState CurrentState {
        get { return this.state; }
        // Setting the state directly does not reload its timer, so the timer keeps whatever it
        // last held, or zero if that state was never entered.
        set { this.state = value; }
    }

    /// <summary>
    /// Finished has no case, so calling this after the last phase leaves the state unchanged.
    /// </summary>
    public void nextState() {
        switch (this.state) {
            case SubState.GetIntoReach:
                this.state = SubState.WaitAndWalk;
                m_waitAndWalk = this.AttackCFG.WaitAndWalk;
                break;
            case SubState.WaitAndWalk:
                this.state = SubState.WaitBeforeAttack;
                m_waitBefore = this.AttackCFG.WaitBefore;
                break;
            case SubState.WaitBeforeAttack:
                this.state = SubState.Execution;
                m_waitExecution = this.AttackCFG.ExecutionDuration;
                break;
            case SubState.Execution:
                this.state = SubState.WaitAfterAttack;
                m_waitAfter = this.AttackCFG.WaitAfter;
                break;
            case SubState.WaitAfterAttack:
                this.state = SubState.Finished;
                break;
        }
    }

    /// <summary>
    /// A plain attack presses the attack input through the adapter; an attack with an ability name
    /// only logs a message and sends no input.
    /// </summary>
    public void DoAttack(Mob mob, AIAdapter adapter) {
        if (!m_attackConfig.isAbility) {
            adapter.changeInput(AdapterNames.ACTION_ATTACK, true, true);
        } else {
            Debug.Log("DoAttack: NYI");
        }
    }

    /// <summary>
    /// Example: WaitBefore 0.5 with a delta of 0.2 per call gives 0.3, then 0.1, then -0.1, so the
    /// third call moves to Execution and loads ExecutionDuration. A zero duration advances on the
    /// first call with a positive delta. GetIntoReach and Finished are left untouched.
    /// </summary>
    public void Wait() {
        switch (this.state) {
            case SubState.WaitAndWalk:
                m_waitAndWalk -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                if (m_waitAndWalk < 0) nextState();
                break;
            case SubState.WaitBeforeAttack:
                m_waitBefore -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                if (m_waitBefore < 0) nextState();
                break;
            case SubState.Execution:
                m_waitExecution -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                if (m_waitExecution < 0) nextState();
                break;
            case SubState.WaitAfterAttack:
                m_waitAfter -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                if (m_waitAfter < 0) nextState();
                break;
        }
    }

    /// <summary>
    /// Unlike Wait this never changes state, but it still subtracts the delta, so calling both Wait
    /// and IsReady in one frame drains the timer twice. GetIntoReach and Finished return false.
    /// </summary>
    public bool IsReady() {
        switch (this.state) {
            case SubState.WaitAndWalk:
                m_waitAndWalk -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                return m_waitAndWalk < 0;
            case SubState.WaitBeforeAttack:
                m_waitBefore -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                return m_waitBefore < 0;
            case SubState.Execution:
                m_waitExecution -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                return m_waitExecution < 0;
            case SubState.WaitAfterAttack:
                m_waitAfter -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                return m_waitAfter < 0;
        }
        return false;
    }

    public bool checkCondition(Mob mob) {
        return m_condition.checkCondition(mob);
    }

    //--------------------------------------
    //  Attack Config
    //--------------------------------------

    public class Condition {
        /// <summary>
        /// Chance is stored but not read by checkCondition.
        /// </summary>
        public float Chance;
        private float m_minLife, m_maxLife, m_mana, m_stamina;

        public Condition(float chance) : this(chance, 0, 0, 0, 0) { }
        public Condition(float chance, float minLife, float maxLife) : this(chance, minLife, maxLife, 0, 0) { }
        public Condition(float chance, float minLife, float maxLife, float mana, float stamina) {
            this.Chance = chance;
            this.m_minLife = minLife;
            this.m_maxLife = maxLife;
            this.m_mana = mana;
            this.m_stamina = stamina;
        }

        /// <summary>
        /// Each limit is skipped when its value is 0 or less. Example: minLife 0 and maxLife 0.5
        /// with 30 of 100 health gives 0.3, inside the range, so the life test passes. Mana and
        /// stamina are minimum current values.
        /// </summary>
        public bool checkCondition(Mob mob) {
            bool result = true;
            if (result && m_maxLife > 0) {
                // With a BaseValue of 0 the float division yields infinity or NaN, and the range
                // test then fails.
                float life = mob.HealthStat.CurrentValue / mob.HealthStat.BaseValue;
                result = m_minLife <= life && life <= m_maxLife;
            }
            if (result && m_mana > 0) {
                result = mob.ManaStat.CurrentValue >= m_mana;
            }
            if (result && m_stamina > 0) {
                result = mob.StaminaStat.CurrentValue >= m_stamina;
            }
            return result;
        }
    }

    public class AttackConfig {
        public string AbilityName;
        public float DistanceToMove, DistanceToAttack;
        /// <summary>
        /// Durations in seconds of in-game time that nextState copies into the matching timers.
        /// </summary>
        public float WaitAndWalk, WaitBefore, ExecutionDuration, WaitAfter;

        public AttackConfig(float distanceToMove, float distanceToAttack, float waitAndwalk, float waitBefore, float executionDuration, float waitAfter) : this(distanceToMove, distanceToAttack, waitAndwalk, waitBefore, executionDuration, waitAfter, null) {
        }

        public AttackConfig(float distanceToMove, float distanceToAttack, float waitAndWalk, float waitBefore, float executionDuration, float waitAfter, string abilityName) {
            this.DistanceToMove = distanceToMove;
            this.DistanceToAttack = distanceToAttack;
            this.WaitAndWalk = waitAndWalk;
            this.WaitBefore = waitBefore;
            this.ExecutionDuration = executionDuration;
            this.WaitAfter = waitAfter;
            this.AbilityName = abilityName;
        }

        /// <summary>
        /// A null or empty AbilityName marks a plain attack, which is what the six-argument
        /// constructor produces.
        /// </summary>
        public bool isAbility {
            get { return !string.IsNullOrEmpty(AbilityName); }
        }
    }
}
