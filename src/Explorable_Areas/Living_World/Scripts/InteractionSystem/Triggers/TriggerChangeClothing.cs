/*
 * Runs the actions after a wardrobe change. With IsTrue set, they run when the local player's
 * outfit matches every entry in clothingKeyValues; with IsTrue cleared, they run when at least one
 * entry fails to match. The handler is attached to the static wardrobe event in Start and detached
 * in OnDestroy, and objects that are not active ignore the event.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerChangeClothing : Trigger
    {
        public bool IsTrue = true;
        bool started;


        [Serializable]
        public class ClothingKeyValue
        {
            public string targetClothingKey;
            public bool isWearing;
            public ClothingKeyValue()
            {
                
            }
        }

        [SerializeField, HideInInspector]
        public List<ClothingKeyValue> isWearingStates = new List<ClothingKeyValue>();
        public ClothingKeyValue[] clothingKeyValues;

        void Start()
        {
            WardrobeManagerPanel.onClothingChanged += ClothingChanged;
        }

        public void ClothingChanged(AvatarConfig.EquipableSlots slot,Item.UserItem item)
        {
            if(!gameObject.activeInHierarchy)
                return;
            if (IsWearingAllKeys() && IsTrue)
                TriggerActions();
            if(!IsWearingAllKeys() && !IsTrue)
                TriggerActions();

        }

        private bool IsWearingAllKeys()
        {
            int wearingCount = 0;
            string playerAvatarConfig = ExplorableRoomLogic.instance.localPlayer.avatar.avatarConfig;
            // An entry matches when its key is found in the avatar config string and isWearing is
            // true, or when the key is absent and isWearing is false. The check is a substring
            // search.
            foreach (var item in clothingKeyValues)
            {
                if (playerAvatarConfig.Contains(item.targetClothingKey) && item.isWearing)
                    wearingCount++;
                
                if (!playerAvatarConfig.Contains(item.targetClothingKey) && !item.isWearing)
                    wearingCount++;
            }

            // Every entry must match; an empty array gives 0 >= 0 and so counts as matching.
            return wearingCount >= clothingKeyValues.Length;
        }

        private void OnDestroy()
        {
            WardrobeManagerPanel.onClothingChanged -= ClothingChanged;
        }
    }
}
