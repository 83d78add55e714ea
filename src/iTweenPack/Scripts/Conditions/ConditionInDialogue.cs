/*
 * Met when UIGamePanelManager reports the NPC keyed by npcKey as in a dialog, passing true for
 * both flags.
 */
using UnityEngine;

namespace InteractionSystem.Conditions
{
    public class ConditionInDialogue : Condition {        
        public string npcKey = "";

        protected override bool conditionMetImpl
        {
            get 
            {
                return UIGamePanelManager.Instance.IsNpcInDialog( npcKey, true, true);           }
        }
    }
}
