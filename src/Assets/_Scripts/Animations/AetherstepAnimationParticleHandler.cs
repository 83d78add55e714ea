/*
 * Extends the base particle handler with Aetherstep animation-event effects. These flash upper and
 * lower light bands through two material floats, dim the scene's ambient light, pulse a Light, and
 * fire indexed particles with a cooldown per index. Start captures the ambient colour that each
 * flash restores and marks every particle slot ready. PlayRandomTime and FireParticle share that
 * ready array, so a slot cannot refire until its random delay ends. The two looping light
 * coroutines are not started within this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AetherstepAnimationParticleHandler : AnimationParticleHandler
{
    private const float FlashDuration = 0.1f;
    private Animator anim;
    private int currentState;
    /// <summary>
    /// One ready flag per entry in the inherited Particles list, sized in Start; false while that
    /// index is cooling down.
    /// </summary>
    private bool[] numberOfParticles;
    public SkinnedMeshRenderer AetherStep;
    public ParticleSystem Spinner;
    public Light AetherStepLight;
    private float flashInterval = 1f;
    /// <summary>
    /// Overwritten in Start with the ambient light at that moment; flashes scale it to 80% and then
    /// restore it.
    /// </summary>
    private Color oldColor = new Color(1f, 1f, 1f, 1f);
    private const string flashAudioGroup = "SND_Scene_Beach_Aetherstep-Flash";

    private void Start()
    {
        this.oldColor = RenderSettings.ambientLight;
        this.numberOfParticles = new bool[this.Particles.Count];
        for (int index = 0; index < this.Particles.Count; ++index)
            this.numberOfParticles[index] = true;
        this.anim = this.GetComponent<Animator>();
        // Only used to log when the animator starts in Base Layer.TeleIn; it is not read elsewhere
        // in this class.
        this.currentState = this.anim.GetCurrentAnimatorStateInfo(0).nameHash;
        if (this.currentState != Animator.StringToHash("Base Layer.TeleIn"))
            return;
        Debug.Log("[TEST] Animator: " + this.currentState);
    }

    /// <summary>
    /// Loops forever: lights off, then a random wait of 1 to 5 × flashInterval seconds (1 to 5 s by
    /// default), then two flashes back to back, each finishing before the next starts.
    /// </summary>
    private IEnumerator UpperLightCoroutine()
    {
        while (true)
        {
            this.SetUpperLight(0.0f);
            yield return new WaitForSeconds(UnityEngine.Random.Range(this.flashInterval, this.flashInterval * 5f));
            yield return this.StartCoroutine(this.FlashUpperLightCoroutine(FlashDuration));
            yield return this.StartCoroutine(this.FlashUpperLightCoroutine(FlashDuration));
        }
    }

    private IEnumerator LowerLightCoroutine()
    {
        while (true)
        {
            this.SetLowerLight(0.0f);
            yield return new WaitForSeconds(UnityEngine.Random.Range(this.flashInterval, this.flashInterval * 5f));
            yield return this.StartCoroutine(this.FlashLowerLightCoroutine(FlashDuration));
            yield return this.StartCoroutine(this.FlashLowerLightCoroutine(FlashDuration));
        }
    }

    /// <summary>
    /// Lit for half of time and dark for the other half, so one call lasts the full time; with
    /// FlashDuration 0.1 that is 0.05 s on and 0.05 s off.
    /// </summary>
    private IEnumerator FlashUpperLightCoroutine(float time)
    {
        this.SetUpperLight(3f);
        RenderSettings.ambientLight = this.oldColor * 0.8f;
        this.AetherStepLight.intensity = 1f;
        AudioService.Instance.SFX.PlaySound("SND_Scene_Beach_Aetherstep-Flash", this.transform);
        yield return new WaitForSeconds(time / 2f);
        this.SetUpperLight(0.0f);
        RenderSettings.ambientLight = this.oldColor;
        this.AetherStepLight.intensity = 0.0f;
        yield return new WaitForSeconds(time / 2f);
    }

    private IEnumerator FlashLowerLightCoroutine(float time)
    {
        this.SetLowerLight(3f);
        // Lower flashes also burst particle indices 1 and 2, so Particles needs at least three
        // entries.
        this.Particles[1].Play();
        this.Particles[2].Play();
        RenderSettings.ambientLight = this.oldColor * 0.8f;
        this.AetherStepLight.intensity = 1f;
        AudioService.Instance.SFX.PlaySound("SND_Scene_Beach_Aetherstep-Flash", this.transform);
        yield return new WaitForSeconds(time / 2f);
        this.SetLowerLight(0.0f);
        RenderSettings.ambientLight = this.oldColor;
        this.AetherStepLight.intensity = 0.0f;
        yield return new WaitForSeconds(time / 2f);
    }

    /// <summary>
    /// Ignores the event while that index is still cooling down from an earlier FireParticle.
    /// </summary>
    private void PlayRandomTime(AnimationEvent evt)
    {
        if (!this.numberOfParticles[evt.intParameter])
            return;
        this.StartCoroutine(this.FireParticle(evt));
    }

    private IEnumerator FireParticle(AnimationEvent evt)
    {
        this.numberOfParticles[evt.intParameter] = false;
        this.Particles[evt.intParameter].Play();
        AudioService.Instance.SFX.PlaySound("SND_Scene_Beach_Aetherstep-Flash", this.transform);
        // floatParameter packs both bounds. For 0.53, minDelay = frac(5.3) × 10 = 3 and maxDelay =
        // (0.53 − 0.03) × 10 = 5, giving a delay between 3 and 5 seconds.
        float minDelay = evt.floatParameter * 10f % 1f * 10f;
        float maxDelay = (evt.floatParameter - minDelay * 0.01f) * 10f;
        float delay = UnityEngine.Random.Range(minDelay, maxDelay);
        int i = evt.intParameter;
        yield return new WaitForSeconds(delay);
        this.numberOfParticles[i] = true;
    }

    private void SetUpperLight(float brightness)
    {
        this.AetherStep.material.SetFloat("_LightMult2", brightness);
    }

    private void SetLowerLight(float brightness)
    {
        this.AetherStep.material.SetFloat("_LightMult1", brightness);
    }

    private void PlaySmoke()
    {
        this.Particles[0].Play();
        this.Particles[1].Play();
        this.Particles[2].Play();
        Debug.Log("in PlaySmoke");
    }

    /// <summary>
    /// Replaces the inherited Play(AnimationEvent) with direct indexing that bypasses PlayAtIndex's
    /// range and null checks.
    /// </summary>
    public void Play(AnimationEvent evt)
    {
        this.Particles[evt.intParameter].Play();
    }
}
