/*
 * Runs the fight between the protagonist and antagonist: gestures become queued actions, and each
 * Update starts, times and ends those actions and applies their effects to both fighters.
 * HandleGesture maps a gesture string to candidate actions and checks them against action chains,
 * training rules and mayPerformAction, then queues one per fighter in pendingAction. Update drives
 * the antagonist's autoplayer or the training script and settles round wins. It then calls
 * UpdateFighter for each fighter, which launches queued actions through startAction and fires
 * OnFulfill, OnSecondaryFulfill and OnComplete effects at their times through executeActionEffect.
 * priorActions records fulfilled actions for chain matching and is wiped, together with the queue,
 * whenever a fighter is disrupted.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Controller
{
	/// <summary>
	/// Seconds between poison ticks; Update resets poisonCountDown to this after each tick.
	/// </summary>
	private const float poisonFrequency = 0.5f;
	private const float animationSpeedFudgeFactor = 1.0f; // Newer assets lost this factor, making the timing incompatible. This restores it.
	
	/// <summary>
	/// In Randori, a fighter is seen as executing a number of simultaneous actions:
	/// - defending against annoyances like poison
	/// - defending, blocking, dodging
	/// - interrupting the other fighter
	/// - attacking
	/// - repeating previously completed actions, in which case time difference from last activation is stored in a private variable.
	/// It is assumed that a given fighter can perform only one action at a time.
	/// </summary>
	public readonly Model model;
	/// <summary>
	/// Seconds StartRound waits in RoundPending before the round moves to Ongoing.
	/// </summary>
	public float countdownTime = 2.0f;
	/// <summary>
	/// Shared timer that Update decrements in both the RoundPending and Finishing states.
	/// </summary>
	private float CountDown;
	/// <summary>
	/// Counts down by frame time in Update; while it is below zero, UpdateFighter applies a poison
	/// tick to each fighter.
	/// </summary>
	private float poisonCountDown = 1f;
	/// <summary>
	/// Set by Update when a fighter's health runs out and cleared at the start of the next live
	/// frame, so UpdateFighter starts the death action on the loser in that frame only.
	/// </summary>
	private bool FightEndedOnThisTurn;
	/// <summary>
	/// The fighter that won the last finished round; UpdateFighter skips the death action for it.
	/// </summary>
	private Fighter previousWinner;
	private ContentModel contentModel;
	private PlayerMonitor monitor;
	/// <summary>
	/// Actions whose OnFulfill effects ran without being blocked, in order, per fighter;
	/// HandleGesture matches them against action chains.
	/// </summary>
	private Dictionary < Fighter, List < FightAction >> priorActions;
	/// <summary>
	/// Per-fighter queue of actions waiting to start; UpdateFighter starts the front one when
	/// mayPerformAction allows it.
	/// </summary>
	private Dictionary < Fighter, Queue < FightAction >> pendingAction;
	private Dictionary < Fighter, Autoplayer > autoplayers;
	/// <summary>
	/// Set once a gesture completes the last link of an action chain; further gestures are ignored
	/// until a '.' release clears it.
	/// </summary>
	private bool comboLock;
	/// <summary>
	/// Time at which the next training step becomes current; null while no step is scheduled.
	/// </summary>
	private float? revealNextCardAt;
	/// <summary>
	/// Training steps not yet shown, in specification order.
	/// </summary>
	private Queue < TrainingStep > trainingSteps;

	public bool isInTraining {
		get {
			// Stays true while a step is showing or steps remain queued, so it turns false only
			// once the last step has been shown and dismissed.
			return model.currentTrainingStep != null || this.trainingSteps.Count > 0;
		}
	}

	private bool _isPlaying = true;
	private float pausedAt;

	public bool Live {
		get {
			return _isPlaying;
		}
		set {
			// Pausing stores the time; resuming moves each current action's start later by the
			// paused span, so the elapsed time UpdateFighter measures excludes the pause. An
			// action started at 9s, paused at 10s and resumed at 13s gets startTime 12, so at 13s
			// it still shows 1s elapsed.
			if (_isPlaying && !value)
				pausedAt = Time.time;
			else if (!_isPlaying && value) {
				float delay = Time.time - pausedAt;
				foreach (Fighter f in new Fighter[] {model.protagonist,model.antagonist})
					if (f.currentAction != null)
						f.currentAction.startTime += delay;
			}
			_isPlaying = value;
		}
	}

	public Controller(Model _model, ContentModel _contentModel, TrainingSpecification trainingSpec)
	{
		this.model = _model;
		this.contentModel = _contentModel;
		this.trainingSteps = new Queue<TrainingStep>();
		// Steps are copied into a private queue so Update can dequeue them one at a time.
		if (trainingSpec != null)
			foreach(TrainingStep step in trainingSpec.steps)
				trainingSteps.Enqueue(step);
		this.monitor = new PlayerMonitor(model);
		// Both fighters need a queue and a history list before anything else runs, because later
		// code indexes these dictionaries by fighter directly.
		pendingAction = new Dictionary<Fighter, Queue<FightAction>>();
		pendingAction[model.protagonist] = new Queue<FightAction>();
		pendingAction[model.antagonist] = new Queue<FightAction>();
		priorActions = new Dictionary<Fighter, List<FightAction>>();
		priorActions[model.protagonist] = new List<FightAction>();
		priorActions[model.antagonist] = new List<FightAction>();
		ClearPendingActions();
		autoplayers = new Dictionary<Fighter, Autoplayer>();
		// Both fighters get an autoplayer, but Update only drives the antagonist's, and only
		// outside training.
		autoplayers[model.protagonist] = new Autoplayer(model.protagonist, model.antagonist, this);
		autoplayers[model.antagonist] = new AggressiveAutoplayer(model.antagonist, model.protagonist, this);
	}
	
	public PlayerMonitor GetPlayerMonitor()
	{
		return this.monitor;
	}
	
	public bool IsFighterHuman(Fighter f)
	{
		// Reference comparison: only the protagonist counts as human.
		return f == this.model.protagonist;
	}
	
	private void ClearPendingActions()
	{
		pendingAction[model.protagonist].Clear();
		pendingAction[model.antagonist].Clear();
	}

    /// <summary>
    /// Breaks off a fighter's plans by dropping every queued action and the chain history, which
    /// ends any combo in progress. The current action keeps running; stopAction is what ends that.
    /// </summary>
    private void DisruptFighter(Fighter fighter)
    {
        pendingAction[fighter].Clear();
        priorActions[fighter].Clear();
        HasQueueSpace(fighter);
    }

    public static List<FightAction> MapGestureToAction(string sequence, Model model, bool flipHorizontally)
    {
        // Mirrors the gesture by swapping every 'E' and 'W', so 'SE' is looked up as 'SW'; other
        // characters are unchanged.
        if (flipHorizontally)
        {
            char[] chars = sequence.ToCharArray();
            for(int i=0; i < chars.Length; i++)
            {
                if (chars[i] == 'E')
                    chars[i] = 'W';
                else if (chars[i] == 'W')
                    chars[i] = 'E';
            }
            sequence = new string(chars);
        }
        List<FightAction> result = new List<FightAction>();
        // Collects every action with at least one gesture sequence equal to the input, in the
        // order of ContentModel.Singleton.actions; the break keeps an action from being added
        // twice. An unknown gesture yields an empty list.
        foreach (FightAction action in ContentModel.Singleton.actions)
        {
            foreach (string gesture in action.gestureSequences)
            {
                if (gesture.Equals(sequence))
                {
                    result.Add(action);
                    break;
                }
            }
        }
        return result;
    }

	/// <summary>
	/// Starts from the content's default reaction tag; the fighter's current action can override
	/// it, with its block-specific reaction used when blocked and its general custom reaction used
	/// otherwise or when no block-specific one is set. The result is null if no action has that
	/// tag, which the caller checks.
	/// </summary>
	private FightAction getCurrentReactionAction(Fighter f, bool blocked)
	{
		string tag = "DefaultHitReactionAction";
		string reactionTag = this.contentModel.stringFigures[tag];
		if (f.currentAction != null)
		{
			FightAction currentAction = f.currentAction.action;
			if (blocked && currentAction.customHitReactionBlock != null)
				reactionTag = currentAction.customHitReactionBlock;
			else if (currentAction.customHitReaction != null)
				reactionTag = currentAction.customHitReaction;
		}
		return this.contentModel.getActionByTag(reactionTag);
	}

	/// <summary>
	/// Gestures coming through this overload always belong to the protagonist.
	/// </summary>
	public void HandleGesture(string sequence, bool startedOnRight)
	{
		HandleGesture(sequence, this.model.protagonist);
	}

	public void HandleGesture(string sequence, Fighter fighter)
	{
		// A training step with no endOnAction acts as a message card: any gesture dismisses it and
		// resumes play, and the gesture itself is consumed.
		if (this.model.currentTrainingStep != null && this.model.currentTrainingStep.endOnAction.Length == 0) {
			model.currentTrainingStep = null;
			this.Live = true;
			return;
		}

		bool ignoredForTapSpecial = false;
		// Only the protagonist is subject to tap specials. A gesture matching any tap special's
		// code cancels the active one; while one stays active, every other gesture except the '.'
		// release is dropped below.
		if (fighter == this.model.protagonist)
		{
		    bool isTapSpecial = false;
		    foreach (TapSpecial tapSpecial in ContentModel.Singleton.tapSpecials)
		    {
		        if (tapSpecial.gestureCode.Equals(sequence))
		        {
		            isTapSpecial = true;
		            break;
		        }
		    }
		    if (isTapSpecial) {
				model.currentTapSpecial = null;
			} else if (this.model.currentTapSpecial != null) {
				ignoredForTapSpecial = true;
			}
		}
		// While paused, gestures are accepted only during training, where a step may wait for a
		// specific action.
		if (this.Live || this.isInTraining)
		{
			Queue < FightAction > pendingFighterActions = pendingAction[fighter];
			// '.' marks a release: it always unlocks combos and never maps to an action.
			if (sequence.Equals(".")) {
				comboLock = false;
				//START HACK
				//This handles a fringe case, wherein a Retractable action has been "oversaturated" with pressure holds,
				//then the player both retracts it and attempts an action which overrides it
				if (pendingFighterActions.Count > 1) {
					// Keeps only the queued actions flagged retainOnRelease, wipes the rest and
					// the chain history, then requeues the survivors in their original order.
					List<FightAction> disruptionSurvivors = new List<FightAction>();
					foreach (FightAction pending in pendingFighterActions)
						if (pending.retainOnRelease)
							disruptionSurvivors.Add(pending);
					DisruptFighter(fighter);
					foreach (FightAction fa in disruptionSurvivors)
						pendingFighterActions.Enqueue(fa);
				}
				//END HACK
				return;
			}
			if (ignoredForTapSpecial)
				return;
            if (!HasQueueSpace(fighter))
                return;
 			if (comboLock)
 				return;

			Fighter other = fighter == this.model.protagonist ? this.model.antagonist : this.model.protagonist;
			// Walks the candidates in content order. A non-subsequent action that mayPerformAction
			// allows becomes the choice but the search continues, so the last allowed one wins; a
			// subsequent action is allowed only if it extends a chain, and then it wins
			// immediately.
			List<FightAction> actions = MapGestureToAction (sequence, this.model, false);
			FightAction chosen = null;
			foreach (FightAction action in actions) {
				bool isActionPossible = false;
				bool isChainComplete = false;
				// The current action is ignored here because UpdateFighter decides later whether
				// the queued action can actually start.
				if (this.mayPerformAction (fighter, other, action, true)) {
					if (action.isSubsequent) {
						bool isChain = false;
						// The fighter's history as a chain sees it: fulfilled actions, then the
						// current one, then those still queued.
						List<FightAction> extant = new List<FightAction> ();
						extant.AddRange (priorActions [fighter]);
						if (fighter.currentAction != null)
							extant.Add (fighter.currentAction.action);
						extant.AddRange (pendingAction [fighter]);
						// With no history at all, a subsequent action can never extend a chain, so
						// it is rejected.
						if (extant.Count > 0) {
							foreach (List<FightAction> chain in ContentModel.Singleton.actionChains) {
								// For each position i where the action appears in a chain, the
								// first i history entries must equal the first i links. For chain
								// [A, B, C] and history [A, B], gesturing C matches at i = 2 and,
								// being the last link, sets comboLock. At i = 0 any non-empty
								// history matches.
								for (int i=0; i<chain.Count; i++) {
									FightAction testAction = chain [i];
									if (action == testAction) {
										bool intact = true;
										if (extant.Count >= i) {
											for (int j=0; j<i; j++) {
												intact &= extant [j] == chain [j];
											}
										} else {
											intact = false;
										}
										
										if (intact) {
											isChain = true;
											comboLock = i == (chain.Count - 1);
											// Leaves only this chain; later chains in the list are
											// still checked and can also set comboLock.
											break;
										}
									}
								}
							}
						}
						isChainComplete = isChain;
						isActionPossible = isChainComplete;
					} else {
						isActionPossible = true;
						isChainComplete = false;
					}
				}
				if (isActionPossible) {
					chosen = action;
					if (isChainComplete)
						break;
				}
			}
			if (chosen != null) {
				// Outside training every chosen action is queued. With a training step showing,
				// only its validActions are queued, and one of them also unpauses play; between
				// steps during training nothing is queued.
				bool trainingException = true;
				if (this.model.currentTrainingStep != null) {
					bool specifiedException = false;
					foreach (string expectedAction in this.model.currentTrainingStep.validActions)
						specifiedException |= (chosen.tag == expectedAction);
					trainingException = specifiedException;
					if (!this.Live && specifiedException)
						this.Live = true;
				} else if (this.isInTraining) {
					trainingException = false;
				}
				if (trainingException)
					EnqueueActionWithoutQuestioningMotives(fighter, chosen);
			}
		}
	}

	public bool HasQueueSpace(Fighter fighter)
	{
		return true; // As of 15 October, 2015, this is always true. Replacing free-drawing with precision-drawing.
	}

	/// <summary>
	/// Queues the action without checking mayPerformAction. If any queued action has a
	/// continuousPriority above the new action's startPriority, the whole queue is cleared first: a
	/// queued action with continuousPriority 4 is dropped for a new one with startPriority 2, while
	/// one with 1 stays ahead of it.
	/// </summary>
	public void EnqueueActionWithoutQuestioningMotives(Fighter fighter, FightAction fa)
	{
		Queue<FightAction> queue = pendingAction[fighter];
		bool replacesQueue = false;
		foreach (FightAction existingAction in queue)
            if (!thisBlocksThat(existingAction, fa))
                replacesQueue = true;
        if (replacesQueue)
            queue.Clear();
		pendingAction[fighter].Enqueue(fa);
	}

	/// <summary>
	/// Maps a skill level to log10(level + 1) + 1: level 0 gives 1, level 9 gives 2, level 99 gives
	/// 3, so gains taper off as levels rise.
	/// </summary>
	private static float SkillFactor(int _skillLevel)
	{
		float skillLevel = _skillLevel + 1;
		float skillFactor = Mathf.Log10(skillLevel) + 1;
		return skillFactor;
	}

	public bool mayPerformAction(Fighter fighter, Fighter other, FightAction action, bool ignoreCurrentAction)
	{
		return mayPerformAction(this.model, fighter, other, action, ignoreCurrentAction);
	}

	/// <summary>
	/// False when the fighter has no current action; otherwise defers to thisBlocksThat.
	/// </summary>
	public static bool thisWouldBeBlocked(Fighter f, FightAction tentative)
	{
		if (f.currentAction != null)
			return thisBlocksThat(f.currentAction.action, tentative);
        return false;
	}

    /// <summary>
    /// True when the current action's continuousPriority is at or below the tentative action's
    /// startPriority, e.g. 3 against 5; a null current action never counts.
    /// </summary>
    public static bool thisBlocksThat(FightAction current, FightAction tentative)
    {
        if (current == null)
            return false;
        return current.continuousPriority <= tentative.startPriority;
    }

    /// <summary>
    /// Tells whether the given fighter may perform the given action.
    /// 
    /// Reasons for exclusion may include having an existing action at too high a priority, having recently performed this action, or having been too slow
    /// with an existing action which the target action should've stopped.
    /// </summary>
    /// <param name="fighter"></param>
    /// <param name="other"></param>
    /// <param name="action"></param>
    /// <param name="ignoreCurrentAction">If true, the desiring fighter's current action is ignored when interpreting whether the action is possible.
    /// This is useful for interpreting what the player wants to do before launching any actions.</param>
    /// <returns></returns>
    public static bool mayPerformAction(Model model, Fighter fighter, Fighter other, FightAction action, bool ignoreCurrentAction)
    {
        // Checks run in order and the first failure decides: the current action's priority unless
        // ignored, repeating an unrepeatable current action, a locked action, the opponent's
        // action precluding this tag or being a dual action, a missing required item, and a held
        // precluding item.
        if (!ignoreCurrentAction && thisWouldBeBlocked(fighter, action))
            return false;
        if (fighter.currentAction != null && fighter.currentAction.action == action && action.unrepeatable)
            return false;
        if (fighter.lockedActions.Contains(action))
            return false;
        if (other.currentAction != null)
        {
            FightAction otherAction = other.currentAction.action;
            if (otherAction.RelationalRules.ContainsKey(action.tag))
                if (otherAction.RelationalRules[action.tag] == RelationalRule.Preclude)
                    return false;
            if (otherAction.dualAction)
                return false;
        }
        if (action.requiresItem != null)
            if (!fighter.currencies.checkCurrency(action.requiresItem, 1))
                return false;
        if (action.precludedByItem != null)
            if (fighter.currencies.checkCurrency(action.precludedByItem, 1))
                return false;
        //If the action would use up all of a limited currency, don't allow it.
        //This prevents the player from, e.g., giving up their only snowball.
        //Why doesn't this prevent the NPC from using a limited resource, then?
        //Basically the NPC's interfence is not a relevant part of the game's
        //information environment; they can interfere, but are blocked by lacking
        //the resource. If the player can get the resource, the NPC will deploy
        //it.
        string neededCurrency = null;
        int required = 1;
        // Only the last SpendCurrency effect in OnFulfill counts, with its value rounded to whole
        // units; a Value of 2.4 requires 2.
        foreach(ActionEffect effect in action.OnFulfill)
            if (effect.Type == ActionEffectType.SpendCurrency) {
                neededCurrency = effect.StringParameter;
                required = Mathf.RoundToInt(effect.Value);
            }
        if (neededCurrency != null)
            if (!fighter.currencies.checkCurrency(neededCurrency, required))
                return false;
        return true;
    }

    /// <summary>
    /// Uses the actor's current action, so it needs the actor to have one.
    /// </summary>
    private void executeActionEffect(Fighter actor, Fighter opponent, List<ActionEffect> effects, bool MindIntercepts)
    {
        executeActionEffect(actor, opponent, effects, actor.currentAction.action, MindIntercepts);
    }

	public void executeActionEffect(Fighter actor, Fighter opponent, List <ActionEffect> effects, FightAction action, bool MindIntercepts)
	{
		// Blocking and interception count only when both actions share a domain or the action is
		// not flagged verifyStatePostLaunch. Interception also needs MindIntercepts, which only
		// the fulfilment calls in UpdateFighter pass as true. Dodging is matched on dodgeDomain
		// instead.
		bool spatialRelShare = false;
		if (opponent.currentAction != null)
		    spatialRelShare = opponent.currentAction.action.domain.Equals(action.domain);
		spatialRelShare |= !action.verifyStatePostLaunch;
		bool isBlocking = opponent.isBlocking && spatialRelShare;
		bool isIntercepting = opponent.isIntercepting && spatialRelShare && MindIntercepts;
		bool isDodging = opponent.isDodging && opponent.currentAction.action.dodgeDomain.Equals(action.dodgeDomain);

		bool hasBeenBlocked = false;
		// An interception replaces the whole effect list: the opponent's OnIntercept effects run
		// with the opponent as actor, and none of this action's effects apply.
		if (isIntercepting)
			executeActionEffect(opponent, actor, opponent.currentAction.action.OnIntercept, false);
		else {

		foreach (ActionEffect effect in effects) {
		    bool actorIsProtag = actor == model.protagonist;
		    // Each effect declares which side may use it; effects not allowed for this actor's
		    // side are skipped.
		    bool mayPerform = (effect.protagonistMayPerform && actorIsProtag) || (effect.antagonistMayPerform && !actorIsProtag);
            if (!mayPerform)
                continue;

            //Adjust effects by skill level
            float effectFactor = 1f;
			// Hurt scales by the attacker's skill factor in the action's skill domain divided by
			// the defender's defense skill factor; attacker level 9 against defender level 0
			// doubles the damage, and the reverse halves it.
			if (effect.Type == ActionEffectType.Hurt)
			{
                int skillLevel = computeSkillLevel(actor, model, action.skillDomain);
                float actionSkillFactor = SkillFactor(skillLevel);
				int antSkillLevel = computeSkillLevel(opponent, model, "defense");
                float antSkillFactor = 1f/SkillFactor(antSkillLevel);
                effectFactor = actionSkillFactor * antSkillFactor;
			}

			// An effect with Chance below 1 fires only when the random roll is at or under it, so
			// Chance 0.3 fires about 30% of the time. An induced reaction ignores chance when the
			// opponent's action is alwaysInterceptable.
			bool chanceBased = effect.Chance < 1f;
			float determinant = effect.Chance;
			if (effect.Type == ActionEffectType.InduceReaction && opponent.currentAction != null)
				chanceBased = chanceBased && !opponent.currentAction.action.alwaysInterceptable;
			if (chanceBased && UnityEngine.Random.value > determinant) {
				continue;
			}

				switch (effect.Type) {
		case ActionEffectType.Hurt:
            // A dodge nullifies the hit. A block reduces the damage by the block fraction, so
            // Value 0.2 against block 0.75 deals 0.05 before the skill factor, and the blocked
            // attacker loses its queue and chain history.
            if (!isDodging)
            {
				hasBeenBlocked |= isBlocking;
				float damage = isBlocking ? effect.Value * (1 - opponent.block.Value) : effect.Value;
				damage *= effectFactor;
				opponent.health -= damage;
				// Every landed hit, blocked or not, is logged and marks the action instance, which
				// lets UpdateFighter chain a cut-short follow-up.
				HitRecord record = new HitRecord ();
                record.when = Time.time;
                record.who = actor;
                record.how = action;
                record.effectiveStrength = damage;
                record.wasBlocked = isBlocking;
                model.successfulHits.Add(record);
                actor.currentAction.createdHitRecord = true;
				if (isBlocking)
					DisruptFighter(actor);
            }
			break;
		case ActionEffectType.InduceReaction:
            if (!isDodging)
            {
                // An opponent whose current action has blockInduce is unaffected. Otherwise its
                // queue is wiped, and the reaction, chosen from its still-running current action,
                // starts only if no held item precludes it and, when the opponent is busy, its
                // startPriority is below that action's continuousPriority.
                bool isBlockInduced = false;
                if (opponent.currentAction != null)
                    isBlockInduced = opponent.currentAction.action.blockInduce;
                if (!isBlockInduced)
                {
                    DisruptFighter(opponent);
                    FightAction reaction = getCurrentReactionAction(opponent, isBlocking);
                    if (reaction != null)
                    {
                        bool possible = true;
                        if (reaction.precludedByItem != null)
                            possible = !opponent.currencies.checkCurrency(reaction.precludedByItem, 1);
                        if (possible && opponent.currentAction != null)
                            possible = reaction.startPriority < opponent.currentAction.action.continuousPriority;
                        if (possible)
                            startAction(opponent, actor, reaction);
                    }
                    else
                        Debug.LogWarning("Couldn't induce action: " + effect.StringParameter + " (Not found)");
                }
            }
			break;
		case ActionEffectType.SpendCurrency:
			// Currency amounts are rounded to whole units, as in every currency effect here.
			actor.currencies.spendCurrencyPermitPartial(effect.StringParameter, Mathf.RoundToInt(effect.Value));
			break;
		case ActionEffectType.SpendCurrencyOther:
			opponent.currencies.spendCurrencyPermitPartial(effect.StringParameter, Mathf.RoundToInt(effect.Value));
			break;
		case ActionEffectType.GrantCurrency:
			actor.currencies.grantCurrency(effect.StringParameter, Mathf.RoundToInt(effect.Value));
			break;
		case ActionEffectType.SkillBoost:
			int delta = Mathf.RoundToInt(effect.Value);
			// Built with the content's BoostDuration figure; UpdateFighter drops it once its
			// endOfLife has passed, and computeSkillLevel adds it until then.
			TransientSkillDelta tsd = new TransientSkillDelta(effect.StringParameter, delta, contentModel.floatFigures["BoostDuration"]);
			actor.transientSkillDeltas.Add(tsd);
			break;
		case ActionEffectType.InduceAction:
            // Forces an action on the opponent unless it dodges, blocks or is in a blockInduce
            // action, and unless a held item precludes the induced action.
            if (!isDodging) {
				bool oppBlocking = opponent.currentAction != null && opponent.currentAction.action.blockInduce;
				if (!isBlocking && !oppBlocking) {
					FightAction induction = contentModel.getActionByTag (effect.StringParameter);
					if (induction != null) {
                        bool possible = true;
                        if (induction.precludedByItem != null)
                            possible = !opponent.currencies.checkCurrency(induction.precludedByItem, 1);
                        if (possible)
                            startAction(opponent, actor, induction);
					} else
					    Debug.LogWarning("Couldn't induce action: " + effect.StringParameter + " (Not found)");
				}
            }
			break;
		case ActionEffectType.StartAction:
			// Starts a follow-up action on the actor itself, subject to the action's required and
			// precluding items but not to mayPerformAction.
			FightAction started = contentModel.getActionByTag(effect.StringParameter);
			if (started != null)
			{
				bool possible = true;
				if (started.precludedByItem != null)
					possible &= !actor.currencies.checkCurrency(started.precludedByItem, 1);
			    if (started.requiresItem != null)
                    possible &= actor.currencies.checkCurrency(started.requiresItem, 1);
				if (possible)
                    startAction(actor, opponent, started);
				else
					UnityEngine.Debug.Log("Refused to start action "+started.tag);
			}
			else
				Debug.LogWarning("Couldn't start action: "+effect.StringParameter+" (Not found)");
			break;
		case ActionEffectType.Heal:
			// Heals without skill scaling and logs a record with zero strength, which also marks
			// the action instance as having hit.
			float healing = effect.Value;
			actor.health += healing;
            HitRecord healRecord = new HitRecord();
            healRecord.when = Time.time;
            healRecord.who = actor;
            healRecord.how = action;
            healRecord.effectiveStrength = 0;
            healRecord.wasBlocked = false;
            model.successfulHits.Add(healRecord);
            actor.currentAction.createdHitRecord = true;
			break;
		case ActionEffectType.TapSpecial:
		    // Tap specials are not started during training. Update clears an active one when it
		    // times out or its action becomes impossible for the protagonist.
		    if (!isInTraining)
		    {
                model.currentTapSpecial = ContentModel.Singleton.getTapSpecialByTag(effect.StringParameter);
                if (model.currentTapSpecial != null)
                    model.tapSpecialEndsAt = Time.time + model.currentTapSpecial.duration;
                else
                    UnityEngine.Debug.Log("Action '" + action.tag + "' called for unknown tap special!");
                break;
		    }
			break;
		case ActionEffectType.Block:
			// Stores the block fraction used to reduce Hurt damage; stopAction clears it.
			actor.block = effect.Value;
			break;
		case ActionEffectType.Dodge:
			actor.isDodging = true;
			break;
		case ActionEffectType.EndDodge:
			actor.isDodging = false;
			break;
		case ActionEffectType.Intercept:
			actor.isIntercepting = true;
			break;
		case ActionEffectType.InducePoison:
			opponent.poison += effect.Value;
			break;
				}
			}

		}
		// A blocked hit diverts to the action's OnBlocked effects; otherwise fulfilment effects
		// record the action in priorActions for chain matching. The comparison is by list
		// reference, so only the OnFulfill list itself counts.
		if (hasBeenBlocked && !isIntercepting) {
			executeActionEffect(actor, opponent, action.OnBlocked, false);
		}
		else if (effects == action.OnFulfill)
		{
			priorActions[actor].Add(action);
		}
    }

	/// <summary>
	/// Ends the current action and clears every per-action flag, but leaves the queue and chain
	/// history alone.
	/// </summary>
	private void stopAction(Fighter fighter)
	{
		fighter.block = null;
		fighter.isDodging = false;
		fighter.currentAction = null;
		fighter.isIntercepting = false;
	}
	
    public void startAction(Fighter fighter, Fighter opponent, FightAction action)
    {
		// The old action's state is cleared first, and the new instance exists before OnStart
		// effects run, so effects that mark the current action mark this one.
		stopAction(fighter);
		// Actions that cannot be cut short discard whatever was queued behind them.
		if (!action.mayBeCutShort) {
			DisruptFighter (fighter);
		}
        // A dual action also stops the opponent's current action, and mayPerformAction refuses the
        // opponent anything while it runs.
        if (action.dualAction)
            stopAction(opponent);
		fighter.currentAction = new ActionInstance(action);
        executeActionEffect(fighter, opponent, action.OnStart, false);
        // Moving the start time back makes the timeline begin partway in: with advancedStart 0.2
        // and contactTime 0.5, contact comes 0.3s after the start.
        if (!Mathf.Approximately(action.advancedStart, 0f))
            fighter.currentAction.startTime -= action.advancedStart;
		// chainPosition counts consecutive subsequent actions and resets to 0 on any other action.
		if (action.isSubsequent)
			fighter.chainPosition++;
		else
			fighter.chainPosition = 0;
    }

    private bool hasTimePassed(float elapsedTime, float comparison)
    {
        // Near-equal times count as passed, so float rounding cannot delay a contact by a frame.
        return (elapsedTime > comparison) || Mathf.Approximately(elapsedTime, comparison);
    }

    private void UpdateFighter(Fighter fighter, Fighter other)
    {
		// Expired deltas are collected first and removed after the loop, because the list cannot
		// change while it is being enumerated.
		Queue<TransientSkillDelta> expiredDeltas = new Queue<TransientSkillDelta>();
		foreach (TransientSkillDelta tsd in fighter.transientSkillDeltas) {
			if (tsd.endOfLife < Time.time) {
				expiredDeltas.Enqueue(tsd);
			}
		}
		while (expiredDeltas.Count > 0)
			fighter.transientSkillDeltas.Remove(expiredDeltas.Dequeue());
        // Each tick removes poison times 0.5 divided by the poison-resist skill factor: poison 0.2
        // costs 0.1 health at level 0 and 0.05 at level 9.
        if (poisonCountDown < 0)
        {
            int skillLevel = computeSkillLevel(fighter, model, "poisonResist");
            fighter.health -= fighter.poison * .5f / SkillFactor(skillLevel);
        }
        // The front of the queue starts only if the current action does not block it. If it cannot
        // start and repeats an unrepeatable current action, it is discarded so it stops holding up
        // the rest of the queue.
        if (pendingAction[fighter].Count > 0)
        {
            if (this.mayPerformAction(fighter, other, pendingAction[fighter].Peek(), false))
                startAction(fighter, other, pendingAction[fighter].Dequeue());
            else if (fighter.currentAction != null)
            {
                FightAction nextOne = pendingAction[fighter].Peek();
                if (nextOne == fighter.currentAction.action && nextOne.unrepeatable)
                    pendingAction[fighter].Dequeue();
            }
        }
		// Runs in the same frame Update records the round's end, putting the loser into the
		// 'death' action.
		if (FightEndedOnThisTurn && previousWinner != fighter) {
			FightAction endFight = contentModel.getActionByTag("death");
			if (endFight == null) {
				Debug.LogWarning ("Couldn't find end of fight action");
			} else {
				startAction(fighter, other, endFight);
			}
		}
		// On the first frame, every performAtStart action the fighter may perform is started, each
		// replacing the one before.
		if (model.firstTurn) {
			foreach (FightAction action in contentModel.actions) {
				if (action.performAtStart && mayPerformAction(fighter, other, action, true))
					startAction(fighter, other, action);
			}
		}
        if (fighter.currentAction != null)
        {
            ActionInstance instance = fighter.currentAction;
            FightAction action = instance.action;
            // Elapsed time since the instance's start, which the Live setter and advancedStart
            // both adjust.
            float elapsedTime = Time.time - instance.startTime;
			elapsedTime *= animationSpeedFudgeFactor;
            // Contact fires once per instance. If the action can be cut short and actually hit, a
            // queued subsequent or cut-short action starts right away instead of waiting for
            // completion.
            if (!instance.fulfilled && hasTimePassed(elapsedTime, action.contactTime))
            {
                instance.fulfilled = true;
                executeActionEffect(fighter, other, action.OnFulfill, true);
				// Locked actions are then refused by mayPerformAction.
				if (action.onlyOnce)
					fighter.lockAction(action);
                if (pendingAction[fighter].Count > 0)
                {
                    FightAction nextAction = pendingAction[fighter].Peek();
                    bool chain = nextAction.isSubsequent || nextAction.mayBeCutShort;
                    if (chain && action.mayBeCutShort && instance.createdHitRecord)
                        startAction(fighter, other, pendingAction[fighter].Dequeue());
                }
                // Any effect above may have replaced the current action, so the old instance's
                // timeline must not continue.
                if (fighter.currentAction != instance)
                    return; //Action was canceled
            }
            // An optional second contact point fires OnSecondaryFulfill once, with the same
            // replacement check.
            if (action.secondaryContactTime.HasValue && !instance.secondaryFulfilled && hasTimePassed(elapsedTime, action.secondaryContactTime.Value))
            {
                fighter.currentAction.secondaryFulfilled = true;
                executeActionEffect(fighter, other, action.OnSecondaryFulfill, true);
                if (fighter.currentAction != instance)
                    return; //Action was canceled
            }
            // Actions with an infinite completionTime never pass this check and run until
            // replaced.
            if (elapsedTime >= action.completionTime)
            {
				this.executeActionEffect(fighter, other, action.OnComplete, false);
                if (fighter.currentAction == instance)
                {
					this.stopAction(fighter); //The if statement aborts if the completion chaining invoked this function recursively
					// After completion the queue and chain history are also wiped, so later
					// gestures cannot extend a chain that ended this way.
					DisruptFighter(fighter);
                }
            }
        }
    }

    public void ResetWins()
    {
        // Copies the keys first because assigning through the indexer during enumeration of the
        // dictionary's keys would invalidate the enumeration.
        foreach (Fighter fighter in new List<Fighter>(model.wins.Keys))
            model.wins[fighter] = 0;
    }

    public void StartRound()
    {
        // Full health is 1.0; Update then counts CountDown down and moves RoundPending to Ongoing.
        model.protagonist.health = 1.0f;
        model.antagonist.health = 1.0f;
        CountDown = countdownTime;
        model.gameState = GameStates.RoundPending;
    }

    public static int computeSkillLevel(Fighter fighter, Model model, string skill)
    {
        // The antagonist's base level goes through NewGamePlus.transformSkill; every live
        // transient delta for the same skill is then added.
        int initialValue = fighter.actionFigure.GetSkillLevel(skill);
        if (fighter == model.antagonist)
            initialValue = NewGamePlus.transformSkill(initialValue);
        foreach (TransientSkillDelta tsd in fighter.transientSkillDeltas) {
            if (tsd.skill.Equals(skill))
                initialValue += tsd.delta;
        }
        return initialValue;
    }

    public void Update()
    {
        if (this.Live)
        {
			// Cleared each live frame so the death action starts only in the frame the round ends.
			FightEndedOnThisTurn = false;
            if (model.gameState == GameStates.Ongoing) {
				// Outside training the antagonist's autoplayer acts; in training the antagonist
				// performs only the actions the steps specify.
				if (!this.isInTraining) {
					if (autoplayers [model.antagonist] != null) {
						autoplayers [model.antagonist].TakeAction ();
					}
				} else {
					// A step with an endOnAction ends as soon as the protagonist's current action
					// has that tag.
					if(this.model.currentTrainingStep != null && this.model.protagonist.currentAction != null && this.model.protagonist.currentAction.action.tag == this.model.currentTrainingStep.endOnAction)
						this.model.currentTrainingStep = null;
					if (this.revealNextCardAt.HasValue) {
						// When the scheduled time passes, the next step becomes current, pausing
						// play if the step waits for an action.
						if (this.revealNextCardAt.Value < Time.time) {
							model.currentTrainingStep = this.trainingSteps.Dequeue ();
							if (model.currentTrainingStep.pauseForAction)
								this.Live = false;
							this.revealNextCardAt = null;
						}
					} else if (model.currentTrainingStep == null) {
						// The next step is scheduled only when both fighters are calm: the
						// protagonist idle or in an endless action, and the antagonist without any
						// action. Its enemyAction is queued at once, without mayPerformAction
						// checks, so it plays during the step's offset.
						bool protagonistIdle = this.model.protagonist.currentAction == null || this.model.protagonist.currentAction.action.completionTime == Mathf.Infinity;
						bool protagonistRelaxed = protagonistIdle && this.model.antagonist.currentAction == null;
						if (protagonistRelaxed && this.trainingSteps.Count > 0) {
							TrainingStep nextStep = this.trainingSteps.Peek ();
							this.revealNextCardAt = Time.time + nextStep.offset;
							if (nextStep.enemyAction.Length > 0) {
								FightAction puppetAttack = this.contentModel.getActionByTag (nextStep.enemyAction);
								if (puppetAttack != null) {
									this.EnqueueActionWithoutQuestioningMotives (this.model.antagonist, puppetAttack);
								} else {
									UnityEngine.Debug.LogError ("Training step in stage " + Application.loadedLevelName + " refers to invalid action tag: " + nextStep.enemyAction);
								}
							}
						}
					}
				}
				// The antagonist's defeat is checked first, so if both fall in one frame the
				// protagonist gets the win.
				if (!model.antagonist.isAlive)
                {
                    model.wins[model.protagonist]++;
					FightEndedOnThisTurn = true;
					previousWinner = model.protagonist;
                }
                else if (!model.protagonist.isAlive)
                {
                    model.wins[model.antagonist]++;
					FightEndedOnThisTurn = true;
					previousWinner = model.antagonist;
                }
				if (FightEndedOnThisTurn) {
					// A single win decides the match; a loss also cuts the pending points to a
					// quarter, so 100 becomes 25.
					if (model.wins [model.protagonist] == 1) {
						model.gameState = GameStates.Win;
					} else if (model.wins [model.antagonist] == 1) {
						model.gameState = GameStates.Lose;
						GlobalModel.singleton.pendingPoints /= 4;
					} else {
						StartRound ();
					}
				}
            }

			// Poison timing advances before both fighters update, and the reset waits until after
			// both, so each gets the same tick.
			poisonCountDown -= Time.deltaTime;
            UpdateFighter(model.protagonist, model.antagonist);
            UpdateFighter(model.antagonist, model.protagonist);
            // An active tap special ends when it times out or the protagonist could no longer
            // perform its action.
            if (model.currentTapSpecial != null)
            {
                if (!this.mayPerformAction(model.protagonist, model.antagonist, model.currentTapSpecial.action, true))
                    model.currentTapSpecial = null;
                if (model.tapSpecialEndsAt < Time.time)
                    model.currentTapSpecial = null;
            }
            if (poisonCountDown < 0)
                poisonCountDown = poisonFrequency;
            // During training health is restored every frame after the fighters update, so no
            // damage carries into the next frame's win check.
            if (this.isInTraining)
            {
                model.protagonist.health = 1.0f;
                model.antagonist.health = 1.0f;
            }
            if (model.gameState == GameStates.RoundPending)
            {
                CountDown -= Time.deltaTime;
                if (CountDown < 0)
                    model.gameState = GameStates.Ongoing;
            }
			// The Finishing state reuses CountDown and moves to Win once it runs out.
			if (model.gameState == GameStates.Finishing)
			{
				CountDown -= Time.deltaTime;
				if (CountDown < 0)
					model.gameState = GameStates.Win;
			}

			monitor.Update ();

        }
        // Cleared even while paused, so performAtStart actions launch only if the first Update is
        // live.
        model.firstTurn = false;
    }
}
