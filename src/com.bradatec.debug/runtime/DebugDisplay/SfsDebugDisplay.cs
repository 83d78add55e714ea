/*
 * Every frame, writes a SmartFox and room-transition status report to the attached label. It lists
 * the joined room count, the last joined room, the default room once quests are ready for a room
 * load, and a numbered list of joined rooms. It then shows the return and current explorable
 * rooms, plus the fog level when a fog controller exists.
 */
using Rooms;
using Sfs2X;
using Transition;
using UnityEngine;

namespace com.bradatec.debug
{
    [RequireComponent( typeof(UILabel) )]
    public class SfsDebugDisplay : MonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------
        #region Private

        private UILabel label;

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region MonoBehaviourMessages

        private void Awake()
        {
            label = GetComponent<UILabel>();
        }

        void Update()
        {
            var sfs = Singleton<GameCore>.Instance.SmartFox;
            if(sfs.IsJoining)
            {
                // skip updating because we trip an exception trying to get room lists in the process of connecting
                return;
            }

            var numJoinedRooms = "[NumJoined] " + sfs.JoinedRooms.Count + " room(s)";
            var lastJoinedRoom = sfs.LastJoinedRoom == null ? "none" : "[LastJoined] " + sfs.LastJoinedRoom.Name;
            // Shows "none" until QuestManager reports ReadyForRoomLoad.
            var desiredRoom = QuestSystem.QuestManager.Instance.ReadyForRoomLoad ? ("[DefaultRoom] " + Singleton<GameCore>.Instance.DefaultRoom) : "none";

            string joinedRooms = string.Empty;
            for(int i = 0; i < sfs.JoinedRooms.Count; ++i)
            {
                // Each entry ends with a newline, so the list is empty text when no rooms are
                // joined.
                joinedRooms += string.Format( "[{0}] {1}\n", i, sfs.JoinedRooms[i].Name );
            }

            // Formatted as room key, then @ and the spawn point key, then a colon and the spawn
            // position.
            var loadedRoom = "[CurrentRoom] " + (TransitionManager.CurrentExplorableData == null ? "none" : string.Format( "{0}@{1}:{2}",
                                                                                                                            TransitionManager.CurrentExplorableData.RoomKey,
                                                                                                                            TransitionManager.CurrentExplorableData.SpawnPointKey,
                                                                                                                            TransitionManager.CurrentExplorableData.SpawnPosition ));
            var returnRoom = "[ReturnRoom] " + (TransitionManager.ExplorableReturnData == null ? "none" : string.Format( "{0}@{1}:{2}",
                                                                                                                         TransitionManager.ExplorableReturnData.RoomKey,
                                                                                                                         TransitionManager.ExplorableReturnData.SpawnPointKey,
                                                                                                                         TransitionManager.ExplorableReturnData.SpawnPosition ));
            var controller = ExplorableRoomLogic.instance && ExplorableRoomLogic.instance.fogController ? ExplorableRoomLogic.instance.fogController : null;
            // Left null when there is no fog controller; string.Format renders null as empty text,
            // so the report simply ends after the current room.
            var fogInfo    = controller ? string.Format( "\n\n[FogLevel] {0:F2} (isGlobal={1})", controller.fogLevel, controller.IsGlobalFog( false ) ) : null;

            // The return room is printed before the current room.
            label.text = string.Format( "{0}\n{1}\n{2}\n{3}\n\n{4}\n{5}{6}", 
                                        numJoinedRooms, 
                                        lastJoinedRoom, 
                                        desiredRoom, 
                                        joinedRooms, 
                                        returnRoom,
                                        loadedRoom, 
                                        fogInfo );
        }

        #endregion
    }
}
