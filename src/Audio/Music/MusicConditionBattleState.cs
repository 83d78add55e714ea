/*
 * Tracks one chosen battle phase, Win, Lose or Leaving. The condition is met when BattleRoomLogic
 * enters the matching state type and fails when it leaves that state.
 */
using Battle;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class MusicConditionBattleState : MusicCondition
{
    public enum BattleState
    {
        Win,
        Lose,
        Leaving,
    }

    public BattleState state;

    protected override void Initialise()
    {
        StartCoroutine(WaitForBattleLogic());
    }

    IEnumerator WaitForBattleLogic()
    {
        // Subscribes only after the battle room exists; Initialised stays false until then.
        while (!BattleRoomLogic.IsCreated)
        {
            yield return null;
        }

        BattleRoomLogic.Instance.OnBattleStateEnter += BattleStateEnter;
        BattleRoomLogic.Instance.OnBattleStateExit += BattleStateExit;

        base.Initialise();
    }

    public void BattleStateEnter(Type stateType)
	{
        if (MatchesBattleState(stateType))
		{
            TriggerConditionMet();
		}
    }

    public void BattleStateExit(Type stateType)
	{
        if (MatchesBattleState(stateType))
        {
            // The exit reaches the playlist only when canFail is true.
            TriggerConditionFail();
        }
    }

    /// <summary>
    /// Maps each state type to one enum value. For example, ShowingLoseBattleState matches only
    /// when state is Lose. Any other state type never matches.
    /// </summary>
    bool MatchesBattleState(Type stateType)
	{
        if (stateType == typeof(ShowingWinBattleState))
		{
            if (state == BattleState.Win)
            {
                return true;
            }
            else return false;
        }
        else if (stateType == typeof(ShowingLoseBattleState))
        {
            if (state == BattleState.Lose)
            {
                return true;
            }
            else return false;
        }
        else if (stateType == typeof(LeavingBattleState))
        {
            if (state == BattleState.Leaving)
            {
                return true;
            }
            else return false;
        }
        return false;
    }

    private void OnDestroy()
    {
        // Unsubscribes only if the battle room still exists.
        if (BattleRoomLogic.IsCreated)
        {
            BattleRoomLogic.Instance.OnBattleStateEnter -= BattleStateEnter;
            BattleRoomLogic.Instance.OnBattleStateExit -= BattleStateExit;
        }
    }
}
