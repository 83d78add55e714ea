using UnityEngine;

public class SoundEventSpeedCondition : SoundEventCondition {

    // The speed at which players will be considered as moving/not moving.  Generally between 0 and 6, depending on how fast or slow we want players to be able to move.  Tune to taste.
    [SerializeField]
    private float MinSpeed;
    [SerializeField]
    private float MaxSpeed = 100f;

    // The animator object for the player.
    [SerializeField]
    private Animator anim;

    // Initialization.
    void Awake() {
        // Convenience.  
        // Allows the script to work if it is attached to the avatar prefab instead of a dynamically-created child GameObject.
        if (anim == null) {
            anim = GetComponentInParent<Animator>();
        }
    }

    // Returns whether or not the speed of the animator is in the range specified above.
    public override bool IsConditionMet() {
        // With no animator the result is false, whatever conditionMetMeansTrue says.
        if (anim == null) {
            return false;
        }

        // Reads the animator float parameter "Speed". The range includes both ends, so with the
        // defaults any speed from 0 to 100 matches.
        float speed = anim.GetFloat("Speed");

        if (speed >= MinSpeed && speed <= MaxSpeed) {
            return conditionMetMeansTrue;
        }

        return !conditionMetMeansTrue;
    }
}
