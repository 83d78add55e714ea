/*
 * A panel whose close button handler hides it through the base UIGamePanel.
 */
using UnityEngine;
#pragma warning disable 649
namespace ResistanceAcademy 
{
    public class ActionLearningPanel : UIGamePanel
    {
        public void OnCloseButtonPress()
        {
            Hide();
        }
    }
}
