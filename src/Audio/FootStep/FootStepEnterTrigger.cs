/*
 * Trigger volume that changes footstep sounds and foot particles when feet enter or leave it. For
 * each collider that carries a FootStepCollider, it caches the FootStepHandler found under the
 * collider's parent and sets that handler to the enter or exit sound type. For the local player's
 * feet only, it also swaps the player's foot particles. On entry it records the particles in use
 * in a static history keyed by this trigger's instance id. On exit it applies the default, the
 * recorded or the selected particles, depending on Exit. Start clears the history and loads both
 * sound types.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FootStepEnterTrigger : MonoBehaviour
{
    public SoundEffectsManager.FootStepSoundType enterFootStepSoundType = SoundEffectsManager.FootStepSoundType.blank;
    public SoundEffectsManager.FootStepSoundType exitFootStepSoundType = SoundEffectsManager.FootStepSoundType.blank;

    [Header("Particles")]
    public EntryStrategy Entry;
    [HideInInspector]
    public FootstepParticlesPlayer EntryParticles;
    public ExitStrategy Exit;
    [HideInInspector]
    public FootstepParticlesPlayer ExitParticles;

    public enum EntryStrategy
    {
        UseDefault,
        UseSelected
    }
    public enum ExitStrategy
    {
        UseDefault,
        UsePrevious,
        UseSelected
    }
    public UpdateMode FollowPlayerMode;
    public enum UpdateMode
    {
        XYZ,
        XZ
    }

    Dictionary<Collider, FootStepHandler> cachedHandlers = new Dictionary<Collider, FootStepHandler>();

    /// <summary>
    /// This map is static, so all triggers share it, and each trigger uses its own GameObject
    /// instance id as its key.
    /// </summary>
    static Dictionary<int, FootstepParticlesPlayer> particlesHistory = new Dictionary<int, FootstepParticlesPlayer>();

    void Start()
    {
        // Because the dictionary is shared, each trigger's Start also wipes entries recorded by
        // every other trigger.
        particlesHistory.Clear();

        AudioService.Instance.SFX.LoadFootStepSounds(enterFootStepSoundType, Requests.RequestType.SoundEffectBundleDefault);
        AudioService.Instance.SFX.LoadFootStepSounds(exitFootStepSoundType, Requests.RequestType.SoundEffectBundleDefault);
    }

    bool triggerEnterCalled = false;

    void OnEnable()
    {
        triggerEnterCalled = false;
    }

    /// <summary>
    /// The flag belongs to the trigger, not to a collider. Once any collider has entered, stays
    /// from other colliders no longer force an entry until the component is re-enabled.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        // HACK: Sometimes trigger enter never gets called, for which reason we force it here
        if (!triggerEnterCalled)
        {
            OnTriggerEnter(other);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        triggerEnterCalled = true;
        HandleTrigger(enterFootStepSoundType, other, true);
    }

    void OnTriggerExit(Collider other)
    {
        HandleTrigger(exitFootStepSoundType, other, false);
    }

    void HandleTrigger(SoundEffectsManager.FootStepSoundType footStepSoundType, Collider col, bool isEntering)
    {
        // A cached entry that has become null is looked up again. Colliders without a
        // FootStepCollider are never cached, so they are ignored here and also fail the
        // local-player check.
        if (cachedHandlers.ContainsKey(col))
        {
            if (cachedHandlers[col] == null)
                SetFootStepHandler(col);
        }
        else if (col.GetComponent<FootStepCollider>() != null)
            SetFootStepHandler(col);

        if (cachedHandlers.ContainsKey(col))
        {
            // A blank sound type leaves the handler's current sound unchanged (see
            // SetFootStepHandlerSound).
            SetFootStepHandlerSound(footStepSoundType, cachedHandlers[col]);
        }

        if (!IsLocalPlayerFootCollider(col))
            return;

        if (isEntering)
        {
            int id = gameObject.GetInstanceID();

            // Entering again overwrites the record, so only the particles in use at the most
            // recent entry are kept.
            if (!particlesHistory.ContainsKey(id))
                particlesHistory.Add(id, ExplorableRoomLogic.instance.localPlayer.FootParticleController.FootParticle);
            else
                particlesHistory[id] = ExplorableRoomLogic.instance.localPlayer.FootParticleController.FootParticle;

            switch (Entry)
            {
                case EntryStrategy.UseDefault:
                    SetFootStepParticles(FootstepInitialiser.Instance.defaultFootParticles);
                    break;

                case EntryStrategy.UseSelected:
                    SetFootStepParticles(EntryParticles);
                    break;
            }
        }
        else
        {
            // Get footprints to use after exit.
            FootstepParticlesPlayer player = null;
            int id = gameObject.GetInstanceID();
            if(particlesHistory.ContainsKey(gameObject.GetInstanceID()))
                player = particlesHistory.Last(p => p.Key == id).Value;

            // The record is removed on exit, so a second exit without a new entry finds nothing
            // and UsePrevious passes null.
            particlesHistory.Remove(id);

            switch (Exit)
            {
                case ExitStrategy.UseDefault:
                    SetFootStepParticles(FootstepInitialiser.Instance.defaultFootParticles);
                    break;
                case ExitStrategy.UsePrevious:
                    SetFootStepParticles(player);
                    break;
                case ExitStrategy.UseSelected:
                    SetFootStepParticles(ExitParticles);
                    break;
            }
        }
    }

    bool IsLocalPlayerFootCollider(Collider col)
    {
        // Both conditions must hold: the collider must have been cached, and it must sit under the
        // local player's transform.
        return cachedHandlers.ContainsKey(col) && col.transform.IsChildOf(ExplorableRoomLogic.instance.localPlayer.transform);
    }

    void SetFootStepHandler(Collider col)
    {
        // The handler is searched among the collider's parent's children, so the collider must
        // have a parent transform.
        cachedHandlers[col] = col.transform.parent.GetComponentInChildren<FootStepHandler>();
    }

    void SetFootStepHandlerSound(SoundEffectsManager.FootStepSoundType type, FootStepHandler handler)
    {
        if (type != SoundEffectsManager.FootStepSoundType.blank && handler != null)
            handler.footStepSoundType = type;
    }

    /// <summary>
    /// A null value reaches Init when UsePrevious has no record or the selected particles were
    /// never assigned.
    /// </summary>
    void SetFootStepParticles(FootstepParticlesPlayer particles = null)
    {
        ExplorableRoomLogic.instance.localPlayer.FootParticleController.Init(particles, FollowPlayerMode);
    }
}
