/*
 * Makes a clickable collectible that is only clickable while the standing camera is enabled. On a
 * hit, it plays an optional sound, pays out its quantity, and destroys itself. Points pickups go
 * to GlobalModel points, scaled by the new-game-plus round, and are remembered in PlayerPrefs
 * under the level name and position. Start destroys a points pickup that was already taken. Other
 * currencies go through grantCurrency. Start disables the component when the collider or
 * StandingCamera is missing.
 */
using UnityEngine;

public class Pickupable : MonoBehaviour {
    private Camera camera;
    public int quantity = 1;
    public string currency;
    private string self;
    public AudioClip collectSound;
    public string statement;
    public TextMessage textMessage;

    void Start () {
        string failure = null;
        if (collider == null) {
            failure = "has no collider!";
        } else {
            var standingCamera = FindObjectOfType(typeof(StandingCamera));
            if (standingCamera == null) {
                failure = "can't find the standup camera.";
            } else {
                var standing = (StandingCamera) standingCamera;
                camera = standing.camera;
            }
        }
        if (failure != null) {
            LogIdentityString.error(this, failure);
            enabled = false;
        } else {
            // if player already found this in a prior screen visit...
            if ( PlayerPrefs.GetInt( "gold " + Application.loadedLevelName + " " + transform.position.ToString(), 0 ) == 1 ) {
                // ...destroy it
                Destroy( gameObject );
            }
        }
    }
	
	void Update () {
        // StandingCamera turns its camera off when disabled, so clicks only count during standing.
        if ( camera.enabled && Input.GetMouseButtonDown( 0 ) ) {
            Ray r = camera.ScreenPointToRay( Input.mousePosition );
            RaycastHit rh;
            bool hit = collider.Raycast( r, out rh, 100.0f );
            if ( hit ) {
                if ( collectSound != null ) {
                    // The sound plays from a separate object because this one is destroyed a few
                    // lines below.
                    GameObject collectSoundedObject = new GameObject();
                    collectSoundedObject.AddComponent<AudioSource>();
                    collectSoundedObject.audio.clip = collectSound;
                    collectSoundedObject.transform.position = transform.position;
                    collectSoundedObject.AddComponent<PlaySoundThenOffSelf>();
                }
                var currencies = GlobalModel.singleton.currencies;
                if (currencies != null) {
                    if (currency.Equals("points")) {
                        // quantity is overwritten with the scaled value. For example, at iteration
                        // 1 a quantity of 5 becomes 10005, and that figure is both added and
                        // shown.
                        quantity = NewGamePlus.transformPoints(quantity);
                        // Only points pickups write this key, so the check in Start only removes
                        // points pickups.
                        PlayerPrefs.SetInt( "gold " + Application.loadedLevelName + " " + transform.position.ToString(), 1 );
                        GlobalModel.singleton.points += quantity;
                        GlobalModel.singleton.flush();

                        if ( textMessage != null ) {
                            var tmObj = (TextMessage) Instantiate( textMessage );
                            // The TextMesh is looked for under the first child of the spawned
                            // message.
                            var textMesh  = (TextMesh) tmObj.transform.GetChild(0).GetComponentInChildren( typeof(TextMesh) );
                            if ( textMesh != null ) {
                                textMesh.text = "You found " + quantity + " gold.";
                            }
                        }
                    } else {
                        currencies.grantCurrency(currency, quantity);
                    }
                }
                // The object is destroyed on a hit even when currencies is null and nothing was
                // granted.
                Destroy( gameObject );
            }
        }
	}
}
