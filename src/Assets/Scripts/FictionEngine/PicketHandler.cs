using ResistanceAcademy;
using UnityEngine;

public class PicketHandler : DragDropItem
{
    private ItemHover draggableAnswer;
    private UserComparisonEngineData userData;
    private ComparisonEnginePanelController comparisonEnginePanel;

    public UISprite backing;
    public AnswerNodeController nodeCurrentlyLinkedToPicket;
    public UILabel labelText;
    public GameObject windowLink;
    private BoxCollider picketCollider;
    public Transform positionOfPicket;
    public Spin spinAnimator;
    public UIDragScrollView dragScrollView;
    public int IDOfPreviouslyLinkedNode = 99;
    public int PicketIdentifier = 999;
    public bool picketLocked;
    public TweenColor LockedStateTween;
    public GameObject epochParentLink;
    public int IDOfLinkedNode;

    private void Awake()
    {
        backing = GetComponentInChildren<UISprite>();
        epochParentLink = GameObject.Find("HiddenAnswersHolder");
        LockedStateTween = GetComponentInChildren<TweenColor>();        
        positionOfPicket = gameObject.transform;
        IDOfLinkedNode = 99;
        windowLink = GameObject.Find("UIGridWindow");
        labelText = GetComponentInChildren<UILabel>();
        picketCollider = GetComponent<BoxCollider>();

        // Uses the Overwatch panel when it exists and otherwise the LearningMachineController one.
        comparisonEnginePanel = Overwatch.instance != null ? Overwatch.instance.ComparisonEnginePanel : LearningMachineController.Instance.ComparisonEnginePanel;

        mGrid = comparisonEnginePanel.ConveyorBelt.Grid;
    }

    protected override void Start()
    {
        base.Start();
        // These are read in Start rather than Awake. Until then userData is null and
        // UpdateNodePosition does nothing.
        draggableAnswer = comparisonEnginePanel.DraggableAnswer;
        userData = comparisonEnginePanel.CurrentEngine.UserData;
    }

    //called by the papers for checking with the epochs.
    public int ReturnPicketIDOfLinkedNode()
    {
        return IDOfLinkedNode;
    }

    public void SetLockState(bool state)
    {
        picketLocked = state;

        if (state && LockedStateTween != null)
            LockedStateTween.PlayForward();
    }

    //this called when I know that I am passing an Answernode from dragging the object from the window.
    public bool PassParameters() // this is called when dragging the node to the picket
    {
        backing.spriteName = "CE_AnswerPlaceHolder";
        if (!picketLocked)
        {
            labelText.text = "";
            //returns an empty answer node
            if (nodeCurrentlyLinkedToPicket != null)
            {
                // Records the outgoing node as back in the window. This must run before
                // nodeCurrentlyLinkedToPicket is replaced below.
                UpdateNodePosition(999); //the window place HOLDER <--

                //grab the worlds of the label & move the attached node back to the window
                nodeCurrentlyLinkedToPicket.transform.parent = windowLink.transform;
                nodeCurrentlyLinkedToPicket.transform.position = positionOfPicket.position;
                nodeCurrentlyLinkedToPicket.transform.SetZPos(0);
                nodeCurrentlyLinkedToPicket.Spin();
                nodeCurrentlyLinkedToPicket.PicketAnswerNodeAssignedTo = 0; //default
                nodeCurrentlyLinkedToPicket.ShowLabelAndSprite();
            }

            if (draggableAnswer)
            {
                // Clearing the draggable's link stops VertObjectToDroppad from sending this node
                // back to the window, because it returns early on a null link.
                nodeCurrentlyLinkedToPicket = draggableAnswer.LinkedNode; // cache it, in case we are moving it
                draggableAnswer.LinkedNode = null;
            }

            // If the draggable carried no node, the picket stays empty with a blank label.
            if (nodeCurrentlyLinkedToPicket != null)
            {
                labelText.text = nodeCurrentlyLinkedToPicket.ReturnDetails();
                IDOfLinkedNode = nodeCurrentlyLinkedToPicket.ReturnIdentifer();
                nodeCurrentlyLinkedToPicket.PicketAnswerNodeAssignedTo = PicketIdentifier;
            }

            // hide the draggable answer
            if (draggableAnswer)
            {
                draggableAnswer.Hide();
            }

            mGrid.repositionNow = true;
            // Stores the new node's position against this picket before the whole set is
            // rechecked.
            UpdateNodePosition(PicketIdentifier);
            CheckAssignments();
            return true;
        }
        return false;
    }

    //this is called by a dragged object onto the picket > CALLED By Answernode.cs;
    public bool PassParameters(AnswerNodeController answerNode) //this is called from the answer node drag end function.
    {
        if (!picketLocked)
        {
            backing.spriteName = "CE_AnswerPlaceHolder";
            labelText.text = "Test";
            nodeCurrentlyLinkedToPicket = answerNode;
            if (nodeCurrentlyLinkedToPicket != null)
            {
                UpdateNodePosition(999);

                labelText.text = nodeCurrentlyLinkedToPicket.ReturnDetails();
                IDOfLinkedNode = nodeCurrentlyLinkedToPicket.ReturnIdentifer();
                nodeCurrentlyLinkedToPicket.PicketAnswerNodeAssignedTo = PicketIdentifier;
                // Assigned nodes live hidden under HiddenAnswersHolder until they are sent back to
                // the window.
                nodeCurrentlyLinkedToPicket.transform.parent = epochParentLink.transform;

                nodeCurrentlyLinkedToPicket.HideElements();
            }

            // Does nothing when answerNode is null.
            UpdateNodePosition(PicketIdentifier);
            mGrid.repositionNow = true;
            CheckAssignments();
            return true;
        }

        return false;
    }

    /// <summary>
    /// OnDragStart has already handed this picket's node to the draggable, so the link is cleared
    /// here whatever the drop target is.
    /// </summary>
    void OnDragEnd()
    {
        if (picketLocked)
        {
            return;
        }

        if (draggableAnswer)
        {
            // hide the draggable answer and thanks to NGUI the item that was hovering over it.
            draggableAnswer.Hide();
            AudioService.Instance.UI.PlayUIAudio("ConnectPicket", 0f);
        }

        nodeCurrentlyLinkedToPicket = null;

        RaycastHit hit = UICamera.lastHit;
        // The drop target is found by the collider's object name, so renaming the picket object
        // breaks dropping.
        if (hit.collider != null && hit.collider.name == "Picket")
        {
            //if this picket is currently occupied, the new node will take its place.
            if ((draggableAnswer != null) && draggableAnswer.LinkedNode != null  )
            {
                // A locked target refuses the node, and it then goes back to the window.
                if (!hit.collider.gameObject.GetComponent<PicketHandler>().PassParameters())
                {
                    VertObjectToDroppad();
                }
            }
        }
        else
        {
            // A drop anywhere but a picket returns the carried node to the window.
            VertObjectToDroppad();
        }



        CheckAssignments();
    }

    /// <summary>
    /// Returns the draggable's node to the window grid and clears this picket's label and ID.
    /// </summary>
    private void VertObjectToDroppad()
    {
        if (!draggableAnswer || draggableAnswer.LinkedNode == null)
        {
            return;
        }

        labelText.text = "";
        IDOfLinkedNode = 99;
        
        GameObject node = draggableAnswer.LinkedNode.gameObject;

        draggableAnswer.LinkedNode = null; // remove link

        Vector3 v = node.transform.position;
        node.transform.parent = windowLink.transform;
        node.transform.position = v;
        node.transform.SetZPos(0);
        node.GetComponent<AnswerNodeController>().ShowLabelAndSprite();
        node.GetComponent<AnswerNodeController>().PicketAnswerNodeAssignedTo = 0; //default
        // Updated by the node's own ID, because nodeCurrentlyLinkedToPicket no longer points at
        // it.
        userData.PicketStates.UpdateNodePosition(node.GetComponent<AnswerNodeController>().ReturnIdentifer(), 0);

        mGrid.repositionNow = true;

        nodeCurrentlyLinkedToPicket = null;
        UpdateNodePosition(PicketIdentifier);
    }

    /// <summary>
    /// Does nothing until userData is loaded or while no node is linked.
    /// </summary>
    private void UpdateNodePosition(int nodeId)
    {
        if (userData == null || nodeCurrentlyLinkedToPicket == null)
            return;

        userData.PicketStates.UpdateNodePosition(nodeCurrentlyLinkedToPicket.ReturnIdentifer(), nodeId);
    }

    void OnDragStart()
    {
        //if in the es3 file - there is an answernode attached to this picket, provide that answernode to the drag answer box thingy.
        if (!draggableAnswer)
        {
            return;
        }

        // The picket must be active while it is dragged, since Hide only blanks it.
        gameObject.SetActive(true);

        if (!picketLocked)
        {
            if (nodeCurrentlyLinkedToPicket != null)
            {
                //if there is a node linked remove it from the parent - and place it on the drag answer box thingy.
                draggableAnswer.ShowAndLinkToAnswer(nodeCurrentlyLinkedToPicket, false);
                
            }

            // Resets the ID to 99 so that set checks see this picket as empty while its node is
            // being carried.
            Hide(); // it will move this object off and out of the way. It is just a guide.

            // Reusing this looping audio clip here to give real-time audio feedback depending on if
            // picket is being dragged or if it is stationary.
            AudioService.Instance.SFX.PlaySound("SND_UI_RA_FictionEngine-PicketBumpPicket", transform, 1f, 0, true);
        }
    }

    void OnPress(bool isMouseDown)
    {
        if (!picketLocked && isMouseDown)
        {
            AudioService.Instance.UI.PlayUIAudio("ButtonDown", 0f);
        }
    }

    private void Hide() //when you get it, needs to be called twice. It is resetting the ID of the current here.
    {
        backing.spriteName = "CE_AnswerEmpty";
        labelText.text = "";
        IDOfLinkedNode = 99; // 99 will show that there is an ID, but it hasn't been set yet.
    }

    public AnswerNodeController returnAnswerNode()
    {
        if (nodeCurrentlyLinkedToPicket != null)
        {
            return nodeCurrentlyLinkedToPicket;
        }

        return null;
    }

    private void CheckAssignments()
    {
        comparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
    }
}
