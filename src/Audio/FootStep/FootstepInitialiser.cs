/*
 * Per-scene holder for the default footstep sound and particles, exposed through a static Instance
 * that is set in Start and cleared on destroy. Start loads the default sound as a critical request
 * and makes it the SFX default. It also remembers the inspector-assigned particles so they can be
 * restored later.
 */
using UnityEngine;

public class FootstepInitialiser : MonoBehaviour
{
    public static FootstepInitialiser Instance;

    public SoundEffectsManager.FootStepSoundType defaultFootStepSound;
    public FootstepParticlesPlayer defaultFootParticles;

    public FootstepParticlesPlayer[] footParticlesVariants;

    private FootstepParticlesPlayer _originalParticles;

    // Use this for initialization
    void Start ()
    {
        Instance = this;

        AudioService.Instance.SFX.LoadFootStepSounds(defaultFootStepSound, Requests.RequestType.SoundEffectBundleCritical);
        AudioService.Instance.SFX.SetDefaultFootstepSound(defaultFootStepSound);

        _originalParticles = defaultFootParticles;
    }

    public void SetDefaultParticleFromVariant(int index)
    {
        // Valid indices run from 0 to Length-1; for example, with three variants, index 3 logs an
        // error. A null variant still replaces the default but skips re-initialising the player.
        if (index >= 0 && index < footParticlesVariants.Length)
        {
            Debug.Log("[Foot particles] Setting default particles from variant: " + index);
            defaultFootParticles = footParticlesVariants[index];
            if (defaultFootParticles != null)
                ExplorableRoomLogic.instance.localPlayer.FootParticleController.Init(defaultFootParticles, FootStepEnterTrigger.UpdateMode.XYZ);
        }
        else
        {
            Debug.LogError("[Foot particles] Wrong variant number");
        }
    }

    public void ResetDefaultParticle()
    {
        // This restores only the field; it does not re-initialise the player's particle
        // controller.
        defaultFootParticles = _originalParticles;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
