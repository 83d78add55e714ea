/*
 * Base condition component: ConditionMet returns the subclass result, or its negation when IsTrue
 * is false; unoverridden conditions yield true.
 */
using UnityEngine;

namespace InteractionSystem.Conditions
{
    public class Condition : MonoBehaviour
    {
        public bool IsTrue = true;

        public bool ConditionMet
        {
            get { return IsTrue ? conditionMetImpl : !conditionMetImpl; }
        }

        protected virtual bool conditionMetImpl
        {
            get { return true; }
        }
    }
}
