/*
 * Runs the NPC phase that closes a round and then picks the next battle state. Ally NPCs act
 * first, but only when there are any. Enemy NPCs act after them. Each phase waits, one frame at a
 * time, until no combatant is still taking its turn, so the enemy phase never overlaps the ally
 * phase. When the coroutine ends, GetNextState syncs the round state and branches on its win
 * state.
 */
using System.Collections;

namespace Battle
{
    public class EndingRoundState : BaseBattleLogicState
    {
        public override bool CanShowHelpSignal { get { return true; } }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            // The ally phase and its message are skipped entirely when the battle has no ally
            // NPCs.
            if(context.CombatantManager.NumAllyNpcs > 0)
            {
                UIGamePanelManager.Instance.TheHUD.ShowFeedback("Waiting for Aethasians to move...");
                context.PlayOutNpcTurns(BattleLogicContext.NpcFilter.AlliesOnly);
                // Polling once per frame keeps the enemy phase from starting while ally turn
                // animations are still playing.
                while(WaitingForCombatants(context))
                {
                    yield return null;
                }
            }

            UIGamePanelManager.Instance.TheHUD.ShowFeedback("Enemies preparing to attack! Take cover!");
            context.PlayOutNpcTurns(BattleLogicContext.NpcFilter.EnemiesOnly);
            while(WaitingForCombatants(context))
            {
                yield return null;
            }
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            // Passing null clears the feedback text left by the two NPC phases.
            UIGamePanelManager.Instance.TheHUD.ShowFeedback(null);
            // The round state is synced first, so WinState reflects the outcome of the NPC turns
            // that were just played.
            context.SyncRoundState();

            switch(context.RoundState.WinState)
            {
                case RoundState.WinStateType.Pending:
                    return new InRoundState();
                case RoundState.WinStateType.HasWon:
                    return new ShowingWinBattleState();
                case RoundState.WinStateType.HasLost:
                    return new ShowingLoseBattleState();
                default:
                    // Any WinState value not listed above throws rather than leaving the state
                    // machine without a next state.
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// True while at least one combatant is still playing out a turn. Both NPC phases use it as
        /// their wait condition.
        /// </summary>
        private static bool WaitingForCombatants(BattleLogicContext context)
        {
            return context.CombatantManager.NumCombatantsTakingTurn > 0;
        }
    }
}
