/*
 * Maps quest keys to scene objects whose names are QuestProps_ followed by the key, and maps such
 * objects back to keys. Lookups go by name, through GameObject.Find or a prefix search.
 * GetQuestRoom then makes sure each object found carries a QuestRoom component.
 * FindAllInCurrentScene builds a key-to-room map from every object the prefix search returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace QuestSystem
{
    public class QuestRoom : MonoBehaviour
    {
        private const string QuestRoomObjectNamePrefix = "QuestProps_";

        public bool isUnique;


        public string GetQuestKey()
        {
            return GetQuestKey(gameObject);
        }

        private static string GetQuestKey(UnityEngine.Object obj)
        {
            // The comparison is ordinal, so the prefix must match case exactly; a name without it
            // yields null instead of a key.
            if (!obj.name.StartsWith(QuestRoomObjectNamePrefix, StringComparison.Ordinal))
            {
                Debug.LogWarning("Name of quest room object " + obj.name + " in current scene does not start with \"" +
                                 QuestRoomObjectNamePrefix + '"');

                return null;
            }

            // Only the leading prefix is removed: an object named QuestProps_forest gives the key
            // forest.
            return obj.name.Remove(0, QuestRoomObjectNamePrefix.Length);
        }

        public static QuestRoom AddToScene(string questKey)
        {
            var go = new GameObject(QuestRoomObjectNamePrefix + questKey);

            var questRoom = go.AddComponent<QuestRoom>();

            return questRoom;
        }

        private static GameObject FindQuestRoomGO(string questKey)
        {
            // A null or empty key returns null without searching the scene.
            if (string.IsNullOrEmpty(questKey))
                return null;

            return GameObject.Find(QuestRoomObjectNamePrefix + questKey);
        }

        private static QuestRoom GetQuestRoom(UnityEngine.GameObject go)
        {
            if (!go)
                return null;

            var questRoom = go.GetComponent<QuestRoom>();

            if (!questRoom)
            {
                // When the component is missing, one is added with isUnique false, so any existing
                // object always yields a room.
                questRoom = go.AddComponent<QuestRoom>();
                questRoom.isUnique = false;

                Debug.LogWarning("Quest room object with quest key " + questRoom.GetQuestKey() +
                                 " in current scene has no QuestRoom component, added a default one");
            }

            return questRoom;
        }

        public static QuestRoom FindInCurrentScene(string questKey)
        {
            return GetQuestRoom(FindQuestRoomGO(questKey));
        }

        public static Dictionary<string, QuestRoom> FindAllInCurrentScene()
        {
            var questRoomObjs =
                GameObjectUtil.FindAllGameObjectsWithPrefix(QuestRoomObjectNamePrefix);

            var rooms = new Dictionary<string, QuestRoom>();

            foreach (var questRoomObj in questRoomObjs)
            {
                string questKey = GetQuestKey(questRoomObj);

                // A name equal to the bare prefix gives an empty key and is skipped. When two
                // objects give the same key, the later one in the search result replaces the
                // earlier.
                if (!string.IsNullOrEmpty(questKey))
                {
                    rooms[questKey] = GetQuestRoom(questRoomObj);
                }
            }

            return rooms;
        }
    }
}
