/*
 * Static helpers map room keys to display names, spawn regions and battle respawn rooms, and an
 * instance property works out the player's current region from quest globals. Display names are
 * read once from the SmartFox room variable "name" and cached. UpdatePlayersRoom writes
 * "lastRegion" for every room except Login and battle rooms, and also writes "region" for rooms on
 * the aetherstep list. CurrentRegionKey reads these back in order: the last region (mapped to its
 * respawn room if it is a battle room), then the region, then a default.
 */
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using System;
using System.Collections.Generic;
using UnityEngine;
using QuestSystem;

namespace Map
{
    // Handles various functions related to Regions and how they relate to the surrounding rooms.
    public class RegionController : MonoBehaviour
    {
        private const string CurrentRegionGlobalKey = "region";
        private const string CurrentLastRegionGlobalKey = "lastRegion";


        /// <summary>
        /// Static, so all instances share it for the life of the process; it is filled only by
        /// InitRoomnames.
        /// </summary>
        private static Dictionary<string, string> RoomReadableNamesByKey = new Dictionary<string, string>();
        /// <summary>
        /// Set after the first fill, so GetRoomName does not reload; rooms added later are not
        /// picked up.
        /// </summary>
        private static bool roomsInitalized = false;


        public static void InitRoomnames()
        {
            List<Room> rooms = Singleton<GameCore>.Instance.SmartFox.RoomList;

            Debug.Log("[RegionController] Initialising " + rooms.Count + " rooms");
            // Build a dictionary for use when displaying the travel locations on the map 
            foreach (Room room in rooms)
            {
                if (room.GetVariable("name") != null)
                {
                    // If a room name appears twice, the first display name is kept.
                    if (!RoomReadableNamesByKey.ContainsKey(room.Name))
                    {
                        RoomReadableNamesByKey.Add(room.Name, room.GetVariable("name").Value.ToString());
                    }
                }
            }

            // Set even when the room list is empty, so no later retry happens.
            roomsInitalized = true;
        }
        
        public static void UpdatePlayersRoom(string roomKey)
        {
            // Login and battle rooms leave both globals as they were.
            if (roomKey == "Login")
            {
                return;
            }

            if (IsBattleRoom(roomKey))
            {
                return;
            }

            Dictionary<string, string> updates = new Dictionary<string, string>();

            // Some pre-defined locations will be used for spawn points / respawn positions
            if (HasAetherstep(roomKey))
            {
                Debug.Log("[RegionController] Updating globalvar spawn location -> " + roomKey);
                updates.Add(CurrentRegionGlobalKey, roomKey);
            }

            Debug.Log("[RegionController] Updating globalvar lastroom location -> " + roomKey);
            updates.Add(CurrentLastRegionGlobalKey, roomKey);

            // Both keys go to the server in one update.
            QuestManager.Instance.UpdateGlobal(updates);
        }

        public static bool IsBattleRoom(string roomKey)
        {
            if (string.IsNullOrEmpty(roomKey))
            {
                return false;
            }

            // Ordinal and case-sensitive: "NML_Beach_Battle" matches, "nml_beach_battle" does not.
            return roomKey.EndsWith("_Battle", StringComparison.Ordinal);
        }

        public static string DefaultRegionKey()
        {
            // Tutorial mode always starts at the beach engine.
            if (Singleton<GameCore>.Instance.IsInTutorialRoomMode)
            {
                return "NML_BeachEngine";
            }

            return "NML_Workshop";
        }
        
        /// <summary>
        /// Every room that GetBattleRespawnRoomKey returns is on this list, so a respawn target can
        /// also be stored as the "region" global.
        /// </summary>
        private static bool HasAetherstep(string roomKey)
        {
            switch (roomKey)
            {
                case "NML_BeachEngine":
                case "NML_Isle":
                case "NML_Workshop":
                case "FL_TopDeck":
                case "SM_SlurrySouth":
                case "SM_SlurryCamp":
                case "RA_CopperPetal":
                    return true;
            }
            return false;
        }

        public static string GetBattleRespawnRoomKey(string battleRoomKey)
        {
            if (Singleton<GameCore>.Instance.IsInTutorialRoomMode)
            {
                return "NML_BeachEngine";
            }

            // Battle rooms not listed here return null, which makes CurrentRegionKey fall back to
            // the "region" global.
            switch (battleRoomKey)
            {
                case "NML_Beach_Battle":
                case "NML_CrashSite_Battle":
                case "NML_Town_Battle":
                case "NML_Junkyard_Battle":
                case "NML_UrchinsGrotto_Battle":
                case "NML_MQ08UrchinsGrotto_Battle":
                case "TOM_Watch_Battle":
                case "TOM_Pathway_Battle":
                case "NML_BusinessDistrict_Battle":
                    return "NML_Workshop";

                case "NML_Isle_Battle":
                case "NML_IsleTunnels_Battle":
                case "NML_IsleBoiler_Battle":
                    return "NML_Isle";

                case "FL_BelowDeck_Battle":
                    return "FL_TopDeck";

                case "SM_Slurry_Battle":
                    return "SM_SlurrySouth";

                case "SM_SlurryCamp_Battle":
                    return "SM_SlurryCamp";

                default:
                    return null;
            }
        }

        public static string GetRoomName(string roomKey)
        {
            string name = string.Empty;
            if (!roomsInitalized) InitRoomnames();
            // roomKey must not be null, because Dictionary.TryGetValue throws on a null key.
            if (RoomReadableNamesByKey.TryGetValue(roomKey, out name))
            {
                return name;
            }

            // If the lookup doesn't find a name, return Unknown
            return "Unknown";
        }

        public string CurrentRegionKey
        {
            get
            {
                string lastSpawnedRegion = null;
                QuestManager.Instance.userQuestGlobals.TryGetValue(CurrentLastRegionGlobalKey, out lastSpawnedRegion);

                // Example: "SM_Slurry_Battle" becomes "SM_SlurrySouth". An unlisted key such as
                // "XY_Battle" becomes null and falls through to the next lookup.
                if (IsBattleRoom(lastSpawnedRegion))
                {
                    lastSpawnedRegion = GetBattleRespawnRoomKey(lastSpawnedRegion);
                }

                if (string.IsNullOrEmpty(lastSpawnedRegion))
                {
                    QuestManager.Instance.userQuestGlobals.TryGetValue(CurrentRegionGlobalKey, out lastSpawnedRegion);
                }

                if (string.IsNullOrEmpty(lastSpawnedRegion))
                {
                    // Reached when neither global holds a usable key; gives "NML_BeachEngine" in
                    // tutorial mode, else "NML_Workshop".
                    lastSpawnedRegion = RegionController.DefaultRegionKey();
                }

                return lastSpawnedRegion;
            }
        }
    }
}
