/*
 * Condition satisfied when the current explorable room's fog level lies within fogRange, where x
 * is the lower bound and y the upper bound.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem
{
    namespace Conditions
    {
        public class ConditionCheckFogInRange : Condition
        {
            public Vector2 fogRange = new Vector2(0.1f, 1f);
            public bool FogUpdate(float currentFog)
            {
                // Both bounds are inclusive; with the default range 0.1 to 1, a level of 0.1
                // passes and 0.05 fails.
                if (currentFog >= fogRange.x && currentFog <= fogRange.y)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            protected override bool conditionMetImpl
            {
                get { return FogUpdate(ExplorableRoomLogic.instance.fogController.fogLevel); }
            }
        }
    }
}
