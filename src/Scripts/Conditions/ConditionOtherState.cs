/*
 * Checks whether another prop is in the state named stateName, by asking the condition manager
 * with a path built as room name, a dot, then prop name.
 */
using UnityEngine;
using System.Text;

namespace InteractionSystem.Conditions
{
    public class ConditionOtherState : Condition {

        public  string roomName;
        public  string propName;
        public  string stateName;

        private PropStateMachine stateMachine
        {
            get { return NGUITools.FindInParents<PropStateMachine>(this.gameObject); }
        }

        protected override bool conditionMetImpl
        {
            get { 
                return ConditionManager.Instance.IsPropInState(ConstructPropPath(), stateName );
            }
        }

        private string ConstructPropPath() 
        {
            // An empty roomName is overwritten with the current room's config key, so later checks
            // keep that room.
            if (roomName == "") {
                roomName = ExplorableRoomLogic.instance.RoomConfigKey;
            }

            StringBuilder sb = new StringBuilder();
            // E.g. roomName "" in a room keyed "Cave" with propName "Door" gives "Cave.Door".
            sb.Append(roomName).Append(".").Append(propName);
            string result = sb.ToString();
            Debug.Log("******* " + result);
            return result;
        }
    }
}
