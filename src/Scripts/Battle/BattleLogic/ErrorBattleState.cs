/*
 * Tells the player that the battle could not be entered, then sends them out of it. It builds the
 * battle UI and waits until the game core reports Ready. It then shows a notification panel and
 * waits for that panel's callback before handing over to LeavingBattleState.
 */
using System.Collections;

namespace Battle
{
    public class ErrorBattleState : BaseBattleLogicState
    {
        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            // Yielding on the started coroutine makes sure the UI exists before the notification
            // panel is requested.
            yield return context.MonoBehaviour.StartCoroutine(context.CreateUICoroutine());

            // The notification's completion callback sets this captured flag, which releases the
            // wait loop below.
            var hasFinished = false;
            while(Singleton<GameCore>.Instance.Status != GameStatus.Ready)
            {
                yield return null;
            }

            var message = AetherlightMessage.UnenterableBattle;
            UnityEngine.Debug.LogError("[" + this.GetType().Name + "] Showing message: " + message.ToMessage());
            UIGamePanelManager.Instance.Show<GenericNotificationPanel>(false).Populate(message, () => { hasFinished = true; });
            while(!hasFinished)
            {
                yield return null;
            }
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            // Whether or not the battle was entered, the player is always routed out through the
            // leaving state.
            return new LeavingBattleState();
        }
    }
}
