using UnityEngine;

/// <summary>
/// A very simple SoundEventCondition script for activating/deactivating sounds from 
/// Unity Events (Could be UI button click, animation event, direct function call, whatever)
/// </summary>
public class SoundEventSwitchableCondition : SoundEventCondition {
    public bool conditionMet;

    // Returns the internal conditionMet variable.  Pretty straightforward.  
    // Simply turn the condition on if you want a sound to play, and off if you don't.
    // You could also just check the condition directly on the SoundEvent itself, but this makes for a more flexible setup.
    // You may want to handle more complex logic in a subclass of SoundEventCondition, or just use normal Triggers and call the Event's EnableRepeating() and DisableRepeating() functions directly.
    public override bool IsConditionMet() {
        // The comparison does the inversion: with conditionMetMeansTrue false, a conditionMet of
        // false returns true.
        return (conditionMet == conditionMetMeansTrue);
    }
}
