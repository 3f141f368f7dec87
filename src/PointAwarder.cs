/*
 * Turns the protagonist's successful hits into points. On each call, the awarder reads the model's
 * latest hit. A hit it has not seen before earns its effective strength times the fight's
 * new-game-plus scaled point value. The total is added to the global points and to a running
 * tally, and a "+N" announcement is attached to the hit.
 */
using UnityEngine;
using System.Collections.Generic;

public class PointAwarder {

	private float baseReward {
		get {
			return NewGamePlus.transformPoints(LocalFightConfiguration.singleton.pointValue);
		}
	}
	private Model model;
    private int _awardedThusFar = 0;
    public int awardedThusFar {
        get {
            return _awardedThusFar;
        }
    }

    private List<HitRecord> observedHits = new List<HitRecord>();

    public PointAwarder( Model model ) {
        this.model = model;
    }

    public void Update() {
        if ( model.successfulHits.Count < 1 ) {
            return;
        }
        // Only the most recent hit is examined, so earlier hits that landed between two calls are
        // not awarded.
        HitRecord record = (HitRecord) model.successfulHits[ model.successfulHits.Count - 1 ];

        if ( record.who != model.protagonist ) {
            return;
        }

        // Remembering awarded records stops the same hit from paying again on later calls.
        if ( !observedHits.Contains( record ) ) {
            observedHits.Add( record );
            // For example, a strength of 0.5 with a point value of 100 at iteration 0 gives 50,
            // announced as "+50".
            float choppedPoints = record.effectiveStrength * baseReward;
            int points = Mathf.RoundToInt( choppedPoints );
            string pointsString = "+" + points.ToString();
            record.announcement = pointsString ;
            GlobalModel.singleton.points += points;
            _awardedThusFar += points;
        }

    }
}
