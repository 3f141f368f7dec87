/*
 * Tracks the new-game-plus round count and offsets points, difficulty and skill by it. The count
 * is read from PlayerPrefs on first use and cached until refresh or iterate clears the cache.
 */
using UnityEngine;

public class NewGamePlus {
    private static int? _iteration = null;
    public static int iteration {
        get {
            if ( !_iteration.HasValue ) {
                _iteration = PlayerPrefs.GetInt( "GameIteration", 0 );
            }
            return _iteration.Value;
        }
    }

    public static int transformPoints( int i ) {
        // For example, at iteration 2 a reward of 50 points becomes 20050.
        return i + 10000 * iteration;
    }

    public static float transformDifficulty(float f) {
        return f + iteration;
    }

    public static int transformSkill(int i) {
        return i + 25 * iteration;
    }

    public static void refresh() {
        _iteration = null;
    }

    public static void iterate() {
        int nextIteration = iteration + 1;
        // The next count is computed before DeleteAll wipes every saved key. The count is then
        // written back, and the filter cache is cleared so no stale flags survive.
        PlayerPrefs.DeleteAll();
        PersistentStateFilter.clearStateCache();
        PlayerPrefs.SetInt( "GameIteration", nextIteration );
        _iteration = null;
    }
}
