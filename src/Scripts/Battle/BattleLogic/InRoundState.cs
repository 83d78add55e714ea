/*
 * Drives one round for the local player, from showing the timer to waiting for the server's
 * end-of-round results. The coroutine shows the timer and waits for OnMoveSelected to supply a
 * move, or for the timer to supply an empty one. For spinner moves it also waits for the spinner
 * result, then sends the move. It is coordinated with timer, spinner and server callbacks through
 * shared boolean flags. OnReceivedEndRoundResults sets hasFinishedRound, which ends every wait
 * loop. A network check decides EndedWithNoNetwork once the round overruns its time by five
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Requests;
using Sfs2X.Entities;
using UnityEngine;
using Sfs2X.Entities.Data;
using Tracking;

namespace Battle
{
    public class InRoundState : BaseBattleLogicState
    {
        /// <summary>
        /// Set only by a complete OnMoveSelected call. ShowSpinner reads it to decide whether a
        /// spinner is needed.
        /// </summary>
        private BaseMoveDefn chosenMove;
        /// <summary>
        /// The request that SendMove sends. Three places replace it with an empty move whose target
        /// is -1: the timer, a can't-move player and an incomplete selection.
        /// </summary>
        private BattleMoveRequestData moveData;
        /// <summary>
        /// Releases the wait for a move choice. It is set by a valid selection or by the timer.
        /// </summary>
        private bool hasChosenMove;
        /// <summary>
        /// Set when the server's end-of-round results arrive. It makes every wait loop in this
        /// state exit.
        /// </summary>
        private bool hasFinishedRound;
        private bool hasNoNetwork;
        /// <summary>
        /// Starts true and is cleared by the spinner's hide callback or by the timer. For
        /// non-spinner moves its wait loop is never entered.
        /// </summary>
        private bool waitingForAction;

        /// <summary>
        /// Cleared once the spinner closes, so CanScaleEnemyHealth reports false after a spinner
        /// result.
        /// </summary>
        private bool canScaleEnemyHealth = true;

        /// <summary>
        /// Set by the timer so that a timed-out empty move does not get an action type written into
        /// it.
        /// </summary>
        private bool timeUp;

        public InRoundState()
        {
            hasFinishedRound = false;
            hasNoNetwork = false;
            waitingForAction = true;
            timeUp = false;
        }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            context.SetUserBattleState("inRound");
            context.SyncCombatants();
            yield return new WaitForSeconds(1.0f);

            MakeNpcsSpeak(context);
            context.UiPanel.EnableHelpUi(true);
            // This is the server's round end time minus the game core's current time, so it can be
            // negative if the round is already over.
            float secondsLeftInRound = (float)(context.RoundState.RoundEndTime - Singleton<GameCore>.Instance.CurrentTime).TotalSeconds;
            if (context.UiPanel != null)
            {
                context.UiPanel.ShowTimerUi(secondsLeftInRound, () =>
                    {
                    // On expiry, if no move has been chosen or the spinner is still open, the
                    // timer swaps in an empty move. It also releases both wait loops.
                    if (!hasChosenMove || waitingForAction)
                    {
                        moveData =
                            new BattleMoveRequestData(context.RoundState.CurrentRoundId, -1, null, string.Empty);
                        hasChosenMove = true;
                                waitingForAction = false;
                                timeUp = true;
                    }
                });
            }

            // The local combatant may not be spawned yet. Everything below needs it.
            while (context.CombatantManager.Me == null)
            {
                yield return null;
            }

            if (context.CombatantManager.Me != null && context.CombatantManager.Me.CanMove())
            {
                ShowMoveUi(true);
                Singleton<BattleRoomLogic>.Instance.StateChange("TurnStart");

                while (!hasChosenMove)
                {
                    // If the server ends the round first, the coroutine stops without sending a
                    // move.
                    if (hasFinishedRound) yield break;
                    yield return null;
                }

                context.UiPanel.HideChatPanel();
                string actionType = null;
                // ShowSpinner returns false for moves that are not spinner moves, and then
                // actionType stays null. For spinner moves, the hide callback records the landed
                // action type and releases the wait below.
                if (ShowSpinner(context, (aT) => { waitingForAction = false;
                    actionType = aT;
                    canScaleEnemyHealth = false;
                    Singleton<BattleRoomLogic>.Instance.StateChange("SpinnerClose");    
                } ))
                {
                    Singleton<BattleRoomLogic>.Instance.StateChange("SpinnerShow");
                    while (waitingForAction)
                    {
                        if (hasFinishedRound) yield break;
                        yield return null;
                    }
                }

                context.UiPanel.HideTimerUi();
                // After a timeout the empty move keeps its empty action instead of taking the
                // spinner's action type.
                if(!timeUp)
                    moveData.SetActionType(actionType);

                string combatantName;
                // The lookup fails for target -1 (an empty move), so the tracking event then
                // records the target as "Null".
                if( !context.CombatantManager.TryFindNpcKey( moveData.TargetCombatantId, out combatantName ) )
                {
                    combatantName = "Null";
                }

                Log.TrackGA(string.Format("Battle:Move:{0}:{1}:{2}", moveData.WeaponKey, moveData.MoveKey, moveData.ActionType));
                Log.TrackGA(string.Format("Battle:MoveTarget:{0}:{1}:{2}", moveData.WeaponKey, moveData.MoveKey, combatantName));
                // The server's reply starts OnMoveProcessed, which waits for animations before
                // syncing NPCs.
                SendMove( context );
            }
            else
            {
                if(context.CombatantManager.Me == null)
                {
                    Debug.LogError("[BATTLE.INROUNDSTATE] I don't exist");
                }

                // A player who cannot move still sends an empty move for the current round id.
                moveData =
                    new BattleMoveRequestData(context.RoundState.CurrentRoundId, -1, null, string.Empty);
                SendMove(context);
            }

            // Recomputed because time has passed while the player chose, so the finish timeout is
            // measured from now.
            secondsLeftInRound = (float)(context.RoundState.RoundEndTime - Singleton<GameCore>.Instance.CurrentTime).TotalSeconds;
            yield return context.MonoBehaviour.StartCoroutine( FinishTurnCoroutine(secondsLeftInRound) );
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            // Tears down the timer, help, move bar and spinner UI, because the round may have
            // ended while any of them was still open.
            context.UiPanel.HideTimerUi();
            context.UiPanel.EnableHelpUi(false);
            ShowMoveUi(false);
            HideSpinner(context);
            return new EndingRoundState();
        }

        /// <summary>
        /// Records the player's choice and releases the wait in UpdateCoroutine. If any argument is
        /// null it builds an empty move but leaves hasChosenMove unset, so the coroutine keeps
        /// waiting for another choice or for the timer.
        /// </summary>
        public override void OnMoveSelected(BattleLogicContext context, BaseMoveDefn move, Item.ItemDefn item, CombatantViewController target)
        {
            base.OnMoveSelected(context, move, item, target);
            if(move == null || item == null || target == null)
            {
                moveData = new BattleMoveRequestData(context.RoundState.CurrentRoundId, -1, null, null);
                return;
            }

            var playerCombatant = context.CombatantManager.Me;
            if(playerCombatant)
            {
                Singleton<BattleRoomLogic>.Instance.StateChange("PlayerAttacks");
                // Only the held-weapon visual depends on the combatant existing. The move itself
                // is recorded either way.
                playerCombatant.UpdatePcHeldWeaponByItem(item);
            }

            moveData = new BattleMoveRequestData(context.RoundState.CurrentRoundId, target.Id, move, item.key);
            chosenMove = move;
            hasChosenMove = true;
        }

        public override void OnReceivedPcMoveResults(BattleLogicContext context, User user, ISFSObject result)
        {
            base.OnReceivedPcMoveResults(context, user, result);
            // Animates the turn the server reported for that user.
            context.PlayOutUserTurn(user, result);
        }

        public override void OnReceivedEndRoundResults()
        {
            Debug.Log("[BATTLE] Received end of round results");
            base.OnReceivedEndRoundResults();
            hasFinishedRound = true;
        }

        public override void OnAetherHeal(BattleLogicContext context)
        {
            base.OnAetherHeal(context);
            // Resyncs combatants on an aether heal while the round is still running.
            context.SyncForAetherHeal();
        }

        /// <summary>
        /// Waits until no combatant is mid-turn, so NPC health is synced after the hit animations
        /// instead of jumping ahead of them. It then marks the user's battle state "done".
        /// </summary>
        private IEnumerator OnMoveProcessed(BattleLogicContext context)
        {
            while(context.CombatantManager.NumCombatantsTakingTurn > 0)
            {
                yield return null;
            }

            Debug.Log("Update npc health after animation");
            context.SyncNpcs(BaseCombatantState.UpdateType.All);

            context.SetUserBattleState("done");
        }

        private static void MakeNpcsSpeak(BattleLogicContext context)
        {
            // Each NPC speaks the line its state gives for the current round id. NPCs without a
            // view controller are skipped.
            context.CombatantManager.ForEachNpcState(s =>
            {
                var speech = s.GetSpeech(context.RoundState.CurrentRoundId);
                CombatantViewController controller;
                if(context.CombatantManager.TryFindController( s, out controller))
                {
                    controller.Speak(speech, true, DialogOptions.Originator.npc);
                }
            });
        }

        /// <summary>
        /// Builds and shows the spinner for a chosen spinner move. It starts from the move's base
        /// data and multiplies its speed by the mob's spinner multiplier. Each active status effect
        /// may then replace the data, the accuracy stat is applied through IncreaseMissChance, and
        /// the critical stat through IncreaseSpecialChance with normal share taken first. Returns
        /// false without showing anything when there is no move or the move is not a
        /// SpinnerMoveDefn.
        /// </summary>
        private bool ShowSpinner(BattleLogicContext context, System.Action<string> onHide)
        {
            if(this.moveData == null || this.chosenMove == null) return false;

            var spinnerMove = this.chosenMove as SpinnerMoveDefn;
            if(spinnerMove == null) return false;

            var spinnerData = spinnerMove.ToSpinnerData();
            spinnerData.MultiplySpinnerSpeed(context.RoundState.MobSpinnerMultiplier);

            foreach(var effect in context.CombatantManager.MyState.ActiveStatusEffects)
            {
                spinnerData = effect.OnPreProcessSpinner(spinnerData);
            }

            spinnerData.IncreaseMissChance(StatsManager.Instance.GetStatRelativeModifier(StatsManager.Stat.Accuracy));

            spinnerData.IncreaseSpecialChance(StatsManager.Instance.GetStatRelativeModifier(StatsManager.Stat.Critical),false);

            // The inventory bar is hidden so that a second move cannot be picked while the spinner
            // is up.
            ShowMoveUi(false);
            context.UiPanel.Spinner.Show(spinnerData, onHide);
            return true;
        }

        private void HideSpinner(BattleLogicContext context)
        {
            context.UiPanel.Spinner.Hide();
        }

        /// <summary>
        /// Sets both the inventory override and the HUD element, so the bar's visibility matches
        /// the requested state.
        /// </summary>
        private static void ShowMoveUi(bool show)
        {
            if(show)
            {
                UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride( false );
                UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);
            }
            else
            {
                UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride( true );
                UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar);
            }
        }

        private void SendMove(BattleLogicContext context)
        {
            TAExtensionRequestUtility.SelectBattleMove(
                context.SmartFox,
                (results) => context.MonoBehaviour.StartCoroutine(this.OnMoveProcessed(context)),
                context.BattleRoom, moveData);
            Tracking.Log.TrackInfo("Battle", "Sent battle move { " + moveData + " }, waiting for results");
        }

        private IEnumerator FinishTurnCoroutine(float secondsLeftInRound)
        {
            UIGamePanelManager.Instance.TheHUD.ShowFeedback("Waiting for players to finish...");
            // The round's remaining time plus a five-second grace period. For example, 12 seconds
            // left gives a deadline 17 seconds from now in real time.
            float timeoutTime = Time.realtimeSinceStartup + secondsLeftInRound + 5f;

            while(hasFinishedRound == false)
            {
                while(Time.realtimeSinceStartup < timeoutTime)
                {
                    if(hasFinishedRound)
                    {
                        yield break;
                    }
                    yield return null;
                }

                // check if we moved network
                bool? hasNetwork = null;
                // Past the deadline with no results, the network is checked. If the network is up
                // the outer loop repeats, and because the deadline has already passed it goes
                // straight to another check until the results arrive.
                Singleton<GameCore>.Instance.CheckNetworkStatus((r) => {hasNetwork = r ;});
                while(!hasNetwork.HasValue)
                {
                    yield return null;
                }

                if(hasNetwork.Value == false)
                {
                    // EndedWithNoNetwork exposes this flag, and the loop stops waiting for
                    // results.
                    hasNoNetwork = true;
                    break;
                }
            }
        }

        public override bool CanScaleEnemyHealth
        {
            get
            {
                return this.canScaleEnemyHealth;
            }
        }

        public override bool CanShowPlayerEnterOrExit { get { return true; } }
        public override bool CanShowHelpSignal { get { return true; } }
        public override bool EndedWithNoNetwork { get { return hasNoNetwork; } }
    }
}
