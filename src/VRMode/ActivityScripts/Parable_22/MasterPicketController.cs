/*
 * Checks all child epochs in order and completes the activity when every one of them passes. An
 * epoch counts only if it is correct and every epoch before it counted. A correct epoch that sits
 * above a gap has its ripples forced off.
 */
using UnityEngine;
using ResistanceAcademy;

public class MasterPicketController : MonoBehaviour
{
    public bool playerCanWin = true;
	private int numAssignmentsCorrect;
    private EpochController[] _MasterSet;
    public bool soundsOn {
        set
        {
            for (int i = 0; i < EpochsLength; i++)
            {
                MasterSet[i].soundsOn = value;
            }
        } 
    }
    /// <summary>
    /// The child EpochControllers are found on first use and cached in hierarchy order.
    /// </summary>
    private EpochController[] MasterSet
    {
        get
        {
            if (_MasterSet == null)
            {
                _MasterSet = GetComponentsInChildren<EpochController>();
            }

            return _MasterSet;
        }
    }
    private int EpochsLength
    {
        get
        {
            return MasterSet.Length;
        }
    }



    public float CompletionPercentage
    {
        get
        {
            return (float)numAssignmentsCorrect / (float)EpochsLength;
        }
    }



    public void CheckAssignments()
    {
        // When winning is disabled, nothing changes. With fewer than two epochs, the count is
        // reset to 0 and no epoch is checked.
        if (!playerCanWin) return;
        bool checkIfAllEpochsAreCorrect = true;
        numAssignmentsCorrect = 0;

        LowestPositionOfAether = -1;
        if (EpochsLength > 1)
        {
            for (int i = 0; i < EpochsLength; i++)
            {
                
                    
                if (AssessEpoch(i))
                {
                    numAssignmentsCorrect++;
                }
                else
                {
                    checkIfAllEpochsAreCorrect = false;
                }
                    
            }

            if (checkIfAllEpochsAreCorrect)
            {
                CompleteActivity();
            }
        }

    }

    private int LowestPositionOfAether = -1;
    bool AssessEpoch(int i)
    {
        
        if (MasterSet[i].CheckEpoch())
        {
            // For example, with three epochs where epoch 1 fails: epoch 0 moves the mark to 0, and
            // epoch 1 fails. Epoch 2 is correct, but the mark is 0 rather than 1, so its ripples
            // go off and it is not counted. This leaves CompletionPercentage at 1/3.
            if (LowestPositionOfAether == i - 1)
            {
			    LowestPositionOfAether = i;
                MasterSet[i].SetMeterBasedOnFluidLevel(true);
                return true;
            }
            else
            {
                MasterSet[i].SetMeterBasedOnFluidLevel(false);
                return false;
            }

        }
        else
        {
            return false;
        }
    }

	//just call this if everything is correct, don't do checks here, it'll mess with the state machine
	private void CompleteActivity()
	{
		if(Overwatch.instance != null)
		{
			Overwatch.instance.CompleteActivity(Overwatch.instance.CurrentActivity); 
		}
		else
		{
			LearningMachineController.Instance.CompleteCurrentActivity();
		}
	}

}
