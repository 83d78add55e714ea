/*
 * Waits for the HUD, then creates the screen-effect prefab under the HUD's aether meter and passes
 * it this overlay's colour-correction reference. The instance is destroyed together with this
 * component.
 */
using System.Collections;
using UnityEngine;

public class DreamweaverOverlay : MonoBehaviour
{

    [SerializeField]
    private GameObject prefab;

    private GameObject screenFx;
    private DreamweaverScreenFX myDreamweaverScreenFX;

    public ColorCorrectionCurvesDW myColorCorrectionCurves;

    IEnumerator Start()
    {
        // Checks once per frame until both the panel manager and its HUD exist.
        while (!UIGamePanelManager.Instance || !UIGamePanelManager.Instance.TheHUD)
            yield return null;
        screenFx = Instantiate(prefab);
        myDreamweaverScreenFX = screenFx.GetComponent<DreamweaverScreenFX>();
        screenFx.transform.parent = UIGamePanelManager.Instance.TheHUD.UIAetherMeter.transform;
        if (myDreamweaverScreenFX)
        {
            // The clouds are detached while their scale is set to 1 and the root is reset.
            // Reattaching keeps that world scale, so the parent's scale does not change it.
            Transform parentTrans = myDreamweaverScreenFX.CloudsTransform.parent;
            myDreamweaverScreenFX.CloudsTransform.parent = null;
            myDreamweaverScreenFX.CloudsTransform.localScale = new Vector3(1f, 1f, 1f);
            screenFx.transform.Reset();
            myDreamweaverScreenFX.CloudsTransform.parent = parentTrans;
            
            myDreamweaverScreenFX.myColorCorrectionCurves = myColorCorrectionCurves;
        }


    }

    void OnDestroy()
    {
        Destroy(screenFx);
    }
}
