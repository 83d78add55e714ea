using UnityEngine;

public class LampController : MonoBehaviour
{
    // Fog colors.
    public Color FogLightColour;
    public Color FogRimColour;
    
    // Aether colors.
    public Color AetherLightColour;
    public Color AetherRimColour;
    
    Material lampMaterial;
    Animator animator;
    
    // DEBUG - Booleans to switch location.
    public bool test_fog = false;
    public bool test_aether = false;

    // Use this for initialization
    void Start()
    {
        // material gives this lamp its own copy, so colour changes affect only this lamp.
        lampMaterial = GetComponent<Renderer>().material;
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // Debug.
        if (test_fog == true)
        {
            // Flags are reset before switching so each inspector toggle triggers exactly one
            // switch.
            test_fog = false;
            SwitchToFog();
        }
        if (test_aether == true)
        {
            test_aether = false;
            SwitchToAether();
        }

    }

    /// <summary> Makes the lamp go to fog. </summary>
    public void SwitchToFog()
    {
        Shake();
        lampMaterial.SetColor("_lightColor", FogLightColour);
        lampMaterial.SetColor("_RimColor", FogRimColour);
    }

    /// <summary> Makes the lamp go to aether. </summary>
    public void SwitchToAether()
    {
        Shake();
        lampMaterial.SetColor("_lightColor", AetherLightColour);
        lampMaterial.SetColor("_RimColor", AetherRimColour);
    }

    public void Shake()
    {
        // Integer Range excludes 2, so one of the two shake animations is chosen with even odds.
        int i = Random.Range(0, 2);

        switch (i)
        {
            case 0:
                animator.SetTrigger("Shake");
                break;
            case 1:
                animator.SetTrigger("Shake1");
                break;
        }
    }
}
