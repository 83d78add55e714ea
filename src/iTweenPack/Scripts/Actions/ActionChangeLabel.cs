/*
 * Sets the UILabel on Target to Text when the action runs; the label is fetched from Target on
 * each access.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    public class ActionChangeLabel : Action
    {
        public string Text;
        public GameObject Target;
        UILabel label { get { return Target.GetComponent<UILabel>(); } }

        protected override void DoActionImpl(InteractionContext context)
        {
            label.text = Text;
        }
    }
}
