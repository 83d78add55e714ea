/*
 * Groups the PicketHandler children under one set ID and lights a bulb when every picket holds a
 * node that belongs to this set. When that happens the set is marked solved and all its pickets
 * are locked. Any mismatch turns the bulb off and clears the solved flag.
 */
using UnityEngine;

public class PicketSetController : MonoBehaviour
{
    private int numberOfLinkedPickets;
    public int PicketSetID;
    public bool epochBranchState;
    private PicketHandler[] pickets;
    public GameObject AnimationLink;
    private UISprite SpriteLink;

    private void Awake()
    {
        epochBranchState = false;
        pickets = GetComponentsInChildren<PicketHandler>();
        // The picket list is gathered once in Awake, so pickets added later are not checked.
        numberOfLinkedPickets = pickets.Length;

        SpriteLink = AnimationLink.GetComponentInChildren<UISprite>();
    }

    /// <summary>
    /// Pickets are scanned in order and the scan stops at the first mismatch. Correct is reached
    /// only at the last picket. For example, with 3 pickets where the third does not match, the
    /// result is incorrect. With no pickets, the state is not changed.
    /// </summary>
    public void CheckPicketSets()
    {
        int i = 0;
        foreach (PicketHandler node in pickets)
        {
            i++;

            if (node.ReturnPicketIDOfLinkedNode() == PicketSetID)
            {
                if (i == numberOfLinkedPickets)
                {
                    CorrectNodesAssigned();
                }
            }
            else
            {
                IncorrectNodesAssigned();
                break;
            }
        }
    }

    private void CorrectNodesAssigned()
    {
        epochBranchState = true;

        if (SpriteLink != null)
        {
            SpriteLink.spriteName = "BulbOn";
        }
        else
        {
            Debug.LogError("Visual problem; + " + PicketSetID);
        }

        // After locking, SetLockState plays each picket's locked tween, and a solved set stays
        // locked.
        LockPickets();
    }

    private void IncorrectNodesAssigned()
    {
        epochBranchState = false;

        if (SpriteLink != null)
        {
            SpriteLink.spriteName = "BulbOff";
        }
        else
        {
            Debug.LogError("Visual problem; + " + PicketSetID);
        }
    }

    private void LockPickets()
    {
        foreach (var picket in pickets)
        {
            picket.SetLockState(true);
        }
    }
}
