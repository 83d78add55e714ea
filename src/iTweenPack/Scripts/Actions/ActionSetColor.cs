/*
 * Sets alpha on Target's UIWidget, and sets color first when SetColor is on, so alpha is applied
 * after the color.
 */
using UnityEngine;
using CinemaDirector;

namespace InteractionSystem.Actions
{
    public class ActionSetColor : Action
    {
        public GameObject Target;

        [Range(0,1)]
        public float alpha = 1f;
        public Color color = Color.white;
        public bool SetColor = false;

        public UIWidget widget { get { return Target.GetComponent<UIWidget>(); } }
        protected override void DoActionImpl(InteractionContext context)
        {
            if(SetColor)
                widget.color = color;

            widget.alpha = alpha;
        }
        

	}
}
