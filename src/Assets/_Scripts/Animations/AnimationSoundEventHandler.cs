/*
 * Plays configured sound events by ID when animation events call PlayAnimationSoundEvent. Start
 * decides once whether the current room matches sceneType, and only then preloads each event's
 * sound group; a mismatch silences the component for its lifetime. Each call finds the event,
 * checks its conditions and listener distance, plays its group, and can stop another group on the
 * same transform. loopsCurrentlyPlaying tracks looped groups so a looping sound is not stacked and
 * is cleared when stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationSoundEventHandler : MonoBehaviour
{
  public List<AnimationSoundEvent> animationSoundEvents = new List<AnimationSoundEvent>();
  /// <summary>
  /// Names of TreatAsLoop groups that were started and not yet stopped by a later event's
  /// SoundGroupToStop.
  /// </summary>
  private List<string> loopsCurrentlyPlaying = new List<string>();
  [SerializeField]
  private Transform targetTransform;
  [SerializeField]
  private AnimationSoundEventHandler.SceneType sceneType;
  private bool sceneTypeIsCurrent;

  /// <summary>
  /// Sounds attach to this object unless another transform is assigned.
  /// </summary>
  private void Awake()
  {
    if (!(this.targetTransform == null))
      return;
    this.targetTransform = this.transform;
  }

  private void Start()
  {
    this.sceneTypeIsCurrent = this.CheckIfSceneTypeIsCurrent();
    if (!this.sceneTypeIsCurrent)
      return;
    foreach (AnimationSoundEvent animationSoundEvent in this.animationSoundEvents)
    {
      if (!string.IsNullOrEmpty(animationSoundEvent.SoundGroup))
        AudioService.Instance.SFX.AddToSoundEffectsPool(animationSoundEvent.SoundGroup, Requests.RequestType.SoundEffectBundleDefault);
    }
  }

  public void PlayAnimationSoundEvent(string eventID)
  {
    if (!this.sceneTypeIsCurrent)
      return;
    // Find returns the first event with the ID, so any later events sharing that ID are never
    // used.
    AnimationSoundEvent animationSoundEvent1 = this.animationSoundEvents.Find(x => x.EventID == eventID);
    if (animationSoundEvent1 == null)
    {
      Debug.LogWarning("[AUD] AnimationSoundEventHandler on " + this.gameObject.name + " couldn't find a sound event with ID " + eventID);
    }
    else
    {
      if (!animationSoundEvent1.CheckStateConditions() || !this.AudioListenerWithinRange(animationSoundEvent1.MaxDistanceToPlay))
        return;
      // A looped group already in the list is skipped, but the stop step below still runs.
      if (!string.IsNullOrEmpty(animationSoundEvent1.SoundGroup) && (!animationSoundEvent1.TreatAsLoop || !this.loopsCurrentlyPlaying.Contains(animationSoundEvent1.SoundGroup)))
      {
        AudioService.Instance.SFX.PlaySound(animationSoundEvent1.SoundGroup, this.targetTransform, animationSoundEvent1.Volume);
        if (animationSoundEvent1.TreatAsLoop)
          this.loopsCurrentlyPlaying.Add(animationSoundEvent1.SoundGroup);
      }
      if (string.IsNullOrEmpty(animationSoundEvent1.SoundGroupToStop))
        return;
      // The stop is sent even when the group was never recorded as playing; the list is only
      // updated if it was.
      AudioService.Instance.SFX.StopSoundOnTransform(animationSoundEvent1.SoundGroupToStop, this.targetTransform, animationSoundEvent1.StopSoundDelay);
      if (!this.loopsCurrentlyPlaying.Contains(animationSoundEvent1.SoundGroupToStop))
        return;
      this.loopsCurrentlyPlaying.Remove(animationSoundEvent1.SoundGroupToStop);
    }
  }

  /// <summary>
  /// Any passes without looking at the room. Otherwise the room must be an explorable room for
  /// Explorable or a battle room for Battle, and a missing room fails with a warning.
  /// </summary>
  private bool CheckIfSceneTypeIsCurrent()
  {
    if (this.sceneType == AnimationSoundEventHandler.SceneType.Any)
      return true;
    IRoom currentRoomObject = Singleton<GameCore>.Instance.CurrentRoomObject;
    if (currentRoomObject == null)
    {
      Debug.LogWarning("[AUD] AnimationSoundEventHandler on " + this.gameObject.name + " couldn't find GameCore CurrentRoomObject. No AnimationSoundEvents will play.");
      return false;
    }
    if (currentRoomObject is ExplorableRoomLogic && this.sceneType == AnimationSoundEventHandler.SceneType.Explorable)
      return true;
    return currentRoomObject is Battle.BattleRoomLogic && this.sceneType == AnimationSoundEventHandler.SceneType.Battle;
  }

  /// <summary>
  /// The range check only applies to Explorable with a positive distance. Distance is measured from
  /// this transform, not targetTransform, to the explorable room's listener; a missing room or
  /// listener fails.
  /// </summary>
  private bool AudioListenerWithinRange(float maxDistance)
  {
    if ((double) maxDistance <= 0.0 || this.sceneType != AnimationSoundEventHandler.SceneType.Explorable)
      return true;
    return ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.listener != null && (double) Vector3.Distance(this.transform.position, ExplorableRoomLogic.instance.listener.transform.position) < (double) maxDistance;
  }

  public enum SceneType
  {
    Any,
    Explorable,
    Battle,
  }
}
