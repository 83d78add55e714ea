/*
 * Runs an air pump prop. Each frame it reads the pump's state machine state and the switch prop's
 * state, then sets the pipe animator bools, leak particles, hose sounds and pump sounds, and
 * raises the needle of whichever brother's ship is connected. Pressure is a float written straight
 * into the needle's local y; it climbs by airflowSpeed per second and wraps at maxPressure. Once
 * the state machine is in neither "On" nor "Inactive", a pressure inside the target window with
 * the ship present marks that ship fueled through a quest variable and moves the quest manager
 * prop to a Done state. Start must run before Update because PlayHoseSound reads the dictionary
 * that InitialiseAudio fills.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using InteractionSystem.Manager;
using InteractionSystem;
using QuestSystem;

public class AirPumpScript : MonoBehaviour {

    /// <summary>
    /// Pressure added per second by MoveNeedle. At 60 fps one frame adds about 5.25 × 0.0167 ≈
    /// 0.0875.
    /// </summary>
    float airflowSpeed = 5.25f;

    float julianAirPressure = -1.126319f;
    float edmundAirPressure = -1.126319f;

    /// <summary>
    /// Value a needle returns to on reset and on wrap. It is also used directly as the needle's
    /// local y.
    /// </summary>
    float startPressure = -1.126319f;
    float currentJulianPressure = -1.126319f;
    float currentEdmundPressure = -1.126319f;

    /// <summary>
    /// Inclusive window tested by IsPressureAtTargetLevel. From startPressure the needle must climb
    /// about 1.365 units, roughly 0.26 s at airflowSpeed, to enter it. It stays inside for about
    /// 0.694 units, roughly 0.13 s, so the pump must stop within that span.
    /// </summary>
    float targetPressureMin = 0.2386125f;
    float targetPressureMax = 0.9324255f;

    /// <summary>
    /// MoveNeedle snaps back to startPressure once the pressure is at or above this value, so
    /// holding the pump on makes the needle cycle rather than stop.
    /// </summary>
    float maxPressure = 1.636671f;

    /// <summary>
    /// Compared with the state machine's current state name in Update. The other name tested there,
    /// "Inactive", is written literally.
    /// </summary>
    string onState = "On";
    string offState = "Default";

    /// <summary>
    /// Quest variables on the questKey quest. SetShipFueled toggles them and IsShipFueled reads
    /// them.
    /// </summary>
    string edmundQuestFuelVariable = "EdmundFuel";
    string julianQuestFuelVariable = "JulianFuel";

    // For directly setting the quest var/changing the state of a prop
    string questKey = "MQ22b_TeamEdmund";

    // For getting the prop state
    string airPumpSwitchPropPath = "NML_RacingPit.PRP_AirPipeSwitch";

    string juliansShipPropPath = "NML_RacingPit.PRP_JuliansRacer";
    string edmundsShipPropPath = "NML_RacingPit.PRP_EdmundsRacer";
    // For directly setting the quest manager state
    string questManagerPropPath = "NML_RacingPit.MQ22b_QuestManager";
    /// <summary>
    /// States written to the quest manager prop. The Success variants are chosen when the other
    /// brother's Done state is already current.
    /// </summary>
    string questManagerEdmundDoneState = "MQ22b_T02_PumpBalloons_EdmundDone";
    string questManagerJulianDoneState = "MQ22b_T02_PumpBalloons_JulianDone";
    string questManagerJulianDoneSuccessState = "MQ22b_T02_PumpBalloons_JulianDoneSuccess";
    string questManagerEdmundDoneSuccessState = "MQ22b_T02_PumpBalloons_EdmundDoneSuccess";

    [SerializeField] private Transform needleEdmund;
    [SerializeField] private Transform needleJulian;

    [SerializeField] private ParticleSystem airLeakParticles;
    [SerializeField] private ParticleSystem juliansAirLeakParticles;
    [SerializeField] private ParticleSystem edmundsAirLeakParticles;

    [SerializeField] private Animator juliansAirPipeAnimator;
    [SerializeField] private Animator edmundsAirPipeAnimator;

    /// <summary>
    /// Set on the pass that detects success and cleared on the next pass through the check, because
    /// that pass takes the else branch.
    /// </summary>
    private bool julianPumpedUp = false;
    private bool edmundPumpedUp = false;
    /// <summary>
    /// Set true on every frame spent in On or Inactive, and cleared at the end of a frame that
    /// reaches the checks. It is therefore true during the checks only on the first frame after
    /// leaving those states, which is what PlayPumpStoppedSound relies on.
    /// </summary>
    private bool airPumpTurnedOn = false;

    /// <summary>
    /// Last hose play state per brother, filled by InitialiseAudio. PlayHoseSound uses it to send
    /// play or stop only when the state changes.
    /// </summary>
    private Dictionary<brother, bool> hoseSoundState = new Dictionary<brother, bool>();
    private enum PumpSoundState {None, Pump, AirRelease};

    // Audio
    private const string SuccessSound = "SND_Scene_NML-RacingPit_AirPump-Bing";
    private const string FailureSound = "SND_Scene_NML-RacingPit_AirPump-Fail";
    private const string HoseSound = "SND_Scene_NML-RacingPit_AirPump-Hose";
    private const string AirReleaseSound = "SND_Scene_NML-RacingPit_AirPump-AirRelease";
    private const string PumpIdleSound = "SND_Scene_NML-RacingPit_AirPump-Idle";

    [SerializeField] private Transform audioPoint;
    [SerializeField] private Transform julianHoseAudioPoint;
    [SerializeField] private Transform edmundHoseAudioPoint;

    /// <summary>
    /// Last state applied by PlayPumpSound. It starts at None, so an initial None request does
    /// nothing.
    /// </summary>
    private PumpSoundState currentPumpSoundState = PumpSoundState.None;

    /// <summary>
    /// Returns the Prop on this object, otherwise the nearest one that NGUITools.FindInParents
    /// finds above it.
    /// </summary>
    public Prop prop
    {
        get
        {
            Prop p = gameObject.GetComponent<Prop>();
            if(!p)
            {
                p = NGUITools.FindInParents<Prop>(transform);
            }
            return p;
        }
    }

    /// <summary>
    /// Searched up the hierarchy on every access; Update reads it once or twice per frame.
    /// </summary>
    private PropStateMachine stateMachine
    {
        get
        {
            return NGUITools.FindInParents<PropStateMachine>(gameObject);
        }
    }

	/// <summary>
	/// Places both needles at startPressure and resets both pressures, then pools the sounds and
	/// fills the hose state dictionary.
	/// </summary>
	void Start () {
        ResetNeedle(brother.Edmund);
        ResetNeedle(brother.Julian);
        InitialiseAudio();
	}

    /// <summary>
    /// Branches on the state machine's state name. The On and Inactive branches return early, so
    /// the fuel and quest checks at the end run only while the machine is in some other state.
    /// </summary>
    void Update()
    {
        if (stateMachine.CurrentState.StateName == onState)
        {
            switch (GetAirPumpSetting())
            {
                case airPumpSetting.Julian:
                    // Pressure rises only while the selected ship is present. The other needle is
                    // reset every frame, and the selected ship's fuel variable is cleared, so the
                    // fuel must be earned again when pumping stops.
                    if (IsJuliansShipHere())
                    {
                        MoveNeedle(brother.Julian);
                        ResetNeedle(brother.Edmund);
                        SetShipFueled(false, julianQuestFuelVariable);
                        juliansAirPipeAnimator.SetBool("JulianPump", true);
                        edmundsAirPipeAnimator.SetBool("EdmundFin", true);
                        juliansAirPipeAnimator.SetBool("JulianOn", false);
                        juliansAirPipeAnimator.SetBool("JulianFin", false);
                        edmundsAirPipeAnimator.SetBool("EdmundOn", false);
                        edmundsAirPipeAnimator.SetBool("EdmundPump", false);

                        PlayHoseSound(brother.Julian);
                        PlayHoseSound(brother.Edmund, false);
                        PlayPumpSound(PumpSoundState.Pump);

                        juliansAirLeakParticles.gameObject.SetActive(false);
                        juliansAirLeakParticles.Stop();
                        edmundsAirLeakParticles.gameObject.SetActive(false);
                        edmundsAirLeakParticles.Stop();
                    }
                    else
                    {
                        // show leak effect for Julian
                        juliansAirPipeAnimator.SetBool("JulianPump", false);
                        edmundsAirPipeAnimator.SetBool("EdmundFin", false);
                        juliansAirPipeAnimator.SetBool("JulianOn", false);
                        juliansAirPipeAnimator.SetBool("JulianFin", false);
                        edmundsAirPipeAnimator.SetBool("EdmundOn", false);
                        edmundsAirPipeAnimator.SetBool("EdmundPump", false);

                        if (!juliansAirLeakParticles.gameObject.activeSelf)
                        {
                            juliansAirLeakParticles.gameObject.SetActive(true);
                        }
                        if (!juliansAirLeakParticles.isPlaying)
                        {
                            juliansAirLeakParticles.Play();
                        }
                    }
                    // The general leak effect belongs to the off settings, so it is hidden
                    // whenever a brother is selected.
                    if (airLeakParticles.gameObject.activeSelf)
                    {
                        airLeakParticles.gameObject.SetActive(false);
                    }
                    if (airLeakParticles.isPlaying)
                    {
                        airLeakParticles.Stop();
                    }
                    break;
                case airPumpSetting.Edmund:
                    if (IsEdmundsShipHere())
                    {
                        MoveNeedle(brother.Edmund);
                        ResetNeedle(brother.Julian);
                        SetShipFueled(false, edmundQuestFuelVariable);

                        edmundsAirPipeAnimator.SetBool("EdmundPump", true);
                        juliansAirPipeAnimator.SetBool("JulianFin", true);
                        juliansAirPipeAnimator.SetBool("JulianOn", false);
                        juliansAirPipeAnimator.SetBool("JulianPump", false);
                        edmundsAirPipeAnimator.SetBool("EdmundFin", false);
                        edmundsAirPipeAnimator.SetBool("EdmundOn", false);

                        PlayHoseSound(brother.Edmund);
                        PlayHoseSound(brother.Julian, false);
                        PlayPumpSound(PumpSoundState.Pump);

                        juliansAirLeakParticles.gameObject.SetActive(false);
                        juliansAirLeakParticles.Stop();
                        edmundsAirLeakParticles.gameObject.SetActive(false);
                        edmundsAirLeakParticles.Stop();
                    }
                    else
                    {
                        // show leak effect for Edmund
                        edmundsAirPipeAnimator.SetBool("EdmundPump", false);
                        juliansAirPipeAnimator.SetBool("JulianFin", false);
                        juliansAirPipeAnimator.SetBool("JulianOn", false);
                        juliansAirPipeAnimator.SetBool("JulianPump", false);
                        edmundsAirPipeAnimator.SetBool("EdmundFin", false);
                        edmundsAirPipeAnimator.SetBool("EdmundOn", false);

                        if (!edmundsAirLeakParticles.gameObject.activeSelf)
                        {
                            edmundsAirLeakParticles.gameObject.SetActive(true);
                        }
                        if (!edmundsAirLeakParticles.isPlaying)
                        {
                            edmundsAirLeakParticles.Play();
                        }
                    }
                    if (airLeakParticles.gameObject.activeSelf)
                    {
                        airLeakParticles.gameObject.SetActive(false);
                    }
                    if (airLeakParticles.isPlaying)
                    {
                        airLeakParticles.Stop();
                    }
                    break;
                // TransitioningOn has no case here, so on those frames the animators, sounds and
                // particles keep whatever the previous frame set.
                case airPumpSetting.JulianOff:
                case airPumpSetting.EdmundOff:
                case airPumpSetting.TransitioningOff:
                    // show leak effect
                    juliansAirPipeAnimator.SetBool("JulianFin", true);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", true);
                    edmundsAirPipeAnimator.SetBool("EdmundPump", false);
                    juliansAirPipeAnimator.SetBool("JulianOn", false);
                    juliansAirPipeAnimator.SetBool("JulianPump", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", false);

                    PlayHoseSound(brother.Edmund, false);
                    PlayHoseSound(brother.Julian, false);
                    PlayPumpSound(PumpSoundState.AirRelease);

                    // EdmundOff resets Edmund's needle; JulianOff and TransitioningOff both reset
                    // Julian's.
                    if (GetAirPumpSetting() == airPumpSetting.EdmundOff)
                    {
                        ResetNeedle(brother.Edmund);
                    }
                    else
                    {
                        ResetNeedle(brother.Julian);
                    }

                    if (!airLeakParticles.gameObject.activeSelf)
                    {
                        airLeakParticles.gameObject.SetActive(true);
                    }
                    if (!airLeakParticles.isPlaying)
                    {
                        airLeakParticles.Play();
                    }

                    juliansAirLeakParticles.gameObject.SetActive(false);
                    juliansAirLeakParticles.Stop();
                    edmundsAirLeakParticles.gameObject.SetActive(false);
                    edmundsAirLeakParticles.Stop();
                    break;
            }
            // Records that the pump ran this frame. The return skips the check block below.
            airPumpTurnedOn = true;
            return;
        }
        else if(stateMachine.CurrentState.StateName == "Inactive")
        {
            switch (GetAirPumpSetting())
            {
                case airPumpSetting.Julian:
                    juliansAirPipeAnimator.SetBool("JulianPump", true);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", true);
                    juliansAirPipeAnimator.SetBool("JulianOn", true);
                    juliansAirPipeAnimator.SetBool("JulianFin", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", false);
                    edmundsAirPipeAnimator.SetBool("EdmundPump", false);

                    PlayHoseSound(brother.Julian);
                    PlayHoseSound(brother.Edmund, false);
                    PlayPumpSound(PumpSoundState.Pump);

                    juliansAirLeakParticles.gameObject.SetActive(false);
                    juliansAirLeakParticles.Stop();
                    edmundsAirLeakParticles.gameObject.SetActive(false);
                    edmundsAirLeakParticles.Stop();
                    if (airLeakParticles.isPlaying)
                    {
                        airLeakParticles.Stop();
                    }
                    break;
                case airPumpSetting.Edmund:
                    edmundsAirPipeAnimator.SetBool("EdmundPump", true);
                    juliansAirPipeAnimator.SetBool("JulianFin", true);
                    juliansAirPipeAnimator.SetBool("JulianOn", false);
                    juliansAirPipeAnimator.SetBool("JulianPump", false);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", true);

                    PlayHoseSound(brother.Edmund);
                    PlayHoseSound(brother.Julian, false);
                    PlayPumpSound(PumpSoundState.Pump);

                    juliansAirLeakParticles.gameObject.SetActive(false);
                    juliansAirLeakParticles.Stop();
                    edmundsAirLeakParticles.gameObject.SetActive(false);
                    edmundsAirLeakParticles.Stop();
                    if (airLeakParticles.isPlaying)
                    {
                        airLeakParticles.Stop();
                    }
                    break;
                case airPumpSetting.JulianOff:
                case airPumpSetting.EdmundOff:
                case airPumpSetting.TransitioningOff:
                    // show leak effect
                    juliansAirPipeAnimator.SetBool("JulianFin", true);
                    edmundsAirPipeAnimator.SetBool("EdmundFin", true);
                    edmundsAirPipeAnimator.SetBool("EdmundPump", false);
                    juliansAirPipeAnimator.SetBool("JulianOn", false);
                    juliansAirPipeAnimator.SetBool("JulianPump", false);
                    edmundsAirPipeAnimator.SetBool("EdmundOn", false);

                    PlayHoseSound(brother.Edmund, false);
                    PlayHoseSound(brother.Julian, false);
                    PlayPumpSound(PumpSoundState.AirRelease);

                    if (!airLeakParticles.gameObject.activeSelf)
                    {
                        airLeakParticles.gameObject.SetActive(true);
                    }
                    if (!airLeakParticles.isPlaying)
                    {
                        airLeakParticles.Play();
                    }

                    juliansAirLeakParticles.gameObject.SetActive(false);
                    juliansAirLeakParticles.Stop();
                    edmundsAirLeakParticles.gameObject.SetActive(false);
                    edmundsAirLeakParticles.Stop();
                    break;
            }
            airPumpTurnedOn = true;
            return;
        }
        else
        {
            juliansAirPipeAnimator.SetBool("JulianFin", true);
            edmundsAirPipeAnimator.SetBool("EdmundFin", true);
            edmundsAirPipeAnimator.SetBool("EdmundPump", false);
            juliansAirPipeAnimator.SetBool("JulianOn", false);
            juliansAirPipeAnimator.SetBool("JulianPump", false);
            edmundsAirPipeAnimator.SetBool("EdmundOn", false);

            PlayHoseSound(brother.Edmund, false);
            PlayHoseSound(brother.Julian, false);
            PlayPumpSound(PumpSoundState.None);

            airLeakParticles.gameObject.SetActive(false);
            airLeakParticles.Stop();
            juliansAirLeakParticles.gameObject.SetActive(false);
            juliansAirLeakParticles.Stop();
            edmundsAirLeakParticles.gameObject.SetActive(false);
            edmundsAirLeakParticles.Stop();
        }

        // Check that buddy has done the air pump
        if (!julianPumpedUp && IsPressureAtTargetLevel(currentJulianPressure) && IsJuliansShipHere())
        {
            SetShipFueled(true, julianQuestFuelVariable);
            // Only play the sound when the player is the one who successfully activated.
            if (GetAirPumpSetting() == airPumpSetting.Julian)
            {
                StartCoroutine(PlayPumpStoppedSound(true));
            }
            julianPumpedUp = true;
            // From the base pump state this goes to JulianDone; if Edmund is already done, it goes
            // to JulianDoneSuccess. Any other state is left unchanged.
            switch(GetQuestManagerState())
            {
                case "MQ22b_T02_PumpBalloons":
                    ChangeQuestManagerState(questManagerJulianDoneState);
                    break;
                case "MQ22b_T02_PumpBalloons_EdmundDone":
                    ChangeQuestManagerState(questManagerJulianDoneSuccessState);
                    break;
                default:
                    break;
            }

        }
        else
        {
            // The needle is reset on every frame that takes this branch, so later frames never
            // test the old pressure again. The failure sound is requested only when Julian is
            // selected, his ship is present and the pressure is outside the window;
            // PlayPumpStoppedSound plays it only on the first such frame.
            ResetNeedle(brother.Julian);
            if (GetAirPumpSetting() == airPumpSetting.Julian && IsJuliansShipHere() && !IsPressureAtTargetLevel(currentJulianPressure))
            {
                StartCoroutine(PlayPumpStoppedSound(false));
            }
            julianPumpedUp = false;
        }

        // Same check for Edmund. It can advance the quest manager from the base state, or from
        // JulianDone to EdmundDoneSuccess.
        if (!edmundPumpedUp && IsPressureAtTargetLevel(currentEdmundPressure) && IsEdmundsShipHere())
        {
            SetShipFueled(true, edmundQuestFuelVariable);
            // Only play the sound when the player is the one who successfully activated.
            if (GetAirPumpSetting() == airPumpSetting.Edmund)
            {
                StartCoroutine(PlayPumpStoppedSound(true));
            }
            edmundPumpedUp = true;
            switch (GetQuestManagerState())
            {
                case "MQ22b_T02_PumpBalloons":
                    ChangeQuestManagerState(questManagerEdmundDoneState);
                    break;
                case "MQ22b_T02_PumpBalloons_JulianDone":
                    ChangeQuestManagerState(questManagerEdmundDoneSuccessState);
                    break;
                default:
                    break;
            }
        }
        else
        {
            ResetNeedle(brother.Edmund);
            if (GetAirPumpSetting() == airPumpSetting.Edmund && IsEdmundsShipHere() && !IsPressureAtTargetLevel(currentEdmundPressure))
            {
                StartCoroutine(PlayPumpStoppedSound(false));
            }
            edmundPumpedUp = false;
        }

        // Cleared so that stopped sounds requested on later frames in this branch exit at once.
        airPumpTurnedOn = false;
    }

    /// <summary>
    /// Preloads the five clips into the effects pool and falls back to this transform when no audio
    /// point is assigned. This must run only once, because Dictionary.Add throws on a duplicate
    /// key.
    /// </summary>
    private void InitialiseAudio()
    {
        AudioService.Instance.SFX.AddToSoundEffectsPool(SuccessSound, Requests.RequestType.SoundEffectBundleDefault);
        AudioService.Instance.SFX.AddToSoundEffectsPool(FailureSound, Requests.RequestType.SoundEffectBundleDefault);
        AudioService.Instance.SFX.AddToSoundEffectsPool(HoseSound, Requests.RequestType.SoundEffectBundleDefault);
        AudioService.Instance.SFX.AddToSoundEffectsPool(AirReleaseSound, Requests.RequestType.SoundEffectBundleDefault);
        AudioService.Instance.SFX.AddToSoundEffectsPool(PumpIdleSound, Requests.RequestType.SoundEffectBundleDefault);

        // Sets audio transform to be the transform attached to this script if not assigned in editor
        if (audioPoint == null)
        {
            audioPoint = transform;
        }

        hoseSoundState.Add(brother.Julian, false);
        hoseSoundState.Add(brother.Edmund, false);
    }

    private IEnumerator PlayPumpStoppedSound(bool success = false)
    {
        if (!airPumpTurnedOn)
        {
            yield break;
        }

        // Wait so that the fail sound doesn't overlap the release sound
        yield return new WaitForSeconds(0.1f);
        AudioService.Instance.SFX.PlaySound(success ? SuccessSound : FailureSound, audioPoint);
    }

    /// <summary>
    /// Does nothing when the requested state matches the recorded one, so Update can call it every
    /// frame. Before InitialiseAudio runs, the indexer throws KeyNotFoundException.
    /// </summary>
    private void PlayHoseSound(brother target, bool play = true)
    {
        if(hoseSoundState[target] == play)
        {
            return;
        }

        Transform hoseAudioPoint = null;
        if (target == brother.Julian)
        {
            hoseAudioPoint = julianHoseAudioPoint;
        }
        else if (target == brother.Edmund)
        {
            hoseAudioPoint = edmundHoseAudioPoint;
        }

        // When play is true but the brother's hose audio point is unassigned, the stop call runs
        // instead of play.
        if (play && hoseAudioPoint != null)
        {
            AudioService.Instance.SFX.PlaySound(HoseSound, hoseAudioPoint);
        }
        else
        {
            AudioService.Instance.SFX.StopSoundOnTransform(HoseSound, hoseAudioPoint);
        }

        hoseSoundState[target] = play;
    }

    /// <summary>
    /// Pump starts the idle loop and stops the release sound; AirRelease does the reverse; None
    /// stops both. A repeated request for the same state is ignored, so per-frame calls trigger
    /// sounds only on changes.
    /// </summary>
    private void PlayPumpSound(PumpSoundState state)
    {
        if(currentPumpSoundState == state)
        {
            return;
        }

        switch (state)
        {
            case PumpSoundState.Pump:
                AudioService.Instance.SFX.PlaySound(PumpIdleSound, audioPoint);
                AudioService.Instance.SFX.StopSoundOnTransform(AirReleaseSound, audioPoint);
                break;
            case PumpSoundState.AirRelease:
                AudioService.Instance.SFX.PlaySound(AirReleaseSound, audioPoint);
                AudioService.Instance.SFX.StopSoundOnTransform(PumpIdleSound, audioPoint);
                break;
            case PumpSoundState.None:
                AudioService.Instance.SFX.StopSoundOnTransform(PumpIdleSound, audioPoint);
                AudioService.Instance.SFX.StopSoundOnTransform(AirReleaseSound, audioPoint, 0.1f);
                break;
            default:
                break;
        }
        currentPumpSoundState = state;
    }

    /// <summary>
    /// Any value other than Julian is treated as Edmund. Only the needle's y is changed, and the x
    /// and z values are kept.
    /// </summary>
    public void ResetNeedle(brother whichBrother)
    {
        Transform whichNeedle = null;

        if (whichBrother == brother.Julian)
        {
            whichNeedle = needleJulian;
            currentJulianPressure = startPressure;
        }
        else
        {
            whichNeedle = needleEdmund;
            currentEdmundPressure = startPressure;
        }

        Vector3 newPosition = whichNeedle.transform.localPosition;
        newPosition.y = startPressure;
        whichNeedle.transform.localPosition = newPosition;
    }

    /// <summary>
    /// Advances one frame of pumping. For example, at pressure 1.6 with a step of 0.0875, 1.6 is
    /// below 1.636671, so the value becomes 1.6875 and is drawn past the maximum for one frame
    /// before the next frame snaps it back to startPressure.
    /// </summary>
    public void MoveNeedle(brother whichBrother)
    {
        Transform whichNeedle = null;
        Vector3 newPosition;

        if (whichBrother == brother.Julian)
        {
            whichNeedle = needleJulian;
            newPosition = whichNeedle.transform.localPosition;
            if (currentJulianPressure < maxPressure)
            {
                currentJulianPressure += (airflowSpeed * Time.deltaTime);
            }
            else
            {
                currentJulianPressure = startPressure;
            }
            newPosition.y = currentJulianPressure;
            whichNeedle.transform.localPosition = newPosition;
        }
        else
        {
            whichNeedle = needleEdmund;
            newPosition = whichNeedle.transform.localPosition;
            if (currentEdmundPressure < maxPressure)
            {
                currentEdmundPressure += (airflowSpeed * Time.deltaTime);
            }
            else
            {
                currentEdmundPressure = startPressure;
            }
            newPosition.y = currentEdmundPressure;
            whichNeedle.transform.localPosition = newPosition;
        }
        
    }

    /// <summary>
    /// Built from the switch prop's state by GetAirPumpSetting. Update does not handle
    /// TransitioningOn.
    /// </summary>
    public enum airPumpSetting
    {
        Julian,
        Edmund,
        JulianOff,
        EdmundOff,
        TransitioningOn,
        TransitioningOff
    }

    public enum brother
    {
        Julian,
        Edmund
    }

    /// <summary>
    /// Sends an AddToQuestVar event only when the current reading differs from the request. For
    /// example, a variable of "1" with setFueled false sends -1. This check keeps per-frame calls
    /// from sending repeated events.
    /// </summary>
    public void SetShipFueled(bool setFueled, string questFuelVariable)
    {
        bool fueled = IsShipFueled(questFuelVariable);

        if (setFueled != fueled)
        {
            QuestEvent questEvent = new QuestEvent("AddToQuestVar", questFuelVariable);
            questEvent.Path = questFuelVariable;
            questEvent.parameters["amount"] = setFueled ? 1 : -1;
            QuestManager.Instance.ProcessEvent(questEvent);
        }

    }

    /// <summary>
    /// True only when the variable exists on the questKey quest and equals "1"; any other value
    /// reads as not fueled.
    /// </summary>
    public bool IsShipFueled(string questFuelVariable)
    {
        bool answer = false;

        Quest quest = QuestManager.Instance.GetQuest(questKey);
        if (quest.Variables.ContainsKey(questFuelVariable) && quest.Variables[questFuelVariable].Equals("1"))
        {
            answer = true;
        }
        return answer;
    }

    /// <summary>
    /// Reads the cached state of the quest manager prop. If the prop is not cached, the result
    /// matches none of the states Update switches on, so no quest state change follows.
    /// </summary>
    public string GetQuestManagerState()
    {
        XMLNode node = PropManager.Instance.GetCachedProp(questManagerPropPath);

        if (node != null)
        {
            return node.GetString("state");
        }
        else
        {
            return "";
        }
    }

    public void ChangeQuestManagerState(string state)
    {
        CommandManager.Instance.ChangePropState(questManagerPropPath, state);
    }

    /// <summary>
    /// The ship counts as present when the cached prop's state is null, or is "default" or
    /// "waitingforair" ignoring case. A prop that is not cached counts as absent.
    /// </summary>
    public bool IsJuliansShipHere()
    {
        XMLNode node = PropManager.Instance.GetCachedProp(juliansShipPropPath);
        if(node != null)
        {
            string state = node.GetString("state");
            if (state == null || state.ToLower().Equals("default") || state.ToLower().Equals("waitingforair"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same rules as IsJuliansShipHere, applied to Edmund's racer prop.
    /// </summary>
    public bool IsEdmundsShipHere()
    {
        XMLNode node = PropManager.Instance.GetCachedProp(edmundsShipPropPath);
        if (node != null)
        {
            string state = node.GetString("state");
            if (state == null || state.ToLower().Equals("default") || state.ToLower().Equals("waitingforair"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Both E and J transition states map to a single value each. A state that is unknown, or a
    /// switch prop that is not cached, falls through to the return below.
    /// </summary>
    public airPumpSetting GetAirPumpSetting()
    {
        XMLNode node = PropManager.Instance.GetCachedProp(airPumpSwitchPropPath);

        if (node != null)
        {
            switch (node.GetString("state"))
            {
                case "Edmund":
                    return airPumpSetting.Edmund;
                case "Julian":
                    return airPumpSetting.Julian;
                case "JulianOff":
                    return airPumpSetting.JulianOff;
                case "EdmundOff":
                    return airPumpSetting.EdmundOff;
                case "ETransitionOff":
                case "JTransitionOff":
                    return airPumpSetting.TransitioningOff;
                case "ETransitionOn":
                case "JTransitionOn":
                    return airPumpSetting.TransitioningOn;
            }
        }
        // Default to the low pressure air pipe.
        return airPumpSetting.EdmundOff;
    }

    /// <summary>
    /// Both ends are inclusive, so 0.2386125 itself counts, while startPressure (-1.126319) never
    /// does.
    /// </summary>
    public bool IsPressureAtTargetLevel(float pressure)
    {
        return (pressure >= targetPressureMin && pressure <= targetPressureMax);
    }
}
