using UnityEngine;

/// <summary>
/// Abstract class used to create conditions for sound events.  
/// Useful for hooking up to states if you want sounds to randomly play, but only while the player is jumping, dying, hit, etc.
/// </summary>
[System.Serializable]
public abstract class SoundEventCondition : MonoBehaviour {

    // The important actual condition.  IE, whether a health value is greater than 20, whether a player state matches their death state, whether someone has fallen foom a certain height, anything.
    public abstract bool IsConditionMet();

    // Whether this condition being true means the condition is met and the event it's attached to should play.
    // We use an internal value for this instead of just checking the condition is true, because we may want to have options to invert any condition.
    // For example, play a sound only if we're not dead.  
    public bool conditionMetMeansTrue = true;
}
