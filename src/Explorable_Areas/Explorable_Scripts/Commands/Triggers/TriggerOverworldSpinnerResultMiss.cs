/*
 * Runs the actions each time the overworld spinner reports a miss result. It listens to the static
 * event only while the component is enabled, so disabled instances do not react.
 */
using System;
using Battle;

using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerOverworldSpinnerResultMiss : Trigger
    {
        public void OnEnable()
        {
            OverworldUISpinnerOutcomeListener.SpinnerResultSelectedMiss += ListenForResult;
        }

        public void OnDisable()
        {
            OverworldUISpinnerOutcomeListener.SpinnerResultSelectedMiss -= ListenForResult;
        }

        public void ListenForResult(object sender, EventArgs e)
        {
            TriggerActions();
        }
    }


}
