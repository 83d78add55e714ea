/*
 * Met when each entry in clothingKeyValues matches the local player's avatar config: keys marked
 * isWearing must be found in it, and keys not marked must not.
 */
using UnityEngine;
using System.Collections.Generic;

namespace InteractionSystem.Conditions
{
    public class ConditionIsWearing: Condition
    {       
    	[System.Serializable]
    	public class ClothingKeyValue
    	{
            public string targetClothingKey;
            public bool isWearing;
    	}
    	
    	[SerializeField, HideInInspector]
    	public List<ClothingKeyValue> isWearingStates = new List<ClothingKeyValue>();
        public ClothingKeyValue[] clothingKeyValues;
    	
    	protected override bool conditionMetImpl
    	{
    		get 
    		{
                return IsWearingAllKeys();
    		}
    	}

        /// <summary>
        /// Counts matching entries and returns false early when a required key is missing. An
        /// unwanted key that is present is caught only by the final count; e.g. two entries with
        /// one such mismatch give 1 &lt; 2.
        /// </summary>
        private bool IsWearingAllKeys() {
            var totalWearingMatch = 0;
            var playerWear = ExplorableRoomLogic.instance.localPlayer.avatar.avatarConfig;
            
            foreach (var clothingValues in clothingKeyValues) {
                if (playerWear.Contains(clothingValues.targetClothingKey))
                {
                    if (clothingValues.isWearing) 
                    {
                        totalWearingMatch += 1;
                    }
                }
                else {
                    if (!clothingValues.isWearing) {
                        totalWearingMatch += 1;
                    }
                }            
                if (!playerWear.Contains(clothingValues.targetClothingKey) && clothingValues.isWearing)            
                    return false;            
            }
            // An empty array gives 0 >= 0, so the condition is met.
            return totalWearingMatch >= clothingKeyValues.Length;
        }
    }
}
