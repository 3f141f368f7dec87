/*
 * Finds the Metacontroller on the same GameObject at Start; Update does nothing.
 */
using UnityEngine;

public class InFightMenu : MonoBehaviour {
    const float margin = 16;
    Vector3 restPosition;
    Vector3 step;
    Metacontroller metacontroller;

    public void Start() {
        metacontroller = GetComponent<Metacontroller>();
    }

    void Update() {
    }
}
