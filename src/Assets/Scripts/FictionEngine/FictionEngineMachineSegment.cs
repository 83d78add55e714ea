/*
 * Controls one slot on a rotor blade that a piece can be linked to. It drives the slot's indicator
 * light, and on a correct assignment it turns on the Spin component found under the parent and
 * spawns a particle effect once. Linking or unlinking a piece passes through the currentlyLinked
 * setter, which sets the light to untested or off. Callers then mark the slot correct through
 * SetColorOfLight when that applies. The last state set is stored as an int, and
 * PicketIsCorrectlyAssigned reports true only when that int is 0.
 */
using ResistanceAcademy;
using UnityEngine;

public class FictionEngineMachineSegment : MonoBehaviour
{
    public bool machineBoolState = true;
    int assignmentState = 2;

    public GameObject windParticleSystem;
    public GameObject particleSystem;

    Vector3 windCloudPositionOffset = new Vector3(-350, -20, 0);
    Vector3 windCloudRotationOffset = new Vector3(270, 0, 0);

    public UISprite LightSprite;
    const string LightOff = "UI_FE_Spinner_LightOff";
    const string LightUntested = "UI_FE_Spinner_LightOn";
    const string LightCorrect = "UI_FE_Spinner_LightCorrect";

    private FictionEnginePiece _currentlinked;
    Spin spinOnCorrect;

    void Start()
    {
        // Start needs a Spin under the same parent. The spin stays disabled until the slot is
        // marked correct.
        spinOnCorrect = transform.parent.GetComponentInChildren<Spin>();
        spinOnCorrect.enabled = false;
    }

    private FictionEnginePiece currentlyLinked
    {
        set
        {
            // Setting a null piece turns the light off, and setting any other piece shows it as
            // untested. The light therefore never reads correct straight after a link.
            if (value == null)
            {
                SetColorOfLight(AssignmentState.IncorrectlyAssigned);
            }
            else
            {
                SetColorOfLight(AssignmentState.UntestedAssignment);
            }
            _currentlinked = value; 
        }
        get
        {
            return _currentlinked;
        }
    }
    
    public bool IsMachineIsAlreadyLinkedToObject()
    {
        if (currentlyLinked == null)
        {
            return false;
        }
        return true;
    }

    public void LinkObject(FictionEnginePiece link) 
    {
        currentlyLinked = link;
        if (link)
        {
            // The linked piece receives this segment's machineBoolState.
            link.MachineState(machineBoolState);
        }
    }

    public void SetColorOfLight(AssignmentState i)
    {
        if (i == AssignmentState.CorrectlyAssigned)
        {
            // Before Start has run, spinOnCorrect is still null, so a correct state set that early
            // leaves the spin off.
            if (spinOnCorrect)
            {
                spinOnCorrect.enabled = true;
            }
            // The particle effect spawns only when the light changes to correct, so repeated
            // correct calls don't stack effects.
            if (LightSprite.spriteName != LightCorrect)
            {
                GameObject g = Instantiate(particleSystem);
                g.transform.parent = transform;
                g.transform.position = transform.position;
            }
            LightSprite.spriteName = LightCorrect;
        }

        if (i == AssignmentState.UntestedAssignment)
        {
            LightSprite.spriteName = LightUntested;
        }

        if (i == AssignmentState.IncorrectlyAssigned)
        {
            LightSprite.spriteName = LightOff;
        }

        // The enum is stored as its integer value, so the check below depends on the numeric value
        // of each AssignmentState member.
        assignmentState = (int)i;
    }

    public bool PicketIsCorrectlyAssigned()
    {
        if (assignmentState == 0)
        {
            return true;
        }
        else
            return false;
    }
}
