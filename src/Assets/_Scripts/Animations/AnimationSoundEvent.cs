/*
 * Serializable description of one animation-driven sound: what to play or stop, at what volume and
 * range, and which conditions gate it.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationSoundEvent
{
  public string EventID;
  public SoundEventCondition[] Conditions;
  public bool AllConditionsMustBeMet;
  public string SoundGroup;
  [Range(0.0f, 1f)]
  public float Volume = 1f;
  public float MaxDistanceToPlay;
  public bool TreatAsLoop;
  public string SoundGroupToStop;
  public float StopSoundDelay;

  /// <summary>
  /// No conditions passes. In all-must-pass mode, a null or failing condition fails at once and
  /// reaching the end passes; otherwise the first met condition passes and reaching the end fails.
  /// </summary>
  public bool CheckStateConditions()
  {
    if (this.Conditions.Length == 0)
      return true;
    foreach (SoundEventCondition condition in this.Conditions)
    {
      if (condition != null && condition.IsConditionMet())
      {
        if (!this.AllConditionsMustBeMet)
          return true;
      }
      else if (this.AllConditionsMustBeMet)
        return false;
    }
    return this.AllConditionsMustBeMet;
  }
}
