/*
 * A draggable answer node on the comparison engine's conveyor belt. Awake takes the comparison
 * engine panel from Overwatch when it exists, otherwise from LearningMachineController, and caches
 * that panel's shared ItemHover and the belt grid. Once OnDrag sees an upward drag, the node hides
 * its label and sprite while the shared ItemHover shows its text and follows the pointer.
 * OnDragEnd then reads UICamera.lastHit: a picket that accepts the node takes it under
 * HiddenAnswersHolder with the picket's id, and any other target shows the node again on the belt.
 * ProcessAndBuildNode fills the node from an XML element carrying "d" and "picketId" attributes.
 */
namespace ResistanceAcademy
{
	using UnityEngine;

	public class AnswerNodeController : MonoBehaviour
	{
		[SerializeField]
		private UILabel label;

		[SerializeField]
		private UISprite sprite;

		private string details;
		/// <summary>
		/// Picket id read from the XML "picketId" attribute; ReturnIdentifer hands it out, and the
		/// nodes container uses it as this node's id.
		/// </summary>
		private int picketAnswerNodeBelongsTo;
		private UIDragScrollView uiDragScrollView;
		private DragDropExtension dragDropExtension;
		private UIGrid grid;
		private bool draggingUp = false;

		private Spin spin;
		private GameObject picketParent;
		private ItemHover draggableAnswer;
		private Camera nguiCam;

		private ComparisonEnginePanelController comparisonEnginePanel;

		/// <summary>
		/// Zero means the node sits on no picket: OnDragEnd sets it to 0 first and only gives it a
		/// picket's id after a successful drop, and the user data saves this value as the node's
		/// position.
		/// </summary>
		public int PicketAnswerNodeAssignedTo
		{
			get;
			set;
		}

		public void ShowLabelAndSprite()
		{
			label.gameObject.SetActive(true);
			sprite.gameObject.SetActive(true);
		}

		public void Spin()
		{
			spin.enabled = true;
		}

		void Awake()
		{
			// Falls back to LearningMachineController whenever Overwatch is absent, so one of the
			// two must provide the panel before any answer node wakes.
			comparisonEnginePanel = (Overwatch.instance != null)
			? Overwatch.instance.ComparisonEnginePanel
			: LearningMachineController.Instance.ComparisonEnginePanel;

			draggableAnswer = comparisonEnginePanel.DraggableAnswer;
			grid = comparisonEnginePanel.ConveyorBelt.Grid;
			spin = GetComponent<Spin>();
			// These lookups replace whatever label and sprite were assigned in the inspector with
			// the first ones found among the children.
			sprite = GetComponentInChildren<UISprite>();
			label = gameObject.GetComponentInChildren<UILabel>();
			// The camera comes from the sprite's anchor; if it is null, OnDragEnd skips all drop
			// handling for upward drags.
			nguiCam = sprite.anchorCamera;
			uiDragScrollView = GetComponent<UIDragScrollView>();
			dragDropExtension = GetComponent<DragDropExtension>();
			// Found by name, so the drop target parent exists only if an object called
			// HiddenAnswersHolder is active in the scene when this node wakes.
			picketParent = GameObject.Find("HiddenAnswersHolder");
		}

		void Status()
		{
			Debug.Log(this.PicketAnswerNodeAssignedTo + " ------ ID Of Picket");
		}

		void OnDragStart()
		{
			// The scroll view is switched on at drag start so sideways drags scroll the belt;
			// OnDrag switches it off once the drag turns upward.
			uiDragScrollView.enabled = true;
			if (draggableAnswer)
			{
				AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-PicketBumpPicket", this.transform, 1f, 0f, true);
			}
		}

		void DraggingUp()
		{
			if (draggableAnswer)
			{
				draggableAnswer.ShowAndLinkToAnswer(this, true);
			}
			// Runs on every drag event past the threshold, so the hover is relinked and the node
			// hidden again each time.
			HideElements();
		}

		public void HideElements()
		{
			NGUITools.SetActive(label.gameObject, false);
			NGUITools.SetActive(sprite.gameObject, false);
		}

		public void SetParentToEngine()
		{
			this.gameObject.transform.parent = picketParent.transform;
			HideElements();
		}

		void OnDragEnd()
		{
			// Cleared before the drop is examined, so a node dragged off a picket counts as
			// unassigned unless it lands on another accepting picket.
			PicketAnswerNodeAssignedTo = 0;
			if (draggableAnswer)
			{
				draggableAnswer.Hide();
			}
			// Only true if the last OnDrag saw an upward total delta of at least 50; a plain belt
			// scroll takes the else branch.
			if (draggingUp)
			{
				comparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
				AudioService.Instance.UI.PlayUIAudio("ConnectPicket", 0f);
				// Do we have a reference to our NGUI camera?
				if (nguiCam != null)
				{
					RaycastHit hit = UICamera.lastHit;
					if (hit.collider != null)
					{
						Debug.Log("Drag end occurs " + hit.collider.name);
						switch (hit.collider.name)
						{
						case "Picket":
							PicketHandler picket = hit.collider.gameObject.GetComponent<PicketHandler>();
							// The node is attached only when a PicketHandler is present and its
							// PassParameters call returns true; otherwise the node is shown again
							// where it is.
							if (picket && picket.PassParameters())
							{
								this.gameObject.transform.parent = picketParent.transform;
								PicketAnswerNodeAssignedTo = picket.PicketIdentifier;
							}
							else
							{
								ShowLabelAndSprite();
								Debug.Log(" Drop occurs on " + hit.collider.name + " verting item to drop pad");
								NGUITools.SetActive(label.gameObject, true);
								NGUITools.SetActive(sprite.gameObject, true);
							}
							break;
						case "Scroll View Engine Panel":
							ShowLabelAndSprite();
							NGUITools.SetActive(label.gameObject, true);
							NGUITools.SetActive(sprite.gameObject, true);
							break;
						case "WindowPanel":
							ShowLabelAndSprite();
							NGUITools.SetActive(label.gameObject, true);
							NGUITools.SetActive(sprite.gameObject, true);
							break;
						// Dropping on the engine panel unlinks the hover and moves the node to
						// where the hover was.
						case "EnginePanel":
							ShowLabelAndSprite();
							if (draggableAnswer)
							{
								draggableAnswer.LinkedNode = null;
								this.gameObject.transform.position = draggableAnswer.transform.position;
							}
							NGUITools.SetActive(label.gameObject, true);
							NGUITools.SetActive(sprite.gameObject, true);
							break;
						case "ItemTemplate(Clone)":
							ShowLabelAndSprite();
							if (draggableAnswer)
							{
								this.gameObject.transform.position = draggableAnswer.transform.position;
							}
							NGUITools.SetActive(label.gameObject, true);
							NGUITools.SetActive(sprite.gameObject, true);
							break;
						default:
							ShowLabelAndSprite();
							Debug.Log(" Drop occurs on " + hit.collider.name + " verting item to drop pad");
							NGUITools.SetActive(label.gameObject, true);
							NGUITools.SetActive(sprite.gameObject, true);
							break;
						}
					}
					else
					{
						ShowLabelAndSprite();
						Debug.Log("No Collider hit");
						NGUITools.SetActive(label.gameObject, true);
						NGUITools.SetActive(sprite.gameObject, true);
					}
					if (draggableAnswer)
					{
						draggableAnswer.Hide();
					}
				}
			}
			else
			{
				// A drag that never went upward just restores belt scrolling and makes sure the
				// label and sprite are visible.
				this.GetComponent<UIDragScrollView>().enabled = true;
				NGUITools.SetActive(label.gameObject, true);
				NGUITools.SetActive(sprite.gameObject, true);
			}
			if (grid)
			{
				// Asks the grid to lay out its children again, closing the gap left by a node that
				// moved to a picket or bringing back one that was dropped elsewhere.
				grid.repositionNow = true;
			}
			draggingUp = false;
			// Flattens world z to 0 after the drop; Update sets the local z back to -200 on the
			// next frame.
			Vector3 localPositon = this.gameObject.transform.position;
			localPositon.z = 0;
			this.gameObject.transform.position = localPositon;
		}

		void OnDrag()
		{
			// The threshold uses the total vertical movement since the touch began: a drag 60
			// units up counts as upward, one of 30 does not.
			if (UICamera.currentTouch.totalDelta.y >= 50)
			{
				draggingUp = true;
				DraggingUp();
				this.GetComponent<UIDragScrollView>().enabled = false;
			}
			else
			{
				draggingUp = false;
			}
		}

		#region X_BUILD_NODE
		/// <summary>
		/// Only the XML element is read; "d" becomes the label text and "picketId" goes through
		/// int.Parse, which throws if the value is not an integer.
		/// </summary>
		public void ProcessAndBuildNode(XMLNode x, GameObject parent, int uniqueIdentifer)
		{
			this.details = x.Attributes["d"];
			this.picketAnswerNodeBelongsTo = int.Parse(x.Attributes["picketId"]);
			this.label = GetComponentInChildren<UILabel>();
			SetLabel();
		}

		public void SetLabel()
		{
			label.text = this.details;
		}

		/// <summary>
		/// Returns null when the node has no sprite, and ItemHover copies whatever this returns
		/// into its own sprite.
		/// </summary>
		public string GetSprite()
		{
			if (!sprite)
			{
				return null;
			}
			return sprite.spriteName;
		}

		public int ReturnIdentifer()
		{
			return picketAnswerNodeBelongsTo;
		}

		public string ReturnDetails()
		{
			return details;
		}

		public DragDropExtension ReturnDragDropExtension()
		{
			return this.dragDropExtension;
		}

		public void Deactivate()
		{
			this.gameObject.SetActive(false);
		}

		public void Reactivate()
		{
			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// Pins the local z to -200 every frame while keeping x and y.
		/// </summary>
		private void Update()
		{
			Vector3 localPostion = new Vector3(this.transform.localPosition.x,
			                                   this.transform.localPosition.y,
			                                   -200);
			this.transform.localPosition = localPostion;
		}
		#endregion
	}
}
