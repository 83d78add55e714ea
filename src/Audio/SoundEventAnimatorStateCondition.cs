using UnityEngine;

public class SoundEventAnimatorStateCondition : SoundEventCondition {

    // States that are valid to be true with this condition.
    [SerializeField]
    private string[] AnimatorStates;

    // Reference to the animator object that controls player animations.
    [SerializeField]
    private Animator anim;

    // Initialization.
    void Awake() {
        // Convenience.  
        // Allows the script to work if it is attached to the avatar prefab instead of a dynamically-created child GameObject.
        if (anim == null) {
            // Searches this object first, then its parents.
            anim = GetComponentInParent<Animator>();
        }
    }

    // Returns whether or not the given animator state matches any of the states in our valid states array.  
    // This allows for options like special cases for a player character's death, shows, and restores when they've died.
    public override bool IsConditionMet() {
        // With no animator the result is false, whatever conditionMetMeansTrue says.
        if (anim == null) {
            return false;
        }

        // Protect against invalid state infos while we're between states.
        AnimatorStateInfo currentStateInfo = (anim.IsInTransition(0))
            ? anim.GetNextAnimatorStateInfo(0)
            : anim.GetCurrentAnimatorStateInfo(0);

        // Only layer 0 is checked. An empty state list never matches, so the result is
        // !conditionMetMeansTrue.
        foreach (string state in AnimatorStates) {
            if (currentStateInfo.IsName(state)) {
                return conditionMetMeansTrue;
            }
        }

        return !conditionMetMeansTrue;
    }
}
