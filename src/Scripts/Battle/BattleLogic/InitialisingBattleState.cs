/*
 * Opens the battle by logging the mob key and waiting while initialisation is flagged as in
 * progress. On failure it reports OnLoaded(false) and moves to ErrorBattleState. Otherwise it
 * hands over to JoiningBattleState. IsReady stays false throughout.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
    public class InitialisingBattleState : BaseBattleLogicState
    {
        private bool isOk;
        private bool isInitialising;
        /// <summary>
        /// The battle does not count as ready while it is still being set up.
        /// </summary>
        public override bool IsReady { get { return false; } }

        public InitialisingBattleState(BattleLogicContext context)
        {
            this.isInitialising = false;
            this.isOk = true;
            Debug.Log("[BATTLE] Initialiasing battle with mob \"" + context.MobData.Key + "\"");
        }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            while (this.isInitialising)
            {
                yield return null;
            }

            if(!this.isOk)
            {
                // OnLoaded(false) reports the failure to the context. GetNextState then picks the
                // error state from the same flag.
                context.OnLoaded(false);
                Debug.LogError("[BATTLE] Server could not initialise battle with mob \"" + context.MobData.Key + "\"");
                yield break;
            }
            Debug.Log("[BATTLE] Server initialised battle with mob \"" + context.MobData.Key + "\"");
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            if(!this.isOk)
            {
                return new ErrorBattleState();
            }
            return new JoiningBattleState();
        }
    }
}
