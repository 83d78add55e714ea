using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicConditionFogLevel : MusicCondition
{
    /// <summary>
    /// The range is inclusive at both ends. With 0.3–0.6, a level of 0.6 is inside and 0.61 is
    /// outside.
    /// </summary>
    public float minFog = 0;
    public float maxFog = 1;

    /// <summary>
    /// Makes the condition edge-triggered: repeated levels inside the range do not add it to the
    /// playlist again.
    /// </summary>
    private bool enteredFogRange = false;

    protected override void Initialise()
    {
        StartCoroutine(WaitForFog());
    }

    IEnumerator WaitForFog()
    {
        while (ExplorableRoomLogic.instance == null || !ExplorableRoomLogic.instance.IsReady || ExplorableRoomLogic.instance.fogController == null)
        {
            yield return null;
        }
        //because of explorable room logic, and unity execution order, this coroutine can start before the room controller has been initialised. Need to wait 1 frame until it works.
        yield return null;

        ExplorableRoomLogic.instance.fogController.onFoglevelChange += FoglevelChanged;
        //also manually call the function to check that the current fog level is correct.
        FoglevelChanged(ExplorableRoomLogic.instance.fogController.fogLevel);

        base.Initialise();
    }

	/// <summary>
	/// Called once at initialisation with the current level, so the condition is correct before the
	/// first change event.
	/// </summary>
	public void FoglevelChanged(float newFogLevel)
	{
		if(newFogLevel >= minFog && newFogLevel <= maxFog)
		{
            if(!enteredFogRange)
			{
                TriggerConditionMet();
                enteredFogRange = true;
            }
		}
		else
		{
			if (enteredFogRange)
			{
				TriggerConditionFail();
				enteredFogRange = false;
			}
		}
	}

	private void OnDestroy()
	{
		if (ExplorableRoomLogic.instance && ExplorableRoomLogic.instance.fogController)
		{
			ExplorableRoomLogic.instance.fogController.onFoglevelChange -= FoglevelChanged;
		}
	}
}
