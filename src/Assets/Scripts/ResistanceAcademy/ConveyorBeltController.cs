/*
 * Fills the question panel's grid with answer nodes for a comparison engine. Awake takes the grid
 * from the question panel. BuildPickets parses the definition's engine XML, shuffles its
 * "nodeDetails" elements and creates one prefab instance per element under the grid. It fills each
 * instance from its element and registers it with the user's PicketStates when present, then
 * refreshes the grid.
 */
namespace ResistanceAcademy
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    using UnityEngine;
    using Xml;

	public class ConveyorBeltController : MonoBehaviour
	{
		[SerializeField]
		private AnswerNodeController answerNodePrefab;

		[SerializeField]
		private QuestionPanelController questionPanel;

		/// <summary>
		/// Static, so the count is shared across all belts and keeps growing from one build to the
		/// next.
		/// </summary>
		private static int CurrentAnswerNodeId = 0;
		public UIGrid uiGrid;

		public UIGrid Grid
		{
			get
			{
				return uiGrid;
			}
		}

		void Awake()
		{
			uiGrid = questionPanel.Grid;
		}

		public void BuildPickets(ComparisonEngineDefinition ce, UserComparisonEngineData userCE)
		{
            // Any missing input, grid or prefab makes the build a silent no-op.
            if (ce == null || userCE == null ||
                !uiGrid || !answerNodePrefab)
            {
                return;
            }

			var xmlNode = ce.ComparisonEngineXml;
			var parentNode = XMLNodeHandler.convert(xmlNode);
			var nodes = parentNode.GetNodesOfType("nodeDetails");

			//Answers start in a random posistion each time so
			// they can't be memorised from previous exercises
			nodes.Shuffle();

			for (int i = 0; i < nodes.Count; i++)
			{
				// Each node is created as a child of the grid and named "Answer 0", "Answer 1" and
				// so on, in shuffled order.
				var answer = NGUITools.AddChild(uiGrid.gameObject, answerNodePrefab.gameObject);
				answer.name = "Answer " + i;
				var answerNode = answer.GetComponent<AnswerNodeController>();

				answerNode.ProcessAndBuildNode(nodes[i], answer, CurrentAnswerNodeId++);

                if (userCE.PicketStates != null)
                {
				    userCE.PicketStates.AddAnswerNode(answerNode);
                }
			}

			// Runs after every node exists, so the refresh reactivates and checks all the new
			// nodes.
			RefreshGridWindowLink();
			uiGrid.repositionNow = true;
		}

		private List<XMLNode> Shuffle(List<XMLNode> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				XMLNode mem = list[i];
				int randomIndex = UnityEngine.Random.Range(i, list.Count);

				list[i] = list[randomIndex];
				list[randomIndex] = mem;
			}
			return list;
		}

		/// <summary>
		/// Turns on grid sorting, resets the scroll view and reactivates the grid's contents; it
		/// needs both the grid and the question panel.
		/// </summary>
		public void RefreshGridWindowLink()
		{
			if (uiGrid && questionPanel)
			{
				if (uiGrid)
				{
					uiGrid.sorted = true;
				}
				
				questionPanel.ResetGrid();
				questionPanel.RefreshGrid();
			}
		}
	}
}
