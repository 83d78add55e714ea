/*
 * Drives a broken device's effects: callers trigger spark particle bursts and camera shakes, and
 * each is paired with a sound from one of two groups that are registered in the sound pool on
 * Awake. Both shake methods act only in the Unstable state. Each scales its shake strength down
 * linearly with the local player's distance.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class AetherstepBustedLogic : MonoBehaviour
{
    public ParticleSystem electricSparkBottom;
    public ParticleSystem topSparkOne;
    public ParticleSystem topSparkTwo;
    [SerializeField]
    private string screenShakeSoundGroup;
    [SerializeField]
    private string sparksSoundGroup;
    /// <summary>
    /// Jittery by default, which makes ShakeCamera and SecondaryShake do nothing.
    /// </summary>
    public AetherstepBustedLogic.BrokenState brokenState = AetherstepBustedLogic.BrokenState.Jittery;
    public float maxDistance = 10f;
    public float shake = 0.5f;
    public float maxShakeAmount = 0.5f;
    public float decreaseFactor = 1f;
    /// <summary>
    /// The s-prefixed fields are the SecondaryShake counterparts of the four fields above.
    /// </summary>
    public float sMaxDistance = 10f;
    public float sShake = 0.5f;
    public float sMaxShakeAmount = 0.25f;
    public float sDecreaseFactor = 1f;

    private void Awake()
    {
        AudioService.Instance.SFX.AddToSoundEffectsPool(this.screenShakeSoundGroup, Requests.RequestType.SoundEffectBundleDefault);
        AudioService.Instance.SFX.AddToSoundEffectsPool(this.sparksSoundGroup, Requests.RequestType.SoundEffectBundleDefault);
    }

    public void DoBotSpark()
    {
        this.electricSparkBottom.Play(true);
        AudioService.Instance.SFX.PlaySound(this.sparksSoundGroup, this.transform);
    }

    public void DoTopSparks()
    {
        this.topSparkOne.Play(true);
        this.topSparkTwo.Play(true);
        AudioService.Instance.SFX.PlaySound(this.sparksSoundGroup, this.transform);
    }

    public void ShakeCamera()
    {
        if (this.brokenState != AetherstepBustedLogic.BrokenState.Unstable)
            return;
        // The first and third arguments pass straight through; only the second is scaled by
        // distance.
        ExplorableRoomLogic.instance.playerCamera.ShakeCamera(this.shake, this.calculateShakeBasedOnDistance(this.maxShakeAmount, this.maxDistance), this.decreaseFactor);
        AudioService.Instance.SFX.PlaySound(this.screenShakeSoundGroup, this.transform);
    }

    public void SecondaryShake()
    {
        if (this.brokenState != AetherstepBustedLogic.BrokenState.Unstable)
            return;
        ExplorableRoomLogic.instance.playerCamera.ShakeCamera(this.sShake, this.calculateShakeBasedOnDistance(this.sMaxShakeAmount, this.sMaxDistance), this.sDecreaseFactor);
        AudioService.Instance.SFX.PlaySound(this.screenShakeSoundGroup, this.transform);
    }

    /// <summary>
    /// Linear falloff clamped to [0,1]. With maxShakeAmount 0.5 and maxDistance 10, a player 4
    /// units away gets 0.5 × (1 − 0.4) = 0.3, and a player 10 or more units away gets 0.
    /// </summary>
    private float calculateShakeBasedOnDistance(float maxShakeAmount, float maxDistance)
    {
        return maxShakeAmount * Mathf.Clamp(1f - Vector3.Distance(this.transform.position, ExplorableRoomLogic.instance.localPlayer.transform.position) / maxDistance, 0.0f, 1f);
    }

    public enum BrokenState
    {
        Unstable,
        Jittery,
    }
}
