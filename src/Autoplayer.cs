/*
 * Reactive blocker for a computer fighter. Each time the opponent starts a new attacking action,
 * it walks this fighter's blockers and may start the first one that fits, with a chance that falls
 * as the attack gets closer to contact. The readiness counter shared across calls keeps adding
 * that progress until a block succeeds, which resets it.
 */
using System;
using UnityEngine;

public class Autoplayer
{
    protected Fighter self;
    protected Fighter other;
    protected Controller controller;
    private ActionInstance lastObservedAction;
    /// <summary>
    /// Starts at 1 so the first ratio below is progress over 1 plus progress, which keeps the
    /// chance factor above 0.
    /// </summary>
    private float accumulatedReadiness = 1f;
    public Autoplayer(Fighter _self, Fighter _other, Controller _controller)
    {
        this.self = _self;
        this.other = _other;
        this.controller = _controller;
    }
    public virtual void TakeAction()
    {
        ActionInstance currentAction = this.other.currentAction;
        if (currentAction == null)
        {
            return;
        }
        FightAction action = currentAction.action;
        if (!action.IsAttack())
        {
            return;
        }
        // Blockers are tried only once per opponent action instance; lastObservedAction is updated
        // at the end so the same attack is not rolled again on later frames.
        if (this.other.currentAction != null && this.other.currentAction != this.lastObservedAction)
        {
            foreach (Blocker blocker in this.self.actionFigure.Blockers)
            {
                // A blocker is skipped if its domain differs from the attack's, the controller
                // forbids it, it is machine-only and this fighter is human, or this fighter's
                // current action shares its domain, blocks it or has continuousPriority below its
                // startPriority.
                if (!Equals(blocker.Domain, this.other.currentAction.action.domain) || !this.controller.mayPerformAction(this.self, this.other, blocker.Action, false) || (blocker.MachineOnly && this.controller.IsFighterHuman(this.self)) || (this.self.currentAction != null && Equals(blocker.Action.domain, this.self.currentAction.action.domain)) || (this.self.currentAction != null && Controller.thisBlocksThat(this.self.currentAction.action, blocker.Action)) || (this.self.currentAction != null && this.self.currentAction.action.continuousPriority < blocker.Action.startPriority))
                {
                }
                else
                {
                    float effectiveStart = this.other.currentAction.startTime + action.advancedStart;
                    float elapsed = Time.time - effectiveStart;
                    // Progress is the share of the approach time, scaled by speedScale, that has
                    // passed since the advanced start. A freshly started attack counts as 0, which
                    // gives the full base chance.
                    float approachTime = (action.contactTime - action.advancedStart) / action.speedScale;
                    float progress = this.other.currentAction.justStarted() ? 0f : (elapsed / approachTime);
                    this.accumulatedReadiness += progress;
                    // With progress 0.5 and readiness 1, readiness becomes 1.5 and the factor 1 -
                    // 0.5/1.5 ≈ 0.67, so a blocker with BaseFrequency 0.9 blocks with a chance of
                    // about 0.6. Each failed blocker adds the same progress again, which raises
                    // the factor for the next blocker.
                    float chanceFactor = 1f - progress / this.accumulatedReadiness;
                    float blockChance = blocker.BaseFrequency * chanceFactor;
                    float roll = UnityEngine.Random.value;
                    if (roll < blockChance)
                    {
                        this.controller.startAction(this.self, this.other, blocker.Action);
                        this.accumulatedReadiness = 1f;
                        break;
                    }
                }
            }
        }
        this.lastObservedAction = this.other.currentAction;
    }
}
