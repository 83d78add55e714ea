/*
 * Met when the nearest PropStateMachine, found from this object upward, is currently in the state
 * named StateName, compared by name.
 */
using UnityEngine;

namespace InteractionSystem.Conditions
{
    public class ConditionState : Condition {

        public string StateName;

        private PropStateMachine stateMachine
        {
            get { return NGUITools.FindInParents<PropStateMachine>( this.gameObject ); }
        }

    	protected override bool conditionMetImpl
        {
    		get { return stateMachine.CurrentState.StateName == StateName;  }
    	}
    }
}
