/*
 * Spawns reward particles for the Aether and RP mechanics from prefabs loaded lazily from
 * Resources, caps their count and moves the emitter under a given transform. When the prefab has
 * an attractor, each frame the controller turns the matching HUD element's screen position into a
 * world point in front of the camera and moves the attractor there. Once the attractor reports it
 * is finished, the controller destroys itself, the system and the attractor.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour 
{
    private const string WithAethermeterPrefabPath = "Prefabs/Particles/Aether Particles";
    private const string NoAethermeterPrefabPath = "Prefabs/Particles/Aether Particles (no aethermeter)";
    private const string RPPrefabPath = "Prefabs/Particles/RP Particles";

    public enum ParticleType
    {
        Aether,
        RP
    }
	
    /// <summary>
    /// Loaded on first use and cached in a static field, so every controller shares one prefab
    /// reference; the other two prefab properties work the same way.
    /// </summary>
    private static ParticleController WithAethermeterPrefab
    {
        get
        {
            if(withAethermeterPrefab == null)
            {
                withAethermeterPrefab = ((GameObject)Resources.Load(WithAethermeterPrefabPath)).GetComponent<ParticleController>();
            }
            return withAethermeterPrefab;
        }
    }
	
    /// <summary>
    /// Kept as a plain GameObject, so instances made from it get no controller and no attractor
    /// tracking.
    /// </summary>
    private static GameObject NoAethermeterPrefab
    {
        get
        {
            if(noAethermeterPrefab == null)
            {
                noAethermeterPrefab = (GameObject)Resources.Load(NoAethermeterPrefabPath);
            }
            return noAethermeterPrefab;
        }
    }

    private static ParticleController RPPrefab
    {
        get
        {
            if(rpPrefab == null)
            {
                rpPrefab = ((GameObject)Resources.Load(RPPrefabPath)).GetComponent<ParticleController>();
            }
            return rpPrefab;
        }
    }

    [SerializeField] private ParticleSystem system = null;
    [SerializeField] private ParticleAttractor attractor = null;
    [SerializeField] private ParticleType particleType = ParticleType.Aether;
	
    private static ParticleController withAethermeterPrefab;
    private static GameObject noAethermeterPrefab;
    private static ParticleController rpPrefab;

    private void Start()
    {
        UpdateParticleAttractorTransform();
    }
	
    private void Update()
    {
        if(attractor && attractor.FinishedAttracting)
        {
            // Destroy takes effect at the end of the frame; the return stops the controller from
            // moving an attractor that is being removed.
            Destroy(this.gameObject);
            Destroy(system.gameObject);
            Destroy(attractor.gameObject);
            return;
        }
        UpdateParticleAttractorTransform();
    }
	
    public static void Fire(ParticleType particleType, int amount, Transform emitterTransform)
    {
        switch(particleType)
        {
            case ParticleType.Aether:
            {
                if (Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.Aether))
                {
                    ParticleController p = Instantiate(WithAethermeterPrefab);
                    p.system.maxParticles = amount;
                    p.ParentParticleEmitterTo(emitterTransform);
                }
				else
				{
                    GameObject p = Instantiate(NoAethermeterPrefab);
                    // Here the ParticleSystem sits on the prefab root, so the whole instance is
                    // moved under the emitter and then zeroed onto it.
                    p.GetComponent<ParticleSystem>().transform.parent = emitterTransform;
                    p.GetComponent<ParticleSystem>().transform.Reset();
                }
                break;
            }
            case ParticleType.RP:
            {
                // With RP disabled nothing is spawned, while Aether falls back to the plain
                // prefab.
                if (Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.RP))
                {
                    ParticleController p = Instantiate(RPPrefab);
	                p.system.maxParticles = amount;
	                p.ParentParticleEmitterTo(emitterTransform);
                }
                break;
            }
        }
    }
    
    private void ParentParticleEmitterTo(Transform t)
    {
        if(!system)
        {
            return;
        }
        // Moves the system under the emitter so it follows it; Reset then puts it at the emitter's
        // local origin with no rotation and unit scale.
        system.transform.parent = t;
        system.transform.Reset();
    }
	
    private void UpdateParticleAttractorTransform()
    {
        if(!attractor)
        {
            return;
        }
        Vector3 fit = Vector3.zero;
        switch(particleType)
        {
            case ParticleType.Aether:
                fit = (Vector3)CalculateScreenSpaceCoords(UIGamePanelManager.Instance.TheHUD.UIAetherMeter.GetBackground());
                break;
            case ParticleType.RP:
                fit = (Vector3)CalculateScreenSpaceCoords(UIGamePanelManager.Instance.TheHUD.UIRPBar.gameObject);
                break;
        }
        // A zero point means the HUD target was missing, because CalculateScreenSpaceCoords
        // returns zero for null, so the attractor stays where it is.
        if(fit == Vector3.zero)
        {
            return;
        }
        Camera cam = NGUITools.FindCameraForLayer(this.gameObject.layer);
        if(attractor)
        {
            attractor.transform.parent = cam.transform;
        }
        // ScreenToWorldPoint reads z as distance from the camera, so the attractor sits 4 units
        // past the near plane on the ray through the HUD pixel.
        fit.z = cam.nearClipPlane + 4.0f;
        Vector3 ws = cam.GetComponent<Camera>().ScreenToWorldPoint(fit);
        attractor.transform.position = ws;
    }
	
    private Vector2 CalculateScreenSpaceCoords(GameObject target)
    {
        if(target == null)
        {
            return Vector2.zero;
        }
        // Projects with the camera that renders the target's layer; the screen depth is dropped
        // when the result becomes a Vector2.
        return NGUITools.FindCameraForLayer(target.layer).WorldToScreenPoint(target.transform.position);
    }

}
