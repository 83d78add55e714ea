using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Item;

/// <summary>
/// Handles DW promotion animation.
/// This script also handles changes of materials between the different DW
/// animation steps (Ether Pattern movement, transition animation, and finish particle effect)
/// </summary>
public class DisplayWithAether : MonoBehaviour {
	/// <summary>
	/// DW Transition Animation status type.
	/// </summary>
	public enum DWStatus {
		NotActive,
		DraggingDW,
		ReleasedDW,
		Transition,
		Visible,
		finish,
		/// <summary>
		/// NoInfo means "nothing pending" for newStatus. As the initial previous status, it makes
		/// the first Update count as a change.
		/// </summary>
		NoInfo
	};

	/// <summary>
	/// Reference to current DW Status from script
	/// </summary>
	public DWStatus myStatus = DWStatus.NotActive;
	/// <summary>
	/// Previous status reference. To check if we are progressing
	/// into another stage/status of the transition animation.
	/// </summary>
	private DWStatus myPreviousStatus = DWStatus.NoInfo;
	/// <summary>
	/// pseudo-normalized transition value. Controls the amount of
	/// materials change when the transition animation is in progress
	/// </summary>
	public float normalizedTransition = 0f;
	/// <summary>
	/// How fast the normalizedTransition value changes. so the DW animation 
	/// changes from one state to another
	/// </summary>
	private float transitionSpeed = 0.75f;
	/// <summary>
	/// Array of MeshRenderers from our DW object. Useful to duplicate rendering
	/// with different materials (Ether Pattern Dreamweaver alpha with
	/// all original meshes and original shaders, or normal DW transition
	/// animation that also keeps the original materials but with a different shader
	/// that also defines some parameters to control the animation flow)
	/// </summary>
	public List<MeshRenderer> dwRenderer = new List<MeshRenderer>();
    public List<MeshRenderer> dwTransitionRenderer = new List<MeshRenderer>();
	public List<MeshRenderer> originalRenderer = new List<MeshRenderer>();
    public List<ParticleSystem> dwParticleSystem = new List<ParticleSystem>();
    /// <summary>
    /// Current state of the DW Transition Animation
    /// </summary>
    private DWStatus newStatus = DWStatus.NoInfo;
	/// <summary>
	/// Reference to the "actual" PF DW GameObject
	/// </summary>
	public GameObject visualsGO;
	/// <summary>
	/// Reference to the DW GameObject that handles Ether Pattern materials
	/// </summary>
	public GameObject dwPropGO;
	/// <summary>
	/// Reference to the DW Transition GameObject that handles Ether Pattern materials
	/// </summary>
    public GameObject dwPropTransitionGO;
	/// <summary>
	/// Reference to the DW Transition Particles GameObject
	/// </summary>
    public GameObject dwPropParticlesGO;
	/// <summary>
	/// Reference to the visual amount of DW available
	/// </summary>
    public int debugAetherCount;
	/// <summary>
	/// Reference to DreamweaverHelper script, to keep the DisplayWithAether
	/// script clean from set up and reseting code.
	/// </summary>
	private DreamweaverHelper dreamweaverHelper;    
    void Awake() {
		dreamweaverHelper = GetComponent<DreamweaverHelper>();
    }

    /// <summary>
    /// Waits for the panel manager before subscribing. It then yields every frame until both
    /// renderer lists are non-empty, and only then zeroes the materials.
    /// </summary>
    IEnumerator Start() {
		while (UIGamePanelManager.Instance == null)	{
			yield return null;
		}

        if (UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null) {
			UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate += PlayerCollectAetherUpdate;
        }
        if (dreamweaverHelper != null) {
			dreamweaverHelper.RunTimeExtraSetup();
        }
        else {
            Debug.Log("[Dreamweaver] No dreamweaver attached to the object");
        }
        while (dwRenderer.Count == 0 || dwTransitionRenderer.Count == 0) {
            yield return null;
        }

        UpdateDWPropMaterial(0f);
        UpdateDWTransitionMaterial(0f);
    }

	/// <summary>
	/// Updates the Aether visuals according to player's activity and the transition 
	/// animation status.
	/// </summary>
	/// <param name="isCollecting">Determines if collection is active or not.</param>
    void PlayerCollectAetherUpdate ( bool isCollecting ){

        Item.UserItem aetherUser = ItemManager.Instance.GetUserItem("CUR_Aether");
        // A missing aether item counts as zero.
        int aetherCount = (aetherUser != null ? aetherUser.Count : 0);
        debugAetherCount = aetherCount;

        Item.UserItem dreamweaverUser = ItemManager.Instance.GetUserItem("ITM_DreamWeaver");

        // Acts only in Explorable mode, when no status is pending and not already in Transition or
        // Visible. Dragging needs aether above zero and at least one DreamWeaver item. Stopping
        // collection while dragging moves to ReleasedDW.
        if ( UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable ) {
            if (newStatus==DWStatus.NoInfo && myStatus!=DWStatus.Transition && myStatus!=DWStatus.Visible) {
                if ( isCollecting && aetherCount>0 ) {
                    if (dreamweaverUser != null && dreamweaverUser.Count>0) {
                        if (myStatus != DWStatus.DraggingDW) {
                            UpdateStatus(DWStatus.DraggingDW);
                        }
                    }
                }
                // released the drag on the DW icon, and we were draggin it!
                else {
                    if (myStatus == DWStatus.DraggingDW) {
                        UpdateStatus(DWStatus.ReleasedDW);
                    }
                }
            }
        }
    }
	/// <summary>
	/// Updates the current status of the transition animation
	/// </summary>
	/// <param name="status">New DW Status.</param>
    public void UpdateStatus(DWStatus status) {
        // Takes effect on the next Update, not at once. A later call in the same frame replaces an
        // earlier one.
        newStatus = status;
    }
	
	// Update is called once per frame
	void Update () {
		if (visualsGO && dwPropGO && dwPropTransitionGO) { 
            // if we do have a new status, and it's different from the DW current state, update the 
            // DW state to reflect what's going on in code
			if ( newStatus != DWStatus.NoInfo ) {
				myStatus = newStatus;
				newStatus = DWStatus.NoInfo;
            }
            // During Transition, normalizedTransition runs from 0 to 2. From 0 to 1 it slices in,
            // and from 1 to 2 it slices out with the real visuals on.
            if (myStatus == DWStatus.Transition && normalizedTransition >= 0f) {
                // handles the forced transition state to lock it into the Visible status
                if (myPreviousStatus == DWStatus.Transition && normalizedTransition >= 2f) {
                    myStatus = DWStatus.Visible;
                }
                // starts normalized Transition value to 0, this is for the automatic transition after pointing to the inventory
                if (myPreviousStatus != DWStatus.Transition) {
                    normalizedTransition = 0f;
                }
            }
            // if we are transitioning, runs the transition animation
			if (myStatus == DWStatus.Transition && normalizedTransition < 2f) {
                // Both branches meet at 1 with slice 1 and intensity 2. For example, at 0.5 the
                // slice is 0.5 and intensity is 1.25. At 1.5 the slice is 0.5 and intensity is
                // 0.75.
                if (normalizedTransition <= 1f) {
                    UpdateDWTransitionMaterial(normalizedTransition);
                    UpdateDWPropMaterial(1f + (normalizedTransition * normalizedTransition));
                }
                else {
                    visualsGO.SetActive(true);
                    UpdateDWTransitionMaterial(2f - normalizedTransition);
                    UpdateDWPropMaterial(3f - (normalizedTransition * normalizedTransition));
                }
			}

            // Each setup block below runs only on the frame the status changes, because
            // myPreviousStatus is written at the end of Update.
            if ( myStatus == DWStatus.ReleasedDW && myPreviousStatus != myStatus ) {
                UpdateDWParticles(0);
            }
            if (myStatus == DWStatus.NotActive && myPreviousStatus != myStatus) {
                visualsGO.SetActive(false);
				dwPropGO.SetActive(false);
				dwPropTransitionGO.SetActive(false);
				if (dwPropParticlesGO) dwPropParticlesGO.SetActive(true);
                UpdateDWParticles(0);
            }
            if (myStatus == DWStatus.DraggingDW && myPreviousStatus != myStatus) {
                visualsGO.SetActive(false);
				dwPropGO.SetActive(true);
				dwPropTransitionGO.SetActive(false);
				if (dwPropParticlesGO) dwPropParticlesGO.SetActive(true);
                UpdateDWParticles(1);
				normalizedTransition = 0f;
			}
			if (myStatus == DWStatus.Transition && myPreviousStatus != myStatus) {
                visualsGO.SetActive(false);
				dwPropGO.SetActive(true);
				dwPropTransitionGO.SetActive(true);
				if (dwPropParticlesGO) dwPropParticlesGO.SetActive(true);
                normalizedTransition = 0f;
            }
            if (myStatus == DWStatus.Visible ) {
                // if we got a pop-up event to display Dreamweaver, we need to setup the visuals for this state
                if (myPreviousStatus != myStatus)
                {
                    visualsGO.SetActive(true);
					dwPropGO.SetActive(false);
					dwPropTransitionGO.SetActive(false);
					if (dwPropParticlesGO) dwPropParticlesGO.SetActive(true);
                    UpdateDWParticles(0);
					normalizedTransition = 0f;
                }
			}

			// which status am I in so I can calculate the animations.
			if (myStatus != DWStatus.NotActive) {
                // Handles the Transition back to NotActive flow
				if (myStatus == DWStatus.ReleasedDW) {
					// when releasing the DW we need to have the same visual feedback as when we dragged it.
					// the actual model is still deactivated and we are showing the DW Transition properties.
					normalizedTransition -= Time.deltaTime;
					// back on track! let's transition back to being nothing! yay! weeee!!!
					if (normalizedTransition < 0 ) { 
						normalizedTransition=0;
						UpdateStatus( DWStatus.NotActive ) ;
					}
				// DW behavior when transitioning into the visible state
				} else if (myStatus == DWStatus.Transition) {
                    // At a speed of 0.75, going from 0 to 2 takes about 2.7 s. Particles turn off
                    // once the value passes 1.
                    normalizedTransition += Time.deltaTime * transitionSpeed;
                    if (normalizedTransition > 1f) { UpdateDWParticles(0); }
				// this is the one that keeps the visual state
				} else {
					// In DraggingDW and Visible the value climbs until just past 1 and then holds.
					if (normalizedTransition <= 1) normalizedTransition += Time.deltaTime * transitionSpeed ;
				}
			}
            // sets up DW properties visual outcome during the DraggingDW status and the last step of the transition.
            if ( (myStatus == DWStatus.DraggingDW  || myStatus == DWStatus.ReleasedDW) && normalizedTransition < 1f ) {
				UpdateDWPropMaterial(normalizedTransition);
			}
            myPreviousStatus = myStatus;
		}
	}

	/// <summary>
	/// Updates the dw properties material.
	/// </summary>
	/// <param name="value">Update fo the Intensity material variable.</param>
	private void UpdateDWPropMaterial (float value) {
		// Writes to shared materials, so every renderer using the same material sees the change.
		// After RunTimeExtraSetup, all dwRenderer entries share one instance.
		for (int i=0;i<dwRenderer.Count;i++) { 
			if (dwRenderer[i]) { 
				for (int j=0;j<dwRenderer[i].sharedMaterials.Length;j++) {
					dwRenderer[i].sharedMaterials[j].SetFloat("_Intensity",value*1.0f);
				}
			}
		}
	}

	/// <summary>
	/// Updates the DW transition material.
	/// </summary>
	/// <param name="value">Update fo the SliceAmount material variable.</param>
	private void UpdateDWTransitionMaterial (float value) {
        for (int i = 0; i < dwTransitionRenderer.Count; i++) {
            if (dwTransitionRenderer[i]) {
                for (int j = 0; j < dwTransitionRenderer[i].sharedMaterials.Length; j++) {
                    dwTransitionRenderer[i].sharedMaterials[j].SetFloat("_SliceAmount", value);
                }
            }
        }
	}

	/// <summary>
	/// Updates the DW transition alpha.
	/// </summary>
	/// <param name="value">Alpha value.</param>
	private void UpdateDWTransitionAlpha (float value) {
    }

	/// <summary>
	/// Updates the DW particles.
	/// </summary>
	/// <param name="value">0 = off, 1 = on</param>
	private void UpdateDWParticles (int value) {
		// Only systems whose emission is off are cycled and enabled, so repeated calls leave
		// running ones alone. Any value other than 0 or 1 does nothing.
		if (value == 1){
			for (int i=0;i<dwParticleSystem.Count;i++) { 
				if (!dwParticleSystem[i].enableEmission) {
                    dwParticleSystem[i].gameObject.SetActive(false);
                    dwParticleSystem[i].gameObject.SetActive(true);
                    dwParticleSystem[i].enableEmission = true;
                }
			}
		} else if (value == 0) {
			for (int i=0;i<dwParticleSystem.Count;i++) { 
				dwParticleSystem[i].enableEmission = false;
			}
		}
	}

}
