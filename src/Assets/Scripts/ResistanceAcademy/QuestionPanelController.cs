/*
 * Holds the grid and scroll view that the answer nodes sit in. ResetGrid returns the scroll view
 * to its start. RefreshGrid reactivates the grid and everything under it, then has the current
 * engine's picket controller check assignments, through Overwatch when present or
 * LearningMachineController otherwise.
 */
namespace ResistanceAcademy
{
	using UnityEngine;

	public class QuestionPanelController : MonoBehaviour
	{
		[SerializeField]
		private UIGrid uiGrid;

		[SerializeField]
		private UIScrollView uiScrollView;

		public UIGrid Grid
		{
			get
			{
				return uiGrid;
			}
		}

		public void ResetGrid()
		{
			if (uiScrollView)
			{
				uiScrollView.ResetPosition();
			}
		}

		public void RefreshGrid()
		{
			if (!uiGrid)
			{
				return;
			}

            // Passing true includes inactive children and the grid's own transform, so nodes
            // hidden by Deactivate become active again.
            foreach (var transform in uiGrid.GetComponentsInChildren<Transform>(true))
			{
				transform.gameObject.SetActive(true);
			}
            
            // Needs a loaded engine on whichever panel is used, since CurrentEngine is not
            // checked.
            if (Overwatch.instance != null)
            {
                Overwatch.instance.ComparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
            }
            else
            {
                LearningMachineController.Instance.ComparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
            }
		}
	}
}
