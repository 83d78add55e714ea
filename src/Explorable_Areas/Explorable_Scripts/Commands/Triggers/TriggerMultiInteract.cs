/*
 * Counts calls to UpdateNumOfInteracts and runs the actions once the count reaches AmountNeeded;
 * enabling the component resets the count.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerMultiInteract : Trigger
    {
        public int AmountNeeded = 2;
        private int NumOfInteracts = 0;
        /// <summary>
        /// Holds the AmountNeeded value read in Awake, which OnEnable restores.
        /// </summary>
        private int SavedAmount;
        // Use this for initialization
        void Awake()
        {
            SavedAmount = AmountNeeded;
        }

        public void OnEnable()
        {
            AmountNeeded = SavedAmount;
            NumOfInteracts = 0;
        }

        public void UpdateNumOfInteracts()
        {
            NumOfInteracts++;
            // With AmountNeeded 2, the second call fires, and every later call fires too, because
            // the count is not reset here.
            if (NumOfInteracts >= AmountNeeded)
            {
                TriggerActions();
            }
        }
    }
}
