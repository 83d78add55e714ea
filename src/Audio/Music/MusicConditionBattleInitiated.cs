/*
 * Triggers the playlist when the explorable room raises its battle event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicConditionBattleInitiated : MusicCondition
{
    protected override void Initialise()
    {
        StartCoroutine(WaitForExplorableRoom());
    }

    IEnumerator WaitForExplorableRoom()
    {
        // Waits until the room exists and reports ready before it subscribes.
        while (ExplorableRoomLogic.instance == null || !ExplorableRoomLogic.instance.IsReady)
        {
            yield return null;
        }
        yield return null; //one frame after to ensure all the explorable room logic has initialised.
        ExplorableRoomLogic.instance.onBattle += BattleInitiated;

        // Initialised becomes true only after the subscription is in place.
        base.Initialise();
    }

    private void BattleInitiated()
	{
        TriggerConditionMet();
	}

    private void OnDestroy()
    {
        // Unsubscribes only if the room still exists when this object is destroyed.
        if(ExplorableRoomLogic.instance)
        {
            ExplorableRoomLogic.instance.onBattle -= BattleInitiated;
        }
    }
}
