/*
 * Builds a two-slot journal view from prefab templates. BuildSlot creates the template at a given
 * list index under slot 0 or 1 and records its Template component. It replaces whatever template
 * is already there unless that one has the same ID. FillSlot then hands a list of ModuleData to
 * the recorded template, so BuildSlot must run for a slot before FillSlot. focusSlotOne shows one
 * slot by moving the other far to the side, and Awake empties both slots first.
 */
using UnityEngine;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;


public class RAJournalConstructor : MonoBehaviour {

    /// <summary>
    /// Prefabs indexed by template number. BuildSlot uses the index both to pick the prefab and as
    /// the TemplateID stamped on the new instance.
    /// </summary>
    public List<GameObject> JournalTemplates = new List<GameObject>();
    public GameObject JournalSlotOne, JournalSlotTwo;


    /// <summary>
    /// Set by BuildSlot and cleared whenever a slot is emptied; FillSlot reads these.
    /// </summary>
    public Template JournalSlot1Template, JournalSlot2Template;

    void Awake() {
        // Called with no slot number, it clears both slots and both template references.
        DestroyChildrenOfSlots();
    }

    /// <summary>
    /// A slot counts as occupied if its GameObject has any child at all.
    /// </summary>
    bool slotOneOccupied
    {
        get
        {
            if (JournalSlotOne.transform.childCount > 0)
            {
                return true;
            }
            return false;
        }
    }

    bool slotTwoOccupied
    {
        get
        {
            if (JournalSlotTwo.transform.childCount > 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// X position at which the unfocused slot is parked.
    /// </summary>
    float OutOfFocusPoint = 2000;

    /// <summary>
    /// Starts at 0, so a first call with 0 changes nothing; only a change of value moves the slots.
    /// </summary>
    int focusObjectSlotOne;

    public void focusSlotOne(int slotOne)
    {
        if (focusObjectSlotOne != slotOne)
        {
            focusObjectSlotOne = slotOne;

            // A value of 0 puts slot one at x 0 and slot two at x 2000; any other value swaps the
            // two.
            if (focusObjectSlotOne == 0)
            {
                JournalSlotOne.gameObject.transform.position = new Vector3(0, JournalSlotOne.gameObject.transform.position.y);

                JournalSlotTwo.gameObject.transform.position = new Vector3(OutOfFocusPoint, JournalSlotOne.gameObject.transform.position.y);
            }
            else
            {
                JournalSlotOne.gameObject.transform.position = new Vector3(OutOfFocusPoint, JournalSlotOne.gameObject.transform.position.y);
                JournalSlotTwo.gameObject.transform.position = new Vector3(0, JournalSlotOne.gameObject.transform.position.y);
            }

            NGUITools.SetDirty(this.gameObject);
        }
    }





    //used to clean up when this scriptis re-executed
    void DestroyChildrenOfSlots(int slotNumber=-1)
    {


        // Any value other than 0 or 1, including the default -1, falls to the default branch and
        // clears both slots.
        switch (slotNumber)
        {

            default:
                DestroyChildren(JournalSlotOne.transform);
                DestroyChildren(JournalSlotTwo.transform);
                JournalSlot1Template = null;
                JournalSlot2Template = null;

                break;
            case 0:
                DestroyChildren(JournalSlotOne.transform);
                JournalSlot1Template = null;

                break;
            case 1:
                DestroyChildren(JournalSlotTwo.transform);
                JournalSlot2Template = null;

                break;
        }



    }

    void DestroyChildren(Transform t)
    {
        // Goes from the last child down because DestroyImmediate removes each child at once, which
        // would shift the indices of children still to visit.
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(t.GetChild(i).gameObject);
        }
    }



    // slots are 0 or 1
    // templates identified by their place in the gameobject list array
    public void BuildSlot(int slot, int templateNumber)
    {

        // Any slot value other than 0 is treated as slot two.
        GameObject go = (slot == 0) ? JournalSlotOne : JournalSlotTwo;
        bool occupied = slot == 0 ? slotOneOccupied : slotTwoOccupied;
        if (occupied)
        {
            //if something is here, get the template ID and match with the one we are calling for,  
            if (go.GetComponentInChildren<Template>().TemplateID != templateNumber)
            {
                // A different template ID clears this slot. A matching ID returns early, so asking
                // for the same template keeps the existing instance and its contents.
                DestroyChildrenOfSlots(slot);
            }
            else
            {
                return;
            }
            
        }

        // Instantiates the prefab as a child of the slot. A templateNumber outside
        // JournalTemplates throws ArgumentOutOfRangeException.
        GameObject newTemplate = NGUITools.AddChild(go, JournalTemplates[templateNumber]);

        if (slot == 0)
        {
            JournalSlot1Template = newTemplate.GetComponent<Template>();
            // Stamping the ID here lets the occupancy check above recognise this template on later
            // calls.
            JournalSlot1Template.TemplateID = templateNumber;
        }
        else
        {
            JournalSlot2Template = newTemplate.GetComponent<Template>();
            JournalSlot2Template.TemplateID = templateNumber;
        }
    }


    /// <summary>
    /// BuildSlot must have run for this slot; until then the stored template reference is null.
    /// </summary>
    public void FillSlot(int slot, List<ModuleData> data)
    {

        if (slot == 0)
        {
            JournalSlot1Template.Fill(data);
        }
        else
        {
            JournalSlot2Template.Fill(data);
        }



    }

}
