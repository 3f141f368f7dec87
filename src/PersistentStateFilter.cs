/*
 * Holds a boolean flag stored in PlayerPrefs under a tag, optionally inverted by negative. The tag
 * comes either from stateTag or from the current fight configuration's enemyTag. Values are cached
 * in one static dictionary shared by every filter. pollFilters combines all the filters on a game
 * object with And or Or.
 */
using UnityEngine;
using System.Collections.Generic;

public class PersistentStateFilter : MonoBehaviour {

    /// <summary>
    /// The cache is keyed by tag, so filters with the same tag share one cached value.
    /// </summary>
    private static Dictionary<string, bool> _state = new Dictionary<string, bool>();
    public static void clearStateCache() {
        _state.Clear();
    }

    public string stateTag = string.Empty;
    public bool readOnly = true;
    public bool pollFightConfiguration = false;
    public bool negative = false;

    private string _stateTag = null;
    public bool state {
        get {
            if ( _stateTag == null ) {
                prepareStateTag();
            }

            if ( _stateTag.Length > 0 ) {
                if ( !_state.ContainsKey( _stateTag ) ) {
                    // A stored 1 reads as true, and any other stored value, or a missing key,
                    // reads as false.
                    _state[ _stateTag ] = PlayerPrefs.GetInt( _stateTag, 0 ) == 1;
                }
                // negative flips the stored value. For example, a stored true with negative set
                // reads false.
                return negative ^ _state[ _stateTag ];
            
            }
            else {
                // An empty tag has no stored value, so the result is just negative.
                return negative;
            }
        }
        set {
            if ( _stateTag == null ) {
                // Resolved lazily, as in the getter, because state may be written before Start runs.
                prepareStateTag();
            }

            // Writes are ignored on read-only filters and on empty tags.
            if ( !readOnly && _stateTag.Length > 0 ) {
                PlayerPrefs.SetInt( _stateTag, value ? 1 : 0 );
				_state[_stateTag] = value; 
            }
        }
    }

    private void prepareStateTag() {
        // With pollFightConfiguration set, the flag follows whichever enemy the scene's fight is
        // configured for.
        if ( pollFightConfiguration ) {
            if ( LocalFightConfiguration.singleton != null ) {
                _stateTag = LocalFightConfiguration.singleton.enemyTag;
            }
            else {
                Debug.LogError( string.Format( "PersistentStateFilter on object {0} in scene {1} wants to poll the local fight configuration, but can't find any!", name, Application.loadedLevelName ) );
                // An empty tag makes the filter fall back to reading negative and ignore writes.
                _stateTag = string.Empty;
            }
        }
        else {
            _stateTag = stateTag;
        }
    }

    public void Start() {
        if ( _stateTag == null ) {
            prepareStateTag();
        }
    }

    public enum FilterOp {
        And,
        Or
    }

    /// <summary>
    /// And starts from true and Or starts from false. For example, filters reading true and false
    /// give false under And and true under Or. With no filters on the object, defaultValue is
    /// returned.
    /// </summary>
    public static bool pollFilters( GameObject go, FilterOp op, bool defaultValue ) {
        PersistentStateFilter[] psfs = go.GetComponents<PersistentStateFilter>();
        bool result = false;

        if ( psfs.Length > 0 ) {
            if ( op == FilterOp.And ) {
                result = true;
                foreach ( PersistentStateFilter psf in psfs ) {
                    result &= psf.state;
                }
            }
            else if ( op == FilterOp.Or ) {
                result = false;
                foreach ( PersistentStateFilter psf in psfs ) {
                    result |= psf.state;
                }
            }
        }
        else {
            result = defaultValue;
        }

        return result;
    }
}
