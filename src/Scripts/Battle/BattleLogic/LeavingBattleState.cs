/*
 * Ends a battle by leaving the room and logging how long the session lasted. The destination
 * depends on the win state. A win returns to the previous explorable room at the stored position.
 * A pending or lost battle transitions to the return room and spawns at a point key.
 */
using System.Collections;
using Sfs2X.Entities;
using Tracking;
using UnityEngine;

namespace Battle
{
    public class LeavingBattleState : BaseBattleLogicState
    {
        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            // The room transition waits one frame before starting.
            yield return null;
            LeaveRoom( context );

            // The duration is measured from the StartTime recorded when joining finished.
            var durationInSeconds = Time.realtimeSinceStartup - context.StartTime;
            string players = context.CombatantManager.NumPlayers + "Player";
            // Example key: "Battle:SessionDuration:<mob type key>:2Player".
            Log.TrackGA($"Battle:SessionDuration:{context.MobData.TypeKey}:{players}",durationInSeconds);
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            // There is no state after this one.
            return null;
        }

        private static void LeaveRoom(BattleLogicContext context)
        {
            switch(context.RoundState.WinState)
            {
                case RoundState.WinStateType.HasWon:
                    Transition.TransitionManager.ExplorableReturnData.Mode = Transition.ExplorableRoomTransitionData.SpawnMode.Position;
                    Transition.TransitionManager.ReturnToPreviousExplorableRoom();
                    break;
                case RoundState.WinStateType.Pending:
                case RoundState.WinStateType.HasLost:
                    Transition.TransitionManager.ExplorableReturnData.Mode = Transition.ExplorableRoomTransitionData.SpawnMode.PointKey;
                    Singleton<GameCore>.Instance.BeginRoomTransition(TransitionRoomMode.GoToReturnRoom);
                    break;
                default:
                    // Any win state not listed above throws instead of leaving the player in the
                    // battle room.
                    throw new System.NotSupportedException();
            }
        }
    }
}
