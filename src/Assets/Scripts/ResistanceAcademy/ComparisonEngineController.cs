namespace ResistanceAcademy
{
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// Root of a loaded engine bundle. It indexes its pickets and applies the user's saved answer
    /// positions to them.
    /// </summary>
    public class ComparisonEngineController : MonoBehaviour
    {
        [SerializeField]
        private MasterPicketController picketController;

        public MasterPicketController PicketController
        {
            get
            {
                return picketController;
            }
        }

        public UserComparisonEngineData UserData { get; private set; }

        private Dictionary<int, PicketHandler> pickets;

        public Dictionary<int, PicketHandler> Pickets
        {
            get
            {
                // Built once on first access from the child PicketHandlers. Pickets added later
                // are not included, and a duplicate identifier keeps the last one found.
                if (pickets == null)
                {
                    pickets = new Dictionary<int, PicketHandler>();

                    foreach (var picket in this.gameObject.GetComponentsInChildren<PicketHandler>())
                    {
                        pickets[picket.PicketIdentifier] = picket;
                    }
                }
                return pickets;
            }
        }

        public void Initialize(UserComparisonEngineData userCe, int panelDepth)
        {
            if (userCe == null)
            {
                // With null data, UserData stays unset and panel depths are untouched.
                return;
			}

            this.UserData = userCe;

            //at the speed the engine loads we end up clicking pickets before they have finished loading
            //which leads to every answer being wrong, this should mitigate that by stopping the runtime 
            // initialization from giving the player wrong answers
            picketController.soundsOn = false;
			picketController.playerCanWin = false;

            // Saved answers are placed while sound and winning are switched off.
            this.UserData.PicketStates.MapAnswerPositions();

            var panels = this.gameObject.GetComponentsInChildren<UIPanel>();

            foreach (UIPanel panel in panels)
            {
                // Every child panel gets the same depth. The caller passes 201 so the engine sits
                // between the behind panels at 200 and the front panels at 202.
                panel.depth = panelDepth;
                //Need to rebuild canvases as item might appear underneath
                //background window after load
                panel.RebuildAllDrawCalls();
            }

			picketController.soundsOn = true;
			picketController.playerCanWin = true;

			// Check the pickets once, which will parent the comparison engine controller to the bridge on the way, 
			// This fixes the we'll broken glow when the bridge loads after the comparison engine
		    LearningMachineController.Instance.ComparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
        }
    }
}
