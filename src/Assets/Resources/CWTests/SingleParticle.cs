/*
 * Spawns a copy of an effect prefab under this object and animates it over lifeTime seconds by
 * writing shader properties on the copy's materials, not by moving its transform. Awake runs
 * InstantiateEffect. That removes any earlier copy through Reset, collects the new copy's
 * materials, can give them a gradient ramp texture, and sets started. Update then samples every
 * curve at timer / lifeTime and sends the results to each material. It destroys the copy once the
 * timer reaches lifeTime in play mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class SingleParticle : MonoBehaviour {
	
	public float lifeTime = 1.0f;
	
	public Transform effectPrefab;

	public float moveItxMultiplyer = 1.0f; 
	public float moveItyMultiplyer = 1.0f; 
	public float moveItzMultiplyer = 1.0f; 

	public float rotateItxMultiplyer = 1.0f; 
	public float rotateItyMultiplyer = 1.0f; 
	public float rotateItzMultiplyer = 1.0f; 
	
	public float scaleItMultiplyer = 1.0f; 
		
	public float uvItxMultiplyer = 1.0f; 
	public float uvItyMultiplyer = 1.0f; 

	public AnimationCurve moveItx = AnimationCurve.Linear(0, 0, 1, 0);
	public AnimationCurve moveIty = AnimationCurve.Linear(0, 0, 1, 0);
	public AnimationCurve moveItz = AnimationCurve.Linear(0, 0, 1, 0);

	public AnimationCurve rotateItx = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve rotateIty = AnimationCurve.Linear(0, 0, 1, 0);
	public AnimationCurve rotateItz = AnimationCurve.Linear(0, 0, 1, 0);
	
	public AnimationCurve scaleIt = AnimationCurve.Linear(0, 0, 1, 1);
	

	public AnimationCurve uvItx = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve uvIty = AnimationCurve.Linear(0, 0, 1, 0);
	
	public Vector4 setTextureLayer = new Vector4(1, 0, 0, 0);
	
	public Gradient colorOverLife;
	
	public Gradient rampGradient;
	public bool useRamp = false;

	[HideInInspector]
	private Transform spawned;
	
	private Vector3 translation = new Vector3(0, 0, 0);
	private Vector3 scale = new Vector3(1f, 1f, 1f);
	
	private float timer;
	
	private Quaternion rotation= new Quaternion();

	private Matrix4x4 m;

	#region affectorFunctions
	void Awake (){
		
		// create effect and get refs to its materials
		InstantiateEffect ();

	}

	private bool started = false;
	void Update () {
		
		// Skips frames before InstantiateEffect has run and after the copy has been destroyed.
		if ( started == false )
			return;
	
		// With lifeTime 2 and timer 0.5, s is 0.25, and every curve is sampled at that point.
		float s = timer / lifeTime;
		
		float tx = moveItx.Evaluate(s) * moveItxMultiplyer;
		float ty = moveIty.Evaluate(s) * moveItyMultiplyer;
		float tz = moveItz.Evaluate(s) * moveItzMultiplyer;
		
		// A curve value of 1 is a full turn. The default rotateItx rises linearly to 1, so at s
		// 0.5 the x angle is 180 degrees.
		float rx = rotateItx.Evaluate(s) * 360f * rotateItxMultiplyer;
		float ry = rotateIty.Evaluate(s) * 360f * rotateItyMultiplyer;
		float rz = rotateItz.Evaluate(s) * 360f * rotateItzMultiplyer;
		
		float sc = scaleIt.Evaluate(s) * scaleItMultiplyer ;
		
		translation = new Vector3 (tx, ty, tz);
		scale = Vector3.one * sc;
		
		rotation = Quaternion.Euler (rx, ry, rz);
		
		Matrix4x4 m = Matrix4x4.identity;
		m.SetTRS (translation, rotation, scale);
		
		for(int i=0; i<materials.Count; i++){
			Material mo = materials[i];
			// Cycles once per second whatever lifeTime is, so timer 2.3 gives 0.3.
			mo.SetFloat("_T", Mathf.Repeat(timer,1));
			mo.SetMatrix("_M", m);
			mo.SetVector("_L", setTextureLayer);
			mo.SetVector("_UVA", new Vector4 (uvItx.Evaluate (s)*uvItxMultiplyer, uvIty.Evaluate (s)*uvItyMultiplyer, 1, 1) );
			mo.SetColor("_Color", colorOverLife.Evaluate(s));
		}
		
		// The timer advances after the writes, so the first frame shows the curves at s 0.
		timer += Time.deltaTime;
		
		if ( timer >= lifeTime && Application.isPlaying ){
			Destroy (spawned.gameObject);
			started = false;
		}
		
	}
	private void Reset (){

		// Destroy is not allowed outside play mode, so DestroyImmediate is used there.
		if ( spawned != null )
		{
			if ( Application.isPlaying )
				Destroy (spawned.gameObject);
			else
				DestroyImmediate (spawned.gameObject);
		}
			
		materials.Clear ();

	}
	
	private void InstantiateEffect () {

		Reset ();

		spawned = Transform.Instantiate (effectPrefab);
		spawned.parent = this.transform;
		spawned.localPosition = Vector3.zero;
		spawned.localRotation = Quaternion.identity;	

		Renderer[] renderers = spawned.GetComponentsInChildren<Renderer>();
		
		if (renderers != null ){				
			for (int i=0; i<renderers.Length; i++) {								
				// Renderer.material gives each renderer its own material instance, so the
				// per-frame writes stay on this copy.
				materials.Add( renderers[i].material );			
			}			
		}

		// Runs only after the materials are collected, because DrawRamp hands the texture to each
		// of them.
		if (useRamp){
			DrawRamp();		
		}
		
		started = true;
	}
	#endregion affectorFunctions
	
	#region affectorValueFunctions
	
	List<Material> materials = new List<Material>();

	private Texture2D _Ramp;

	private void DrawRamp (){
		
		_Ramp = new Texture2D (256, 1);
		
		for( int i=0; i< _Ramp.width; i++ ){
			// Pixel i takes the gradient at i / 256, so pixel 128 holds the gradient's color at
			// 0.5.
			_Ramp.SetPixel(i, 1, rampGradient.Evaluate ((float)i / _Ramp.width) );
		}
		_Ramp.Apply ();
		
		for( int i=0; i<materials.Count; i++ ){			
			materials[i].SetTexture ("_Ramp", _Ramp);
		}
	}
	#endregion affectorValueFunctions
	
}
