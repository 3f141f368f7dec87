/*
 * Shows or hides a button depending on whether the metacontroller allows an action between the two
 * fighters. The button is checked every LateUpdate. A permanently hiding button deactivates its
 * object the first time the action is refused. Any other button moves between its original
 * position and a spot far off-screen.
 */
using UnityEngine;

public class SelfHidingButton : MonoBehaviour {
    public Metacontroller metacontroller;
    public string actionTag;
    public bool isProtagonist = true; // so that character doesn't have to micromanage; this lets the same button work for 'examine me' and 'examine him'
    public bool ignoreCurrentAction = false;

    private Transform transform;
    private Fighter self;
    private Fighter other;
    private FightAction action;

    private Vector3 revealedPosition;
    private Vector3 hiddenPosition;
    public bool hidesPermanently = true;

    void Start () {
        // isProtagonist picks the roles, so the same button can test the action for either
        // fighter.
        self = ( isProtagonist ) ? metacontroller.model.protagonist : metacontroller.model.antagonist;
        other = ( isProtagonist ) ? metacontroller.model.antagonist : metacontroller.model.protagonist;
        action = ContentModel.Singleton.getActionByTag( actionTag );
        if ( action == null ) {
            Debug.LogWarning( "SelfHidingButton couldn't find action '" + actionTag + "'. Disabling." );
            // Start goes on after this warning, so the positions are still recorded.
            enabled = false;
        }
        transform = GetComponent<Transform>();
        revealedPosition = transform.localPosition;
        // Hiding moves the button far off-screen instead of disabling it, so it can return when
        // the action is allowed again.
        hiddenPosition = new Vector3( -1000.0f, -1000.0f, 0.0f );
    }

    void LateUpdate() {
        bool mayPerform = metacontroller.mayPerformAction( self, other, action, ignoreCurrentAction );
        if ( hidesPermanently && !mayPerform ) {
            // Deactivating the object stops LateUpdate, so a permanently hidden button never comes
            // back by itself.
            gameObject.SetActiveRecursively( false );
        }
        else {
            transform.localPosition = ( mayPerform ) ? revealedPosition : hiddenPosition;
        }
    }
}
