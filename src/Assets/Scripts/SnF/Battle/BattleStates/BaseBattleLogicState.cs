/*
 * Base for the battle's logic states, each declaring an UpdateCoroutine to run against the shared
 * BattleLogicContext and a GetNextState that picks the state to follow. The capability flags
 * default to IsReady true and every other flag false. The event hooks default to doing nothing, so
 * subclasses override only what they handle.
 */
using System.Collections;

namespace Battle
{
    public abstract class BaseBattleLogicState
    {
        public virtual bool IsReady
        {
            get
            {
                return true;
            }
        }

        public virtual bool CanScaleEnemyHealth
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanShowPlayerEnterOrExit
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanShowHelpSignal
        {
            get
            {
                return false;
            }
        }

        public virtual bool EndedWithNoNetwork
        {
            get
            {
                return false;
            }
        }

        public abstract IEnumerator UpdateCoroutine(BattleLogicContext context);

        public abstract BaseBattleLogicState GetNextState(BattleLogicContext context);

        public virtual void OnMoveSelected(BattleLogicContext context, BaseMoveDefn move, Item.ItemDefn item, CombatantViewController target) { }

        public virtual void OnReceivedPcMoveResults(BattleLogicContext context, Sfs2X.Entities.User user, Sfs2X.Entities.Data.ISFSObject result) { }

        public virtual void OnReceivedEndRoundResults() { }

        public virtual void OnAetherHeal(BattleLogicContext context) { }
    }
}
