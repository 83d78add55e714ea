/*
 * Keeps this object parented to the main camera at zero local offset and rotation, and blinks its
 * renderer. The reparenting is repeated every LateUpdate. Each time flashTimer reaches
 * flashFrequency seconds, the renderer's enabled state flips and the timer restarts, so one full
 * on-off cycle lasts twice flashFrequency.
 */
using UnityEngine;

public class CameraFlashes : MonoBehaviour {
    public float flashFrequency = 0.5f;
    public float flashTimer = 0;
    public Renderer myRenderer;

    public Camera myCamera;

    void Awake()
    {
        myCamera = Camera.main;

        if (myCamera)
        {
            transform.parent = myCamera.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

    // Update is called once per frame
	void LateUpdate () {
        if (myCamera)
        {
            transform.parent = myCamera.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
	    
        flashTimer += Time.deltaTime;
        if ( flashTimer >= flashFrequency )
        {
            if (myRenderer.enabled) myRenderer.enabled = false;
            else myRenderer.enabled = true;
            flashTimer = 0.0f;
        }
	}
}
