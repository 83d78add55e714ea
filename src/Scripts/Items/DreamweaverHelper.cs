using UnityEngine;
using System.Collections.Generic;
using Item;

/// <summary>
/// Helper script to instantiate propper objects and set them up according to the 
/// DW DisplayWithAether script.
/// 
/// dwPropMaterial uses DW Ether Pattern shader.
/// dwPropTransition uses our DW Transition Animation shader.
/// deactivated by default until Error Helper is decided to be removed, or the next PF Hub.
/// </summary>
[ExecuteInEditMode]
[RequireComponent (typeof (DisplayWithAether))]
public class DreamweaverHelper : MonoBehaviour {
    /// <summary>
    /// material reference of Dreamweaver Ether Pattern
    /// </summary>
    public Material dwPropMaterial;    
	/// <summary>
	/// material reference of Dreamweaver Transition Animation
	/// </summary>
	public Material dwPropTransitionMaterial;    
    /// <summary>
    /// Reference to the DW Particle prop to instantiate
    /// </summary>
    public GameObject particleSample; 
	/// <summary>
	/// Reference to the DW GameObject
	/// </summary>
    public GameObject AetherVisualsGO;	
	/// <summary>
	/// Reference to the DisplayWithAether script, where material setup resides 
	/// </summary>
	private DisplayWithAether displayWithAether;
    /// <summary>
    /// List of objects to exclude from materials change
    /// </summary>
	public List<Transform> excludedObjects = new List<Transform>();
    /// <summary>
    /// reference to the dreamweaver common overlay that will be eliminated for the next PF Hub
    /// </summary>
    static DreamweaverOverlay overlay;


    /// <summary>
    /// ExecuteInEditMode lets Awake run in the editor, so the build and clear methods work there.
    /// That is why DestroyImmediate is used.
    /// </summary>
    void Awake () {
		displayWithAether = GetComponent<DisplayWithAether>();
	}

    /// <summary>
    /// sets up our prefab properly with the required instantiated objects.
    /// This function is usefull to speed up prefab creation, and doesn't have to be used
    /// but until PF has an Designer-Developer friendly way for prefab creation of this complexity
    /// this kind of setup will be necessary
    /// </summary>
    public void BuildDreamweaverAssets() {
        // All four references are required. particleSample is optional and only skips the particle
        // object.
        if (displayWithAether == null || AetherVisualsGO == null || dwPropMaterial == null || dwPropTransitionMaterial == null) {
            Debug.LogWarning("not all necessary DreamweaverHelper references were set");
            return;
        }
        // Clears first so repeated builds do not stack duplicate clones.
        ClearAll();
        displayWithAether.visualsGO = AetherVisualsGO;

        displayWithAether.dwPropGO = CloneOriginal ( "DWPropGO" );
        // Only this call saves the original renderers. The transition call passes false, so
        // originalRenderer keeps this pass's list for RunTimeExtraSetup.
        displayWithAether.dwRenderer = AssignMaterialToAllRenderers(displayWithAether.dwPropGO, dwPropMaterial, true); 
        
		displayWithAether.dwPropTransitionGO = CloneOriginal ( "DWTransitionPropGO" );
        displayWithAether.dwTransitionRenderer = AssignMaterialToAllRenderers(displayWithAether.dwPropTransitionGO, dwPropTransitionMaterial, false);

		if (particleSample) { 
			displayWithAether.dwPropParticlesGO = new GameObject ( "DWParticlesGO" );
			displayWithAether.dwPropParticlesGO.transform.parent = transform;
			displayWithAether.dwPropParticlesGO.transform.position = AetherVisualsGO.transform.position;
			displayWithAether.dwPropParticlesGO.transform.rotation = AetherVisualsGO.transform.rotation;
			displayWithAether.dwParticleSystem = CreateParticleObjects ( displayWithAether.dwPropParticlesGO, particleSample );
		}
		
		// These writes go to the material assets themselves, not to copies.
		dwPropMaterial.SetFloat("_Intensity", 0.0f);
		dwPropTransitionMaterial.SetFloat("_Intensity", 0.0f);
	}

    /// <summary>
    /// clones the original model to stack in the same place as the visual rendering
    /// </summary>
    /// <param name="newName">New name for the game object clone</param>
    /// <returns>The cloned game object</returns>
    private GameObject CloneOriginal(string newName ) {
		// Parented under this transform while copying world position and rotation. The scale
		// copied is AetherVisualsGO's local scale.
		GameObject propClone = Instantiate(AetherVisualsGO);
		propClone.transform.parent = transform;
		propClone.transform.position = AetherVisualsGO.transform.position;
		propClone.transform.rotation = AetherVisualsGO.transform.rotation;
		propClone.transform.localScale = AetherVisualsGO.transform.localScale;
		propClone.name = newName;
		return propClone;
    }

    /// <summary>
    /// Assigns a new material to all game object renderers, the saves the orginal renderer is the flag is on
    /// the comparison of original materials and renderers is necessary to hi-jack the original textures
    /// and apply to edge shaders, like a Ghost of the original model
    /// </summary>
    /// <param name="go">The GameObject to lookup on all renderers</param>
    /// <param name="mat">The material to store on all GameObject renderers</param>
    /// <param name="saveOriginalRenderer">Flag that determines if we should track down the original renderers or not</param>
    private List<MeshRenderer> AssignMaterialToAllRenderers ( GameObject go, Material mat, bool saveOriginalRenderer ) {
        if (saveOriginalRenderer) {
            displayWithAether.originalRenderer = new List<MeshRenderer> ();
        }

        var assignedRendererList = new List<MeshRenderer>();
        // Clone and original transforms are paired by index. This relies on the clone having the
        // same hierarchy order, which a fresh Instantiate gives.
        Transform[] allTransforms = AetherVisualsGO.GetComponentsInChildren<Transform>();
        Transform[] allTransforms2 = go.GetComponentsInChildren<Transform> ();

        for (int i=0;i<allTransforms2.Length;i++) {
			var gTransform = allTransforms2[i];
			// Exclusions are matched against the original's transforms, so excludedObjects must
			// hold children of AetherVisualsGO.
			if ( excludedObjects.Contains( allTransforms[i] ) == false ) { 
				MeshRenderer tempMeshRenderer;
				if (saveOriginalRenderer) {
                    // For an unaltered clone, each original renderer added here pairs with the
                    // clone renderer added below. This keeps the two lists index-aligned.
                    var originalMeshRenderer = allTransforms[i].GetComponent<MeshRenderer>();
                    if (originalMeshRenderer) {
                        displayWithAether.originalRenderer.Add(originalMeshRenderer);
                    }
				}

				tempMeshRenderer = gTransform.GetComponent<MeshRenderer>(); 
                if (tempMeshRenderer) {
                    assignedRendererList.Add(tempMeshRenderer);
					int matLenght = tempMeshRenderer.sharedMaterials.Length;
					// Every slot gets the same material, and the slot count is kept.
					Material[] tempMatArray = new Material[matLenght];
					for (int j=0;j<matLenght;j++){
						tempMatArray[j] = mat;
					}
					tempMeshRenderer.sharedMaterials = tempMatArray;
				}
            }
        }

        return assignedRendererList;
    }

    /// <summary>
    /// Creates additional properties for the dw transition, like particles.
    /// </summary>
    /// <param name="go">GameObject to apply the setup.</param>
    /// <param name="particleSample">A Particle system gameobject.</param>
	private List<ParticleSystem> CreateParticleObjects ( GameObject go, GameObject particleSample ) {
        var particleSystemList = new List<ParticleSystem>();
        Transform [] allTransforms = AetherVisualsGO.GetComponentsInChildren<Transform>();
		Vector3 tempCenter = Vector3.zero;
		for (int i=0;i<allTransforms.Length;i++){
			tempCenter += allTransforms[i].position;
		}
		// Averages the positions of every transform. For example, a root at (0,0,0) and one child
		// at (2,0,0) give (1,0,0). The root is always included, so the count is never zero.
		tempCenter/=(float)allTransforms.Length;
		GameObject tempGO = Instantiate ( particleSample, tempCenter, Quaternion.identity );
		tempGO.transform.parent = go.transform;
		ParticleSystem tempPS = tempGO.GetComponent< ParticleSystem > ();
        if (tempPS) {
            particleSystemList.Add(tempPS);
        }
        return particleSystemList;
    }


    /// <summary>
    /// Sets up materials and other components to be excutable at runtime
    /// this is usefull if we want to setup values with animation curves
    /// </summary>
	public void RunTimeExtraSetup () {
		if (displayWithAether.dwRenderer.Count>0) {
			// One copy is shared by every prop renderer, so intensity changes drive them together
			// without touching the asset.
			Material tempMaterial = Instantiate(displayWithAether.dwRenderer[0].material);
			for (int i=0;i<displayWithAether.dwRenderer.Count;i++) { 
				if (displayWithAether.dwRenderer[i]) { 
					Material [] tempMatArray = new Material [displayWithAether.dwRenderer[i].sharedMaterials.Length];
					for (int j=0;j<displayWithAether.dwRenderer[i].sharedMaterials.Length;j++){
						tempMatArray[j] = tempMaterial;
					}
					displayWithAether.dwRenderer[i].sharedMaterials = tempMatArray;
				}
			}
		}

		if (displayWithAether.dwTransitionRenderer.Count>0) {
			 for (int i=0;i<displayWithAether.dwTransitionRenderer.Count;i++) { 
				if (displayWithAether.dwTransitionRenderer[i]) { 
					Material [] tempMatArray = new Material [displayWithAether.dwTransitionRenderer[i].sharedMaterials.Length];
					for (int j=0;j<displayWithAether.dwTransitionRenderer[i].sharedMaterials.Length;j++){
						// Each slot gets its own copy because each takes a different _MainTex from
						// the matching original slot.
						tempMatArray[j] = Instantiate(displayWithAether.dwTransitionRenderer[0].material);
						if (i < displayWithAether.originalRenderer.Count) {
							tempMatArray[j].SetTexture ( "_MainTex", displayWithAether.originalRenderer[i].sharedMaterials[j].mainTexture );
						}
						else {
							Debug.LogWarning("[Dreamweaver] Renderer list count mismatch on " + name, this);
						}
					}
					displayWithAether.dwTransitionRenderer[i].sharedMaterials = tempMatArray;
				}
			}
		}
	}

    /// <summary>
    /// Clears all references in our prefab
    /// </summary>
	public void ClearAll () {
		// DestroyImmediate is used so clearing also works in edit mode. The references are nulled
		// afterwards.
		DestroyImmediate(displayWithAether.dwPropGO);
		DestroyImmediate(displayWithAether.dwPropTransitionGO);
		DestroyImmediate(displayWithAether.dwPropParticlesGO);
		
		// just clearing the references... not sure if Destroy does that for us...
		if ( displayWithAether ) { 
			displayWithAether.originalRenderer.Clear();
			displayWithAether.dwRenderer.Clear();
			displayWithAether.dwTransitionRenderer.Clear();
			displayWithAether.dwParticleSystem.Clear();
			displayWithAether.visualsGO = null;
			displayWithAether.dwPropGO = null;
			displayWithAether.dwPropTransitionGO = null;
			displayWithAether.dwPropParticlesGO = null;
		}
	}
}
