/*
 * Runs the actions each time the overworld spinner reports a hit result. It listens to the static
 * event only while the component is enabled, so disabled instances do not react.
 */
using System;
using Battle;

using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerOverworldSpinnerResultHit : Trigger
    {
        public void OnEnable()
        {
            OverworldUISpinnerOutcomeListener.SpinnerResultSelectedHit += ListenForResult;
        }

        public void OnDisable()
        {
            OverworldUISpinnerOutcomeListener.SpinnerResultSelectedHit -= ListenForResult;
        }

        public void ListenForResult(object sender, EventArgs e)
        {
            TriggerActions();
        }
    }
}
