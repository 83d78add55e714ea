using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour {
    // This transform and renderer (if it exists) so we don't have to find them a lot
    Transform trans;
    Renderer rend;

    void Awake() {
        // The transform and renderer are cached once so they are not looked up every frame.
        trans = transform;
        rend = GetComponent<Renderer>();
    }

    // Every frame, if there is a main camera, change our rotation to match it
    // Every frame, if there is no main camera, hide ourselves if we are visible
    void LateUpdate() {
        // Camera.main is looked up each frame, and the renderer stays hidden while there is none.
        if (!Camera.main) {
            if (rend) {
                rend.enabled = false;
            }
            return;
        }

        if (rend && !rend.enabled) {
            rend.enabled = true;
        }
        // Copies the camera rotation, so the object lies parallel to the view plane rather than
        // pointing at the camera position.
        trans.rotation = Camera.main.transform.rotation;
    }
}
