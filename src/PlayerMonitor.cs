/*
 * Keeps the player's three most recent attacks, each recorded on the frame it starts, so
 * GetRecentPrevalenceOfDomain can report what share of them belong to a given domain. Update must
 * run every frame, or attacks that start on skipped frames are missed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerMonitor
{
    private const int HistoryRange = 3;
    private Model model;

    private List<FightAction> LastPlayerAttacks = new List<FightAction>();

    public PlayerMonitor(Model _model)
    {
        model = _model;
    }
    
    public Rational GetRecentPrevalenceOfDomain(string domain)
    {
        Rational r = new Rational();
        // The denominator stays at three even before three attacks are recorded: one matching
        // attack so far gives 1/3.
        r.Denominator = HistoryRange;
        foreach (FightAction fa in LastPlayerAttacks)
        {
            r.Numerator += fa.domain.Equals(domain) ? 1 : 0;
        }
        return r;
    }

    public void Update()
    {
        if (model.protagonist.currentAction != null && model.protagonist.currentAction.justStarted())
        {
            FightAction action = model.protagonist.currentAction.action;
            if (action.IsAttack())
            {
                // Oldest entry first, so removing index 0 keeps the newest three.
                if (LastPlayerAttacks.Count >= HistoryRange)
                {
                    LastPlayerAttacks.RemoveAt(0);
                }
                LastPlayerAttacks.Add(action);
            }
        }
    }
}
