/*
 * Handles a lost battle. It logs the loss as an analytics event with the player count, the round
 * count and counts by profession. It then records a GA event and activity tracking. The mob prop
 * update and the on-complete commands run inside a "BattleLose" user transaction. After chat is
 * disabled and a one-second pause, the lose panel is shown. The state waits until the UI stack
 * empties before moving to LeavingBattleState.
 */
using System.Collections;
using effect;
using UnityEngine;

namespace Battle
{
    public class ShowingLoseBattleState : BaseBattleLogicState
    {
        private bool isShowingUi;
        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            const string eventKey = "BattleLose";
            //log event
            Plist logBattleData = new Plist();
            logBattleData.Add("key", context.MobData.TypeKey);
            logBattleData.Add("players", context.CombatantManager.NumPlayers);
            // The current round id is logged as the number of turns the battle lasted.
            logBattleData.Add("duration_in_turns", context.RoundState.CurrentRoundId);
            logBattleData.Add("no_profession", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.None));
            logBattleData.Add("soldier", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.None));
            logBattleData.Add("medic", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Medic));
            logBattleData.Add("mechanic", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Mechanic));
            logBattleData.Add("scholar", context.CombatantManager.NumberOfPlayersWithProfession(StatsManager.Profession.Scholar));
            Tracking.Log.TrackEvent(eventKey, logBattleData);
            var playerCountString = context.CombatantManager.NumPlayers + "Player";

            Tracking.Log.TrackGA($"Battle:Lose:{context.MobData.TypeKey}:{playerCountString}");
            Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.BattleLose);

            // Start and End bracket the prop update and the completion commands, and End runs only
            // after the commands coroutine has finished.
            Requests.RequestManager.Instance.UserTransactionStack.Start(context.SmartFox, "BattleLose");
            context.MobData.UpdateProp(false);
            // The commands run on GameCore, and this state waits for them to finish.
            yield return Singleton<GameCore>.Instance.StartCoroutine(context.TryRunOnCompleteCommands());
            Requests.RequestManager.Instance.UserTransactionStack.End("BattleLose");

            context.UiPanel.EnableChat( false, true );

            yield return new WaitForSeconds(1.0f);

            // Leaving is held back until the lose panel has been dismissed.
            yield return context.MonoBehaviour.StartCoroutine( ShowLoseUiCoroutine() );
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            return new LeavingBattleState();
        }

        private IEnumerator ShowLoseUiCoroutine()
        {
            // Cleared by the ExecuteWhenStackIsEmpty callback once every panel, the lose panel
            // included, has closed.
            isShowingUi = true;

            UIGamePanelManager.Instance.HideHUD();
            UIGamePanelManager.Instance.Show<UIBattleLosePanel>(true);
            UIGamePanelManager.Instance.ExecuteWhenStackIsEmpty(() =>
            {
                isShowingUi = false;
            });

            while(isShowingUi)
            {
                yield return null;
            }
        }
    }
}
