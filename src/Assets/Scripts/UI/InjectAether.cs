/*
 * Drives a hold-to-inject crafting step. Pressing while the crafting panel is ready shakes the
 * aether meter and crafting camera, spawns an aether particle, and makes Update raise
 * InjectProgress; releasing stops the shake and lets progress drain. Update scrubs three
 * animations to the current progress and calls Craft once progress reaches 1, which resets it and
 * plays the panel's completion animation.
 */
using System;
using UnityEngine;
using System.Collections;

public class InjectAether : MonoBehaviour
{
	// Reference to Crafting Panel
	public UICraftingPanel CraftingPanel;
	private GameObject Aethermeter;
	private GameObject overlay;
	private GameObject CraftingCamera;
	private bool goUp;
	private string aetherAnim = "Aethermeter Shake";
	private string overlayAnim = "Go Purple";
	private string camAnim = "Crafting Vertigo";
	
	// Shake amount
	public float amt = 5F;
	
	[Range(0, 1)]
	public float InjectProgress;


	// Use this for initialization
	void Start()
	{
		// These references are read once here, so the HUD and panel must already exist when Start
		// runs.
		Aethermeter = UIGamePanelManager.Instance.TheHUD.UIAetherMeter.gameObject;
		overlay = CraftingPanel.Overlay;
		CraftingCamera = CraftingPanel.CraftingCamera;
	}

	void OnPress(bool isDown)
	{
		// A release, or a press while the panel is not ready, also runs Uninject.
		if (isDown && CraftingPanel.isReady)
			Inject();
		else 
			Uninject();
	}
	
	void Inject()
	{
		goUp = true;
		Hashtable ht = new Hashtable();
		ht.Add("time", 1);
		ht.Add("islocal", true);
		ht.Add("amount", new Vector3(amt,amt,amt));

		iTween.ShakePosition(Aethermeter, ht);
		iTween.ShakePosition(CraftingCamera, ht);

        UnityEngine.GameObject particle = UnityEngine.Resources.Load("Prefabs/Particles/Aether") as UnityEngine.GameObject;

		if (particle == null)
		{
		  return;
		}
        // The layer is set on the loaded prefab before instantiating, so the spawned copy inherits
        // this object's layer.
        particle.layer = gameObject.layer;
		Instantiate(particle, CraftingPanel.CraftingArea.anim.transform.position + Vector3.up+Vector3.forward, particle.transform.rotation);
	}
	
	void Uninject()
	{
		goUp = false;
		Destroy(Aethermeter.GetComponent<iTween>());
		// Removing the iTween components ends the shakes, and zeroing the local positions undoes
		// any offset they left.
		Aethermeter.transform.localPosition = Vector3.zero;
		Destroy(CraftingCamera.GetComponent<iTween>());
		CraftingCamera.transform.localPosition = Vector3.zero;
	}

	// Some visual effects to show anxiety when gasping out of the crafting area
	public void CraftingAnimations()
	{
		Aethermeter.GetComponent<Animation>().Play("Aethermeter Shake");
		overlay.GetComponent<Animation>().Play("Go Purple");
		CraftingCamera.GetComponent<Animation>().Play("Crafting Vertigo");
		
		Hashtable ht = new Hashtable();
		ht.Add("time", 1);
		ht.Add("islocal", true);
		ht.Add("amount", new Vector3(amt,amt,amt));

		iTween.ShakePosition(Aethermeter, ht);
		iTween.ShakePosition(CraftingCamera, ht);

        UnityEngine.GameObject particle = UnityEngine.Resources.Load("Prefabs/Particles/Aether") as UnityEngine.GameObject;

        if (particle == null)
		{
		  return;
		}
        particle.layer = gameObject.layer;
		Instantiate(particle, CraftingPanel.CraftingArea.anim.transform.position + Vector3.up+Vector3.forward, particle.transform.rotation);
	}

	// Update is called once per frame
	void Update()
	{
		if (!goUp && InjectProgress <= 0)
			return;

		// Progress rises one unit per second while held and falls twice as fast when released:
		// holding for a full second crafts, and letting go at 0.6 drains to 0 in 0.3 seconds.
		if (goUp)
			InjectProgress += Time.deltaTime;
		else
			InjectProgress = Mathf.Clamp(InjectProgress - 2 * Time.deltaTime, 0, 1);

		if (InjectProgress >= 1)
			Craft();
		else if (InjectProgress <= 0)
		{
			Aethermeter.GetComponent<Animation>().Play("Highlight");
		}

		// Speed 0 freezes each animation so its normalizedTime can be set directly, making the
		// shake, purple overlay and camera vertigo follow InjectProgress.
		Aethermeter.GetComponent<Animation>()[aetherAnim].speed = 0;
		Aethermeter.GetComponent<Animation>().Play(aetherAnim);
		Aethermeter.GetComponent<Animation>()[aetherAnim].normalizedTime = InjectProgress;

		overlay.GetComponent<Animation>()[overlayAnim].speed = 0;
		overlay.GetComponent<Animation>().Play(overlayAnim);
		overlay.GetComponent<Animation>()[overlayAnim].normalizedTime = InjectProgress;

		CraftingCamera.GetComponent<Animation>()[camAnim].speed = 0;
		CraftingCamera.GetComponent<Animation>().Play(camAnim);
		CraftingCamera.GetComponent<Animation>()[camAnim].normalizedTime = InjectProgress;
	}

	void Craft()
	{
        goUp = false;
		InjectProgress = 0;
		CraftingPanel.CraftingArea.PlayCraftingAnimation("Complete");
		Aethermeter.GetComponent<Animation>().Stop();
		Aethermeter.GetComponentInChildren<AnimatedColor>().color = Color.white;
	}

}
