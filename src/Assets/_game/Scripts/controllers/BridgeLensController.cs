/*
 * Turns a lens target about Z by rotationAmount per step, at most maxStepsEitherSide steps either
 * side of where it started. Each accepted step records the new end angle at once. A coroutine then
 * waits rotationDelay seconds, plays the matching sound at the lens, and replays the tween from
 * the recorded start angle to the recorded end angle.
 */
using UnityEngine;
using System.Collections;

public class BridgeLensController : MonoBehaviour
{
    [SerializeField]
    private float rotationAmount = 30f;
    [SerializeField]
    private float rotationDelay = 1.5f;
    [SerializeField]
    private int maxStepsEitherSide = 1;

    [SerializeField]
    private TweenRotation rotateTween;
    [SerializeField]
    private Transform target;
    [SerializeField]
    private Transform lensTransform;

    [SerializeField]
    private string lensMoveLeftSoundName = "SND_Scene_RA_Lens";

    [SerializeField]
    private string lensMoveRightSoundName = "SND_Scene_RA_Lens-Alt";

    private int step;
    /// <summary>
    /// End angle of the last accepted step. New steps start from here, not from the target's angle
    /// mid-tween, so the lens still lands on whole multiples of rotationAmount.
    /// </summary>
    private Vector3 targetRot;

    private void Awake()
    {
        rotateTween.targetType = UITweener.TargetType.RelativeZ;
        rotateTween.target = target.gameObject;
        rotateTween.enabled = false;
        targetRot = target.localEulerAngles;
    }

    private void Start()
    {
        AudioService.Instance.SFX.AddListToSoundEffectsPool(new System.Collections.Generic.List<string> { lensMoveLeftSoundName, lensMoveRightSoundName }, Requests.RequestType.SoundEffectBundleDefault);
    }

    public void RotateLeft()
    {
        Vector3 currentRot = targetRot;

        // Example with maxStepsEitherSide 1 and rotationAmount 30: from rest, left gives -30, a
        // second left is ignored, and right returns to 0.
        if (step <= -maxStepsEitherSide)
            return;

        --step;

        rotateTween.from = currentRot;
        currentRot.z -= rotationAmount;
        rotateTween.to = currentRot;
        targetRot = currentRot;

        StartCoroutine(PlayCoroutine(lensMoveLeftSoundName, rotationDelay));
    }

    public void RotateRight()
    {
        Vector3 currentRot = targetRot;

        if (step >= maxStepsEitherSide)
            return;

        ++step;

        rotateTween.from = currentRot;
        currentRot.z += rotationAmount;
        rotateTween.to = currentRot;
        targetRot = currentRot;

        StartCoroutine(PlayCoroutine(lensMoveRightSoundName, rotationDelay));
    }

    private IEnumerator PlayCoroutine(string sound, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        AudioService.Instance.SFX.PlaySound(sound, lensTransform, 1);
        rotateTween.ResetToBeginning();
        rotateTween.PlayForward();
    }
}
