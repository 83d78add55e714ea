/*
 * Switches per-state particles, child objects, an emission pulse and a looping sound when the
 * parent Mob changes state. It subscribes to stateUpdateCallback in Start, or in OnEnable once the
 * mob is known, with addedHandler keeping it to one subscription, and it unsubscribes in
 * OnDisable. Each change turns the previous state's entry off and the new one's on, and Update
 * then ping-pongs _IllumIntensity around the active entry's emission.
 */
using System;
using UnityEngine;

/// <summary>
/// Mob out of battle behaviours for performing tasks, etc. laying mines
/// </summary>
public class MobStateEffects : MonoBehaviour {
    /// <summary>
    /// Only the first entry in states whose state matches is used.
    /// </summary>
    [Serializable]
    public struct StateEffects {
        public Mob.State state;
        public ParticleSystem[] particles;
        public GameObject[] objects;
        public float emission;
        public float emissionTweenRange;
        public float emissionTweenTime;
        public string soundName;
    }
    /// <summary>
    /// Set only when the child skinned mesh's material has an _IllumIntensity property. Otherwise
    /// emission is never touched.
    /// </summary>
    private Material material;
    public StateEffects[] states;
    private Mob mob;
    private Mob.State prevState;
    private bool tweeningEmission;
    private float emissionFrom, emissionTo;
    private float tweenStart, tweenTime;

    private bool addedHandler;


    /// <summary>
    /// OnEnable runs before Start on the first enable, while mob is still null, so the first
    /// subscription happens here. prevState equals the current state, so the initial update turns
    /// it off and then on.
    /// </summary>
    void Start() {
        mob = GetComponentInParent<Mob>();
        if(mob) {
            if(!addedHandler) {
                mob.stateUpdateCallback += OnStateUpdate;
                addedHandler = true;
            }

            prevState = mob.CurrentState;
            SkinnedMeshRenderer renderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if(renderer && renderer.material.HasProperty("_IllumIntensity")) {
                material = renderer.material;
            }

            // add sounds to pool
            for (int i = 0; i < states.Length; i++) {
                if (!string.IsNullOrEmpty(states[i].soundName)) {
                    AudioService.Instance.SFX.AddToSoundEffectsPool(states[i].soundName, Requests.RequestType.SoundEffectBundleDefault);
                }
            }
            
            OnStateUpdate(mob.CurrentState);
        }
    }
	
	void Update() {
	    if(tweeningEmission) {
            // With emission 2, range 1 and time 0.5 the intensity goes 1 to 3 over 0.5 s and then
            // back. Mathf.Lerp clamps t, so late frames land on the bound.
            float t = (Time.time - tweenStart)/tweenTime;
	        material.SetFloat("_IllumIntensity", Mathf.Lerp(emissionFrom, emissionTo, t));
            if(t >= 1.0f) {
                tweenStart = Time.time;
                float swap = emissionFrom;
                emissionFrom = emissionTo;
                emissionTo = swap;
            }
	    }
	}

    /// <summary>
    /// Re-subscribes after a disable and reapplies the current state, since OnDisable stopped the
    /// pulse.
    /// </summary>
    void OnEnable() {
        if(mob && !addedHandler) {
            mob.stateUpdateCallback += OnStateUpdate;
            addedHandler = true;
            OnStateUpdate(mob.CurrentState);
        }
    }

    /// <summary>
    /// The handler is removed so that a disabled component does not react to state changes.
    /// </summary>
    void OnDisable() {
        if(mob) {
            mob.stateUpdateCallback -= OnStateUpdate;
            addedHandler = false;
        }
        tweeningEmission = false;
    }

    private void OnStateUpdate(Mob.State newState) {
        UpdateEffects(prevState, false);
        UpdateEffects(newState, true);
        prevState = newState;
    }

    /// <summary>
    /// The pulse is cleared on every call. Turning the old state off stops its pulse, and turning
    /// the new state on may start a fresh one.
    /// </summary>
    private void UpdateEffects(Mob.State stateToUpdate, bool on) {
        tweeningEmission = false;
        for (int i = 0; i < states.Length; i++) {
            if(states[i].state == stateToUpdate) {
                // activate particles
                for (int j = 0; j < states[i].particles.Length; j++) {
                    if (states[i].particles[j] != null) {
                        if (on) {
                            states[i].particles[j].Play();
                        } else {
                            states[i].particles[j].Stop();
                        }
                    }
                }
                // activate objects
                for (int j = 0; j < states[i].objects.Length; j++) {
                    if (states[i].objects[j]) {
                        states[i].objects[j].SetActive(on);
                    }
                }
                // animate emission
                if(material && on) {
                    material.SetFloat("_IllumIntensity", states[i].emission);
                    if (states[i].emissionTweenRange > 0 && states[i].emissionTweenTime > 0) {
                        tweeningEmission = true;
                        // Backdating the start by one period makes t equal 1 on the next Update,
                        // which applies the upper bound and swaps direction at once.
                        tweenStart = Time.time - states[i].emissionTweenTime; // force next update to tween
                        tweenTime = states[i].emissionTweenTime;
                        // The lower bound is clamped at 0. With emission 0.5 and range 1 the pulse
                        // runs between 0 and 1.5.
                        emissionFrom = Mathf.Max(0, states[i].emission - states[i].emissionTweenRange);
                        emissionTo = states[i].emission + states[i].emissionTweenRange;
                    }
                }
                // audio
                if (string.IsNullOrEmpty(states[i].soundName)) {
                    // Leaving here also ends the search, which is correct because only the first
                    // matching entry applies.
                    break; // no sound to play
                }
                if (on) {
                    AudioService.Instance.SFX.PlaySound(states[i].soundName, transform, 1.0f, 0f, true);
                } else {
                    AudioService.Instance.SFX.StopSoundOnTransform(states[i].soundName, transform, 0f);
                }
                break;
            }
        }
    }
	
}
