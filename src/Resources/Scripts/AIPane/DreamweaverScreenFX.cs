/*
 * Fades a smoke and vignette screen effect in while the player collects aether in explorable mode
 * and owns a DreamWeaver item, and fades it out otherwise. Start waits for the HUD and subscribes
 * to the aether meter's collect event. The handler only flips isActive, and Update moves
 * transition toward 1 or 0 each frame, driving visibility, vignette alpha, colour-correction
 * intensity and smoke tint from it.
 */
using System.Collections;
using UnityEngine;

public class DreamweaverScreenFX : MonoBehaviour
{
	public float transition;
	public float transitionSpeed = 1f;
	public float baseSmokeDensity = 0.2f;

	public bool isActive;
	public GameObject visuals;
	public Material smokeMaterial;
	public UIWidget myVignettingWidget;
	public Transform myVignettingTransform;
	public Transform CloudsTransform;
	public ColorCorrectionCurvesDW myColorCorrectionCurves;

	private IEnumerator Start()
	{
		// Polls once per frame until both the panel manager and its HUD exist; if the HUD has no
		// aether meter, the event is never subscribed.
		while (UIGamePanelManager.Instance == null || UIGamePanelManager.Instance.TheHUD == null)
			yield return 0;
		
		if (UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null)
			UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate += PlayerCollectAetherUpdate;
	}

	private void PlayerCollectAetherUpdate(bool isCollecting)
	{
		var aetherItem = Item.ItemManager.Instance.GetUserItem("CUR_Aether");
		var aetherCount  = aetherItem != null ? aetherItem.Count : 0;

		var dreamWeaverItem = Item.ItemManager.Instance.GetUserItem("ITM_DreamWeaver");

		if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable)
		{
			if (isCollecting && aetherCount > 0)
			{
				// Collecting with aether but no DreamWeaver leaves isActive unchanged; outside
				// explorable mode the event changes nothing.
				if (dreamWeaverItem != null && dreamWeaverItem.Count > 0)
				{
					isActive = true;
				}
			}
			else
			{
				isActive = false;
			}
		}
	}

	private void Update()
	{
		if (visuals && smokeMaterial)
		{
			if (isActive)
			{
				// With transitionSpeed 1 a full fade takes one second; with speed 2 it takes half
				// a second.
				transition += Time.deltaTime * transitionSpeed;
				if (transition >= 1)
				{
					transition = 1;
				}
			}
			else
			{
				transition -= Time.deltaTime * transitionSpeed;
				if (transition <= 0)
				{
					transition = 0;
				}
			}

			if (transition == 0)
			{
				visuals.SetActive(false);
				if (myVignettingTransform && myColorCorrectionCurves)
				{
					myVignettingTransform.gameObject.SetActive(false);
					myColorCorrectionCurves.enabled = false;
				}
			}
			else
			{
				visuals.SetActive(true);
				if (myVignettingTransform && myColorCorrectionCurves)
				{
					myVignettingTransform.gameObject.SetActive(true);
					myColorCorrectionCurves.enabled = true;
				}
			}
			
			if (myVignettingWidget && myColorCorrectionCurves)
			{
				myVignettingWidget.color = new Color(1f, 1f, 1f, transition);
				myColorCorrectionCurves.intensity = transition;
			}
			smokeMaterial.SetColor("_TintColor", new Color(baseSmokeDensity, baseSmokeDensity, baseSmokeDensity, transition));
			
		}
		else
		{
			Debug.LogWarning("visuals and/or smokeMaterial references missing");
		}
	}
}
