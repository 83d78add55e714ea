/*
 * Handles GUI press messages. Without Hold, it fires once when the press direction equals IsDown;
 * with Hold set, it fires every frame while the press is held.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerGUIPress : Trigger
    {
        public bool IsDown;
        public bool Hold;

        private bool isHeld;

        void OnPress(bool isDown)
        {
            isHeld = isDown;

            if (!Hold && IsDown == isDown)
                TriggerActions();
        }

        void Update()
        {
            if (Hold && isHeld)
                TriggerActions();
        }

        void OnClick()
        {
        }
    }
}
