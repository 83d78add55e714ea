/*
 * Darkens the main camera's background and then brings it back, destroying its GameObject when
 * done. Start records the camera's current background color. Update multiplies that stored color
 * by DarkScale, which falls at darkVariationSpeed per second to minDarkScale and then returns to
 * 1, either at once or at the same rate.
 */
using UnityEngine;

public class VFX_DarkenDay : MonoBehaviour {

    public bool instantReturn = true;
    public bool returnToNormal = false;

    public Color skyColor = Color.white;
    public float DarkScale = 1;
    public float darkVariationSpeed = 2;
    public float minDarkScale = 0.33f;

    public Camera myCamera;
    void Start() {

        myCamera = Camera.main;
        skyColor = myCamera.backgroundColor;
    }

	// Update is called once per frame
	void Update () {
        if ( returnToNormal == false )
        {
            DarkScale -= Time.deltaTime * darkVariationSpeed;
            if ( DarkScale < minDarkScale)
            {
                DarkScale = minDarkScale;
                returnToNormal = true;
            }
        }
        else if ( instantReturn )
        {
            DarkScale = 1.0f;
        }
        else
        {
            DarkScale += Time.deltaTime * darkVariationSpeed;
            if ( DarkScale >= 1.0f ) DarkScale = 1.0f;
        }

        // The three-argument Color constructor sets alpha to 1. Each channel scales from the color
        // recorded at Start, so DarkScale 0.5 halves each channel.
        myCamera.backgroundColor = new Color(skyColor.r * DarkScale, skyColor.g * DarkScale, skyColor.b * DarkScale);

        if (returnToNormal && DarkScale >= 1.0f)
        {
            Destroy(gameObject);
            return;
        }
    }
}
