/*
 * Plays footstep sounds for an avatar, alternating between the left and right foot. Start makes
 * sure a FootStepCollider exists under the parent, creating one if none is found, and subscribes
 * the FootStep event to the SFX manager. PlayFootStepSound finds the VisualAvatar lazily. It fires
 * only in a battle room or within 10 units of the local player, and only while the avatar is
 * running unless the caller overrides that.
 */
using System;
using Object = UnityEngine.Object;
using UnityEngine;

public class FootStepHandler : MonoBehaviour
{
    public SoundEffectsManager.FootStepSoundType footStepSoundType = SoundEffectsManager.FootStepSoundType.blank;

    private VisualAvatar avatar;
    private FootStepCollider footstepCollider;
    private float distanceThreshold = 10f; // Max distance from player sounds will play at
    private SoundEffectsManager.FootStepFoot foot = SoundEffectsManager.FootStepFoot.Left;

    public delegate void FootStepHandle();
    public event FootStepHandle FootStep;

    void Start()
    {
        CreateFootStepCollider();

        FootStep += () => AudioService.Instance.SFX.PlayFootStepSound(transform, footStepSoundType, foot);
    }

    void CreateFootStepCollider()
    {
        if (footstepCollider == null)
        {
            // If playerfeet gameobject not present then create one
            Transform parentTransform = transform.parent ?? transform;
            footstepCollider = parentTransform.GetComponentInChildren<FootStepCollider>();
            if (footstepCollider == null)
            {
                GameObject footStepColliderGO = new GameObject("FootStepCollider");
                footstepCollider = footStepColliderGO.AddComponent<FootStepCollider>();

                // Add to playerfeet object
                parentTransform.AddChild(footStepColliderGO.transform);
            }
        }
    }

    public void PlayFootStepSound(int evenIfNotRunning = 0)
    {
        if (avatar == null)
        {
            avatar = GetComponentInParent<VisualAvatar>();

            CreateFootStepCollider();
        }

        if (avatar != null && ((Singleton<GameCore>.Instance.CurrentRoomObject is Battle.BattleRoomLogic) || Vector3.Distance(avatar.transform.position, ExplorableRoomLogic.instance.localPlayer.transform.position) < distanceThreshold))
        {
            // Any non-zero argument plays the step even when the avatar is walking; for example, 1
            // forces it.
            if (avatar.IsRunning || evenIfNotRunning != 0)
                OnFootStep();
        }
    }

    void OnFootStep()
    {
        if (FootStep != null)
        {
            FootStep();
            // The foot flips only when there is a subscriber, and only after the sound. Because
            // the lambda reads foot at call time, the first step uses Left.
            UpdateFoot();
        }
    }

    void UpdateFoot()
    {
        if (foot == SoundEffectsManager.FootStepFoot.Right)
            foot = SoundEffectsManager.FootStepFoot.Left;
        else
            foot = SoundEffectsManager.FootStepFoot.Right;
    }
}
