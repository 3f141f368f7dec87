/*
 * Computer opponent that adds attacks, counters and healing on top of the reactive blocking in
 * Autoplayer. The constructor sorts the fighter's valid actions into healing and attack lists,
 * records heal totals, Hurt power and whether an attack drains block, then orders attacks by
 * ascending power. Each TakeAction first runs the base blocking logic, then tries a counter after
 * a successful block. Otherwise it acts at random at a rate set by event difficulty, preferring a
 * heal when health is low and else a weighted random attack. The power, heal and block tables are
 * filled once and read on every later decision.
 */
using System.Collections.Generic;
using UnityEngine;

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
        // The current game event must be a FightEvent when the autoplayer is built, or this cast
        // throws. Difficulty 0 gives 1.5 actions per second, 1 gives 3 and 0.5 gives 2.25.
        FightEvent fightEvent = (FightEvent)GameEvents.Singleton.currentEvent;
        this.actionFrequency = Mathf.Lerp(1.5f, 3f, fightEvent.difficulty);
        foreach (FightAction action in _self.actionFigure.ValidActions)
        {
            List<ActionEffect> effects = new List<ActionEffect>();
            effects.AddRange(action.OnStart);
            effects.AddRange(action.OnFulfill);
            effects.AddRange(action.OnSecondaryFulfill);
            effects.AddRange(action.OnComplete);
            bool isHealing = false;
            bool isAttack = false;
            // Heal values from all four phases are summed, so an action that heals 0.2 on start
            // and 0.3 on complete is rated 0.5.
            float healAmount = 0f;
            foreach (ActionEffect effect in effects)
            {
                if (effect.Type == ActionEffectType.Heal)
                {
                    isHealing = true;
                    healAmount += effect.Value;
                }
                isAttack |= (effect.Type == ActionEffectType.Hurt);
                if (effect.Type == ActionEffectType.Hurt)
                {
                    // Sorting reads this table for every attack, keyed by its Hurt value. When
                    // several exist, the last one wins.
                    this.powerTable[action] = effect.Value;
                }
            }
            if (isHealing)
            {
                this.healingActions.Add(action);
                this.healingPower[action] = healAmount;
            }
            if (isAttack)
            {
                this.orderedAttacks.Add(action);
                // Only SpendCurrencyOther effects named "block" count, each rounded to an integer;
                // 1 alone is not enough, but two effects of 1 or one of 2 make the attack a block
                // breaker.
                int blockDrain = 0;
                foreach (ActionEffect effect in action.OnBlocked)
                {
                    if (effect.Type == ActionEffectType.SpendCurrencyOther)
                    {
                        blockDrain += ((effect.StringParameter == "block") ? Mathf.RoundToInt(effect.Value) : 0);
                    }
                }
                this.blockBreaker[action] = (blockDrain > 1);
            }
        }
        // Ascending order puts the weakest attack at index 0. Every attack has a powerTable entry,
        // because being an attack requires a Hurt effect.
        this.orderedAttacks.Sort(this.CompareFightActions);
    }
    private int CompareFightActions(FightAction _a, FightAction _b)
    {
        float powerA = this.powerTable[_a];
        float powerB = this.powerTable[_b];
        return powerA.CompareTo(powerB);
    }
    /// <summary>
    /// Gathers attacks the controller allows that the opponent's current block or dodge does not
    /// cover, then picks one at random and enqueues it. With ignoreCurrent true, the controller
    /// check disregards the fighter's own unfinished action. If no candidate remains, nothing is
    /// enqueued.
    /// </summary>
    private void performRandomAttack(bool ignoreCurrent)
    {
        bool ruledOutByDefense = false;
        List<FightAction> candidates = new List<FightAction>();
        foreach (FightAction attack in this.orderedAttacks)
        {
            // An unrepeatable attack is skipped while it is still this fighter's current action.
            bool usable = !(attack.unrepeatable && this.self.currentAction != null && this.self.currentAction.action == attack);
            if (usable)
            {
                usable = this.controller.mayPerformAction(this.self, this.other, attack, ignoreCurrent);
            }
            FightAction otherOutgoingAction = (this.other.currentAction == null) ? null : this.other.currentAction.action;
            // Block breakers skip this test, since they are meant to hit through a block in the
            // same domain.
            if (usable && !this.blockBreaker[attack] && otherOutgoingAction != null)
            {
                bool coveredByBlock = this.other.isBlocking && otherOutgoingAction.domain == attack.domain;
                ruledOutByDefense |= coveredByBlock;
                usable = !coveredByBlock;
            }
            // Ice magic is not used on an opponent whose current action is tagged "frozen".
            if (usable && attack.tag.Equals("enemyIcemagic") && this.other.currentAction != null && this.other.currentAction.action.tag.Equals("frozen"))
            {
                usable = false;
            }
            if (usable && otherOutgoingAction != null)
            {
                bool coveredByDodge = this.other.isDodging && otherOutgoingAction.dodgeDomain == attack.domain;
                ruledOutByDefense |= coveredByDodge;
                usable = !coveredByDodge;
            }
            if (usable)
            {
                candidates.Add(attack);
            }
        }
        // Weighting happens only when no attack was dropped for block or dodge; otherwise every
        // candidate keeps equal odds. Because the list is ordered weakest first, weaker attacks
        // get more copies: with 4 candidates the copies are 3, 2, 2, 1, so the weakest is picked 3
        // times in 8.
        if (!ruledOutByDefense)
        {
            List<FightAction> weighted = new List<FightAction>();
            for (int i = 0; i < candidates.Count; i++)
            {
                FightAction item = candidates[i];
                int copies = (candidates.Count - i) / 2 + 1;
                for (int j = 0; j < copies; j++)
                {
                    weighted.Add(item);
                }
            }
            candidates = weighted;
        }
        FightAction fightAction = null;
        if (candidates.Count > 1)
        {
            fightAction = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        }
        else
        {
            if (candidates.Count == 1)
            {
                fightAction = candidates[0];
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
        // Counter check: the newest successful hit must be at most two frames old, must have been
        // blocked and must name the opponent as its who.
        if (this.controller.model.successfulHits.Count > 0)
        {
            HitRecord hitRecord = (HitRecord)this.controller.model.successfulHits[this.controller.model.successfulHits.Count - 1];
            float sinceHit = Time.time - hitRecord.when;
            bool isRecent = sinceHit <= Time.deltaTime * 2f;
            bool blockedOpponent = isRecent && hitRecord.wasBlocked && hitRecord.who == this.other;
            if (blockedOpponent && isRecent)
            {
                FightAction fightAction = null;
                // The counter comes from the blocker whose action is the one this fighter is
                // running now; if several match, the last one wins.
                foreach (Blocker blocker in this.self.actionFigure.Blockers)
                {
                    if (this.self.currentAction != null && blocker.Action == this.self.currentAction.action)
                    {
                        fightAction = blocker.CounterAction;
                    }
                }
                if (fightAction != null && this.controller.mayPerformAction(this.self, this.other, fightAction, false))
                {
                    // Counters start at once through startAction instead of the queue, and no
                    // other choice is made this frame.
                    this.controller.startAction(this.self, this.other, fightAction);
                    return;
                }
            }
        }
        // Roughly actionFrequency decisions per second: at 2.25 and 60 frames per second the
        // chance per frame is about 0.0375. A frozen opponent forces a decision every frame.
        bool actsThisFrame = UnityEngine.Random.value < this.actionFrequency * Time.deltaTime;
        actsThisFrame |= (this.other.currentAction != null && this.other.currentAction.action.tag.Equals("frozen"));
        if (!actsThisFrame)
        {
            return;
        }
        bool isBlocking = false;
        if (this.self.currentAction != null)
        {
            foreach (Blocker blocker in this.self.actionFigure.Blockers)
            {
                isBlocking |= (blocker.Action == this.self.currentAction.action);
            }
        }
        if (this.other.currentAction != null)
        {
            ActionInstance currentAction = this.other.currentAction;
            FightAction action = currentAction.action;
            // While the opponent's attack is still unfulfilled, nothing new is started, so the
            // base blocking logic has the fighter's only reaction.
            if (action.IsAttack() && !currentAction.fulfilled)
            {
                return;
            }
        }
        if (this.self.currentAction != null)
        {
            bool unfinished = !this.self.currentAction.fulfilled;
            bool mayBeCutShort = this.self.currentAction.action.mayBeCutShort;
            bool hasQueueSpace = this.controller.HasQueueSpace(this.self);
            // An unfinished own action that may be cut short is followed by a queued attack at
            // once, with the current action ignored in the permission check.
            if (unfinished && mayBeCutShort && hasQueueSpace)
            {
                this.performRandomAttack(true);
                return;
            }
        }
        // Own actions with continuousPriority below 1 are not interrupted by heals or new attacks.
        if (this.self.currentAction != null && this.self.currentAction.action.continuousPriority < 1)
        {
            return;
        }
        bool isEmergency = this.self.health <= emergencyLevel;
        // Heals are tried in the constructor's order, and the first one that is allowed wins. A
        // heal qualifies when its total exceeds current health, or in any case once health is at
        // or below 0.1.
        foreach (FightAction healingAction in this.healingActions)
        {
            bool worthHealing = this.healingPower[healingAction] > this.self.health || isEmergency;
            if (worthHealing && this.controller.mayPerformAction(this.self, this.other, healingAction, true))
            {
                this.controller.EnqueueActionWithoutQuestioningMotives(this.self, healingAction);
                return;
            }
        }
        // Attack willingness swings on a sine wave with a period of about 6.3 seconds: a sine of 0
        // gives a 50% chance, 1 gives 100% and -1 gives 0%. In an emergency the chance is fixed at
        // 100%.
        float wave = isEmergency ? 1f : Mathf.Sin(Time.time * oscillationFactor);
        float attackChance = wave / 2f + 0.5f;
        bool attacksNow = UnityEngine.Random.value < attackChance;
        if (attacksNow)
        {
            this.performRandomAttack(false);
        }
    }
}
