/*
 * Runs the trigger's actions when the room fog level moves into the inclusive fogRange band, or
 * out of it when checkWithinRange is false. Start subscribes FogUpdate to the fog controller's
 * change event and checks the current level at once. OnEnable checks it again after the first
 * Start. hasEnteredIntoRange works as an edge latch, so the actions run once per crossing rather
 * than on every fog change.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerCheckFogLevels : Trigger
    {
        public bool checkWithinRange = true;
        public Vector2 fogRange= new Vector2(0.1f, 1);
        public float requiredFogLevel;
        public float actualFogLevel;
        /// <summary>
        /// True once the actions have fired for the current matching stretch of fog; cleared as
        /// soon as the fog leaves that band.
        /// </summary>
        bool hasEnteredIntoRange;
        private bool started;

        void Start()
        {
            ExplorableRoomLogic.instance.fogController.onFoglevelChange += FogUpdate;
            FogUpdate(ExplorableRoomLogic.instance.fogController.fogLevel);
            if (started) return;
            started = true;
        }

        void OnEnable()
        {
            if (!started) return;
            // Clearing the latch means re-enabling fires again if the fog is already in the
            // matching band.
            hasEnteredIntoRange = false;
            FogUpdate(ExplorableRoomLogic.instance.fogController.fogLevel);
        }

        public void FogUpdate(float currentFog)
        {
            if (!gameObject.activeInHierarchy)
                return;
            RoomFogController fogController = ExplorableRoomLogic.instance.fogController;
            actualFogLevel = fogController.fogLevel;
            if (checkWithinRange)
            {
                // Both ends are inclusive: with the default range (0.1, 1), fog levels 0.1 and 1
                // match, but 0.05 does not.
                if (currentFog >= fogRange.x && currentFog <= fogRange.y)
                {

                    if (!hasEnteredIntoRange)
                    {
                        TriggerActions();
                        hasEnteredIntoRange = true;
                    }
                }
                else
                {
                    hasEnteredIntoRange = false;
                }
            }
            else
            {
                if (currentFog < fogRange.x || currentFog > fogRange.y)
                {
                    if (!hasEnteredIntoRange)
                    {
                        TriggerActions();
                        hasEnteredIntoRange = true;
                    }
                }
                else
                {
                    hasEnteredIntoRange = false;
                }
            }
        }
    }
}
