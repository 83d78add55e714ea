/*
 * Has an NPC speak the next entry of its speech array each time a battle move is selected, one
 * entry per selection, in array order, until the array runs out.
 */
using System;
using UnityEngine;

public class VictoriaSpoutsVitriol : MonoBehaviour
{

    public SimpleNPCPlayer npc;
    private UIBanterPanel panel;
    public string[] speechArray;
    private int turnNumber;
    private int stringNumber;
    private UIBanterPanel speechBubble;

    private void Start()
    {
        Initialisation();
    }

    private void Initialisation()
    {
        Subscription();
        // With three entries, the fourth selection onward says nothing.
        turnNumber = speechArray.Length;
    }

    private void Subscription()
    {
        Battle.BattleRoomLogic.Instance.OnMoveSelected.Subscribe(npcSpeaks);
    }

    private void npcSpeaks(Battle.OnMoveSelectedDetails details)
    {
        if (stringNumber < turnNumber)
        {
            npc.Speak(speechArray[stringNumber], DialogOptions.Originator.npc);

            stringNumber++;
        }
    }
}
