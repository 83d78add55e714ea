/*
 * Reports itself as met once, when initialisation runs.
 */
using UnityEngine;

public class MusicConditionAlwaysActive : MusicCondition
{
    protected override void Initialise()
    {
        TriggerConditionMet();
        base.Initialise();
    }
}
