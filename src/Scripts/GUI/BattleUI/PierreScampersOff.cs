/*
 * Has an NPC call out and walk to a set escape position whenever a battle move is selected while
 * the target is below 70% health.
 */
using System;
using UnityEngine;

public class PierreScampersOff : MonoBehaviour
{
    private UIBanterPanel panel;
    public SimpleNPCPlayer pierre;
    public Transform escapePos;
    private UIBanterPanel speechBubble;

    private void Start()
    {
        Initialisation();
    }

    private void Initialisation()
    {
        Subscription();

    }

    private void Subscription()
    {
        Battle.BattleRoomLogic.Instance.OnMoveSelected.Subscribe(PierreRejoices);
    }

    private void PierreRejoices(Battle.OnMoveSelectedDetails details)
    {
        // HealthPercentage is compared as a fraction, so a target at 0.65 triggers the escape and
        // one at 0.7 does not.
        if (details.target.HealthPercentage < 0.7)
        {
            pierre.Speak("Now's my chance!", DialogOptions.Originator.npc);
            pierre.MoveToTarget(escapePos);
        }

        Debug.Log("CALLED");
    }
}
