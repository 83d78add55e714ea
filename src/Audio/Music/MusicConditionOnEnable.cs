/*
 * Is met at initialisation and on each later enable, and fails whenever the component is disabled.
 */
using UnityEngine;

public class MusicConditionOnEnable : MusicCondition
{
    protected override void Initialise()
    {
        TriggerConditionMet();
        base.Initialise();
    }

    private void OnEnable()
    {
        if(playlist != null)
        {
            TriggerConditionMet();
        }
    }
    private void OnDisable()
    {
        TriggerConditionFail();
    }
}
