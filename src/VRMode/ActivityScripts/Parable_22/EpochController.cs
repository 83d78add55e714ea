/*
 * Scores one epoch. It has every child picket set check itself, counts the correct ones and sends
 * the ratio to a gauge. It sets all child ripple shaders to level 1 only when every picket set is
 * correct, and the ripples can also be forced to 0 from outside.
 */
using UnityEngine;

public class EpochController : MonoBehaviour 
{
    public bool soundsOn = true; 
	private PicketSetController[] pickets;
	public bool epochState;

	private RippleShader[] ripples;
	public int epochLevel;
    public GaugeAnimationController gauge;
	public float percentPicketsCorrect;

	private int totalPickets;
	private int totalCorrectPickets;


	// Use this for initialization
    void Awake() 
    {
        pickets = GetComponentsInChildren<PicketSetController>();
        totalPickets = pickets.Length;
        epochState = false;

        ripples = GetComponentsInChildren<RippleShader>();

		SetMeter();
		gauge = GetComponentInChildren<GaugeAnimationController>();
    }
	
	public bool CheckEpoch()
	{
        totalCorrectPickets = 0;
        bool epochCorrect = true;
        foreach (PicketSetController p in pickets)
        {
            p.CheckPicketSets();
            // The epoch is correct only if no picket set failed. With no picket sets at all, it
            // counts as correct.
            if (epochCorrect && !p.epochBranchState)
            {
                epochCorrect = false;
            }
            if (p.epochBranchState)
            {
                totalCorrectPickets++;
            }
        }

        if (!epochCorrect)
        {
            epochState = false;
        }
        else
        {
            epochState = true;
        }

        EvaluatePercentageOfCorrectPickets();
		SetMeter();
		return epochState;
	}

	private void EvaluatePercentageOfCorrectPickets()
	{	
		// For example, 3 correct out of 4 gives 0.75, which is passed to the gauge together with
		// the sound flag.
		percentPicketsCorrect = (float) totalCorrectPickets/(float) totalPickets;
		gauge.SetGauge(percentPicketsCorrect, soundsOn);
	}

	/// <summary>
	/// False forces every ripple to 0. True does not force 1; it restores the level from
	/// epochState.
	/// </summary>
	public void SetMeterBasedOnFluidLevel(bool fluid)
	{
        if(!fluid)
        {
            SetMeter(false);
        }
        else
        {
            SetMeter();
        }
	}

    private void SetMeter()
    {
        for (int i = 0; i < ripples.Length; i++)
		{
			if(epochState)
			{
				ripples[i].level = 1;
			}
			else
			{
				ripples[i].level = 0;
			}
		}   
    }

    private void SetMeter(bool state)
    {
        for (int i = 0; i < ripples.Length; i++)
        {
            if (state)
            {
                ripples[i].level = 1;
            }
            else
            {
                ripples[i].level = 0;
            }
        }
    }
}
