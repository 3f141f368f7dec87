using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opponent that adds counterattacks, healing and difficulty-paced attacks to the base blocking
/// logic.
/// </summary>
public class AggressiveAutoplayer : Autoplayer
{
    private const float emergencyLevel = 0.1f;
    private const float oscillationFactor = 1f;
    private float actionFrequency;
    private List<FightAction> healingActions = new List<FightAction>();
    private List<FightAction> orderedAttacks = new List<FightAction>();
    private Dictionary<FightAction, bool> blockBreaker = new Dictionary<FightAction, bool>();
    private Dictionary<FightAction, float> healingPower = new Dictionary<FightAction, float>();
    private Dictionary<FightAction, float> powerTable = new Dictionary<FightAction, float>();
    public AggressiveAutoplayer(Fighter _self, Fighter _other, Controller _controller) : base(_self, _other, _controller)
    {
        FightEvent fightEvent = (FightEvent)GameEvents.Singleton.currentEvent;
        // Assumes the current event is a fight. Difficulty 0..1 maps to 1.5..3 attack attempts per
        // second; for example, 0.5 gives 2.25.
        this.actionFrequency = Mathf.Lerp(1.5f, 3f, fightEvent.difficulty);
        foreach (FightAction current in _self.actionFigure.ValidActions)
        {
            List<ActionEffect> list = new List<ActionEffect>();
            list.AddRange(current.OnStart);
            list.AddRange(current.OnFulfill);
            list.AddRange(current.OnSecondaryFulfill);
            list.AddRange(current.OnComplete);
            bool flag = false;
            bool flag2 = false;
            bool flag3 = false;
            float num = 0f;
            foreach (ActionEffect current2 in list)
            {
                if (current2.Type == ActionEffectType.Heal)
                {
                    flag = true;
                    num += current2.Value;
                }
                flag2 |= (current2.Type == ActionEffectType.Hurt);
                flag3 |= (current2.Type == ActionEffectType.SpendCurrency);
                if (current2.Type == ActionEffectType.Hurt)
                {
                    // Sorting reads this table for every attack, keyed by its Hurt value. When
                    // several exist, the last one wins.
                    this.powerTable[current] = current2.Value;
                }
            }
            if (flag)
            {
                this.healingActions.Add(current);
                this.healingPower[current] = num;
            }
            if (flag2)
            {
                this.orderedAttacks.Add(current);
                int num2 = 0;
                foreach (ActionEffect current3 in current.OnBlocked)
                {
                    if (current3.Type == ActionEffectType.SpendCurrencyOther)
                    {
                        // Adds up the block currency this move drains when blocked. More than 1
                        // makes it a block breaker, which is still tried into a matching block.
                        num2 += ((current3.StringParameter == "block") ? Mathf.RoundToInt(current3.Value) : 0);
                    }
                }
                this.blockBreaker[current] = (num2 > 1);
            }
        }
        // Sorted by damage, smallest first.
        this.orderedAttacks.Sort(new Comparison<FightAction>(this.CompareFightActions));
    }
    private int CompareFightActions(FightAction _a, FightAction _b)
    {
        float num = this.powerTable[_a];
        float num2 = this.powerTable[_b];
        return num.CompareTo(num2);
    }
    private void performRandomAttack(bool ignoreCurrent)
    {
        bool flag = false;
        List<FightAction> list = new List<FightAction>();
        foreach (FightAction current in this.orderedAttacks)
        {
            bool flag2 = true;
            // An unrepeatable move is not picked while it is already this fighter's current
            // action.
            flag2 = !(current.unrepeatable && this.self.currentAction != null && this.self.currentAction.action == current);
            if (flag2)
            {
                flag2 = this.controller.mayPerformAction(this.self, this.other, current, ignoreCurrent);
            }
            FightAction otherOutgoingAction = (this.other.currentAction == null) ? null : this.other.currentAction.action;
            // Drops attacks that the opponent's current block covers in the same domain.
            if (flag2 && !this.blockBreaker[current] && otherOutgoingAction != null)
            {
                bool flag3 = this.other.isBlocking && otherOutgoingAction.domain == current.domain;
                flag |= flag3;
                flag2 = !flag3;
            }
            // Ice magic is not used on an opponent who is already frozen.
            if (flag2 && current.tag.Equals("enemyIcemagic") && this.other.currentAction != null && this.other.currentAction.action.tag.Equals("frozen"))
            {
                flag2 = false;
            }
            if (flag2 && otherOutgoingAction != null)
            {
                bool flag4 = this.other.isDodging && otherOutgoingAction.dodgeDomain == current.domain;
                flag |= flag4;
                flag2 = !flag4;
            }
            if (flag2)
            {
                list.Add(current);
            }
        }
        // When no block or dodge ruled anything out, weaker attacks get more copies. With 4
        // candidates the copies are 3, 2, 2 and 1. Otherwise every remaining attack has equal
        // weight.
        if (!flag)
        {
            List<FightAction> list2 = new List<FightAction>();
            for (int i = 0; i < list.Count; i++)
            {
                FightAction item = list[i];
                int num = (list.Count - i) / 2 + 1;
                for (int j = 0; j < num; j++)
                {
                    list2.Add(item);
                }
            }
            list = list2;
        }
        FightAction fightAction = null;
        if (list.Count > 1)
        {
            int num2 = UnityEngine.Random.Range(0, list.Count);
            fightAction = list[num2];
        }
        else
        {
            if (list.Count == 1)
            {
                fightAction = list[0];
            }
        }
        if (fightAction != null)
        {
            this.controller.EnqueueActionWithoutQuestioningMotives(this.self, fightAction);
        }
    }
    public override void TakeAction()
    {
        base.TakeAction();
        if (this.controller.model.successfulHits.Count > 0)
        {
            // Counters when the opponent's hit was blocked within the last two frames, using the
            // counter linked to the blocker now in use.
            HitRecord hitRecord = (HitRecord)this.controller.model.successfulHits[this.controller.model.successfulHits.Count - 1];
            float num = Time.time - hitRecord.when;
            bool flag = num <= Time.deltaTime * 2f;
            bool flag2 = flag && hitRecord.wasBlocked && hitRecord.who == this.other;
            if (flag2 && flag)
            {
                FightAction fightAction = null;
                foreach (Blocker current in this.self.actionFigure.Blockers)
                {
                    if (this.self.currentAction != null && current.Action == this.self.currentAction.action)
                    {
                        fightAction = current.CounterAction;
                    }
                }
                if (fightAction != null && this.controller.mayPerformAction(this.self, this.other, fightAction, false))
                {
                    this.controller.startAction(this.self, this.other, fightAction);
                    // A counter replaces any other choice this frame.
                    return;
                }
            }
        }
        // The per-frame chance is frequency times frame time, which gives about actionFrequency
        // attempts per second. A frozen opponent always passes this gate.
        bool flag3 = UnityEngine.Random.value < this.actionFrequency * Time.deltaTime;
        flag3 |= (this.other.currentAction != null && this.other.currentAction.action.tag.Equals("frozen"));
        if (!flag3)
        {
            return;
        }
        bool flag4 = false;
        if (this.self.currentAction != null)
        {
            foreach (Blocker current2 in this.self.actionFigure.Blockers)
            {
                flag4 |= (current2.Action == this.self.currentAction.action);
            }
        }
        if (this.other.currentAction != null)
        {
            ActionInstance currentAction = this.other.currentAction;
            FightAction action = currentAction.action;
            // Never acts into an incoming attack that has not landed; blocking that attack is left
            // to the base class.
            if (action.IsAttack() && !currentAction.fulfilled)
            {
                return;
            }
        }
        if (this.self.currentAction != null)
        {
            bool flag5 = !this.self.currentAction.fulfilled;
            bool mayBeCutShort = this.self.currentAction.action.mayBeCutShort;
            bool flag6 = this.controller.HasQueueSpace(this.self);
            // An unfinished move that may be cut short is replaced by an attack, with the current
            // action ignored in the check.
            if (flag5 && mayBeCutShort && flag6)
            {
                this.performRandomAttack(true);
                return;
            }
        }
        // An action whose continuous priority is below 1 is not interrupted here.
        if (this.self.currentAction != null && this.self.currentAction.action.continuousPriority < 1)
        {
            return;
        }
        bool flag7 = this.self.health <= 0.1f;
        foreach (FightAction current3 in this.healingActions)
        {
            // At or below 0.1 health any usable heal is taken. Above that, a heal is used only if
            // it restores more than the current health.
            bool flag8 = this.healingPower[current3] > this.self.health || flag7;
            if (flag8 && this.controller.mayPerformAction(this.self, this.other, current3, true))
            {
                this.controller.EnqueueActionWithoutQuestioningMotives(this.self, current3);
                return;
            }
        }
        // Attack probability follows sin(time) mapped into 0..1, repeating about every 6.3
        // seconds. In an emergency it holds at 1.
        float value = flag7 ? 1f : Mathf.Sin(Time.time * 1f);
        float num2 = value / 2f + 0.5f;
        bool flag9 = UnityEngine.Random.value < num2;
        if (flag9)
        {
            this.performRandomAttack(false);
        }
    }
}
