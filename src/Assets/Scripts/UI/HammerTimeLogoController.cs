/*
 * Animates a letter-by-letter logo with particle effects. ActivateHammerTimeLogoTween(true) starts
 * a coroutine that resets particle emission, fades every letter in, and then loops, pushing each
 * letter tween forward in turn; passing false stops that loop and rewinds the letters. HammerHit
 * separately replays the radial burst and briefly raises emission on each listed particle system.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HammerTimeLogoController : MonoBehaviour
{
    public List<TweenAlpha> LetterTweens = new List<TweenAlpha>();
    public List<HammerTimeParticleSystem> HammerTimeParticles = new List<HammerTimeParticleSystem>();

    public TweenPosition H_Tween;
    public TweenPosition A_Tween;
    public TweenPosition M_Tween;
    public TweenPosition M1_Tween;
    public TweenPosition E_Tween;
    public TweenPosition R_Tween;
    public TweenPosition T_Tween;
    public TweenPosition I_Tween;
    public TweenPosition M2_Tween;
    public TweenPosition E1_Tween;

    public ParticleSystem HammerTimeRadial;

    private bool HammerTimeLogoTweenRunning = false;
    private Coroutine logoTweenRoutine;

    void Start()
    {
        if (HammerTimeRadial != null)
        {
            // Moving the radial effect's renderer onto the Foreground sorting layer draws it above
            // content on lower layers.
            HammerTimeRadial.GetComponent<Renderer>().sortingLayerName = "Foreground";
        }
    }

    void FadeInLetters()
    {
        foreach (TweenAlpha alpha in LetterTweens)
        {
            alpha.from = 0;
            alpha.to = 1;
            alpha.duration = 0.3f;
            // Rewinding before PlayForward makes each call fade from fully transparent, even if a
            // letter was already visible.
            alpha.ResetToBeginning();
            alpha.PlayForward();
        }
    }

    public void ActivateHammerTimeLogoTween(bool activate)
    {
        if (activate)
        {
            logoTweenRoutine = StartCoroutine(HammerTimeLogoTween());
        }
        else
        {
            // The null check lets deactivation run before any activation without error.
            if (logoTweenRoutine != null)
            {
                StopCoroutine(logoTweenRoutine);
                logoTweenRoutine = null;
            }
            HammerTimeLogoTweenRunning = false;

            ResetLetters();
        }
    }

    void ResetLetters()
    {
        H_Tween.ResetToBeginning();
        A_Tween.ResetToBeginning();
        M_Tween.ResetToBeginning();
        M1_Tween.ResetToBeginning();
        E_Tween.ResetToBeginning();
        R_Tween.ResetToBeginning();
        T_Tween.ResetToBeginning();
        I_Tween.ResetToBeginning();
        M2_Tween.ResetToBeginning();
        E1_Tween.ResetToBeginning();
    }

    IEnumerator HammerTimeLogoTween()
    {
        foreach (HammerTimeParticleSystem h in HammerTimeParticles)
        {
            h.ReturnEmissionRate();
        }

        HammerTimeLogoTweenRunning = true;

        FadeInLetters();

        // Waiting half a second gives the 0.3-second fades time to finish before the letters start
        // moving.
        yield return new WaitForSeconds(0.5f);

        // One pass takes nine 0.1-second gaps plus a 1.3-second hold, 2.2 seconds in all, before
        // the letters rewind and the next pass begins.
        while (HammerTimeLogoTweenRunning)
        {
            H_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            A_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            M_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            M1_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            E_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            R_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            T_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            I_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            M2_Tween.PlayForward();
            yield return new WaitForSeconds(0.1f);

            E1_Tween.PlayForward();
            yield return new WaitForSeconds(1.3f);

            ResetLetters();
        }
    }

    public void Init()
    {

    }

    public void HammerHit()
    {
        // The burst restarts only when idle, so a hit during a running burst leaves it playing.
        if (!HammerTimeRadial.isPlaying)
        {
            HammerTimeRadial.Clear();
            HammerTimeRadial.Play();
        }

        // Stopping by name before restarting means rapid hits restart the 0.3-second boost instead
        // of stacking several; this works because ShakeFrequency is also started by name.
        StopCoroutine("ShakeFrequency");

        foreach (HammerTimeParticleSystem h in HammerTimeParticles)
        {
            h.ReturnEmissionRate();
        }
        StartCoroutine("ShakeFrequency");
    }

    IEnumerator ShakeFrequency()
    {
        // Emission goes to the raised rate for 0.3 seconds, then back to the resting rate.
        foreach (HammerTimeParticleSystem h in HammerTimeParticles)
        {
            h.IncreaseEmissionRate();
        }

        yield return new WaitForSeconds(0.3f);

        foreach (HammerTimeParticleSystem h in HammerTimeParticles)
        {
            h.ReturnEmissionRate();
        }
    }
}
