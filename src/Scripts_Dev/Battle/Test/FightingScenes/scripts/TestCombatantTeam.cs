/*
 * Runs in edit mode as well as play mode. Every frame it rebuilds combatants from the
 * TestCombatantSlot components on this object and its children, so the list follows the hierarchy.
 */
using Battle;
using Item;
using System.Collections.Generic;
using UnityEngine;
using Bundles;
using Sfs2X.Entities.Data;

[ExecuteInEditMode]
public class TestCombatantTeam : MonoBehaviour
{
    void Update()
    {
        combatants = AssignTeamMembers();
    }

    List<TestCombatantSlot> AssignTeamMembers()
    {
        var listOfPlayers = new List<TestCombatantSlot>();

        var teamMembers = GetComponentsInChildren<TestCombatantSlot>();

        foreach (var member in teamMembers)
        {
            listOfPlayers.Add(member);
        }

        return listOfPlayers;
    }

    public List<TestCombatantSlot> combatants = new List<TestCombatantSlot>();
}
