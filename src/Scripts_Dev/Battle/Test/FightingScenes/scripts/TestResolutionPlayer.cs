/*
 * Test driver that spawns two teams of combatants and replays attack visuals between them. Start
 * turns each team's slots into view controllers. Player slots get a default avatar config with the
 * slot's body and weapon, and NPC slots get a minimal NPC state built from their bundle key. The
 * GUI Play button runs a round, Team A attacking and then Team B, optionally looping; Die plays
 * the death animation on everyone. In each team turn every attacking slot's player is prepared in
 * parallel. All must be ready before any plays, attacks start delayBetweenAttacks apart, and the
 * turn ends once every one has ended.
 */
using Battle;
using Item;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TestResolutionPlayer : MonoBehaviour
{
    public float delayBetweenAttacks = 0.5f;
    public bool loop;

    public TestCombatantTeam Team_A;
    public TestCombatantTeam Team_B;

    private Dictionary<TestCombatantSlot, CombatantViewController> Team_A_Dictionary = new Dictionary<TestCombatantSlot, CombatantViewController>();
    private Dictionary<TestCombatantSlot, CombatantViewController> Team_B_Dictionary = new Dictionary<TestCombatantSlot, CombatantViewController>();

    void Start()
    {
        // If either team has no combatants, nothing is spawned, and Play and Die then work on
        // empty dictionaries.
        if (Team_A.combatants.Count == 0 || Team_B.combatants.Count == 0)
        {
            return;
        }

        Team_A_Dictionary = CreateTeamDictionary(Team_A);
        Team_B_Dictionary = CreateTeamDictionary(Team_B);
    }

    Dictionary<TestCombatantSlot, CombatantViewController> CreateTeamDictionary(TestCombatantTeam team)
    {
        var teamDictionary = new Dictionary<TestCombatantSlot, CombatantViewController>();

        foreach (var slot in team.combatants)
        {
            CombatantViewController avatar;
            
            if(slot.combatantType == TestCombatantSlot.CombatantType.Player)
            {
                // CreateDefault takes true for a male slot. The body and weapon assignments below
                // then set entries in the default item slots.
                var avatarConfig = AvatarConfig.CreateDefault(slot.gender == TestCombatantSlot.Gender.Male);
                avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Body] = new UserItem(slot.playerBodyKey.InnerKey, 0);
                
                // A weapon key starting with GNT goes into the gauntlet slot, and any other key
                // goes into melee. Substring needs the key to be at least three characters long.
                if (slot.playerWeaponKey.InnerKey.Substring(0, 3) == "GNT")
                {
                    avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Gauntlet] = new UserItem(slot.playerWeaponKey.InnerKey, 0);
                }
                else
                {
                    avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Melee] = new UserItem(slot.playerWeaponKey.InnerKey, 0);
                }

                avatar = OfflineCombatantViewController.CreatePlayableCombatant(avatarConfig, slot.transform);
            }
            else
            {
                var npcState = CreateDebugNpcState(slot.npcBundle.InnerKey);
                avatar = CombatantViewController.CreateNonPlayableCombatant(npcState, slot.transform);
            }

            teamDictionary.Add(slot, avatar);
        }

        return teamDictionary;
    }

    void OnGUI()
    {
        if (GUILayout.Button("Play"))
        {
            // Each press starts an independent round, so pressing during a round runs two at once.
            StartCoroutine(PlayOutRound());
        }

        if (GUILayout.Button("Die"))
        {
            foreach (var member in Team_A_Dictionary)
            {
                member.Value.Avatar.PlayAnimation("Die", false);
            }
            foreach (var member in Team_B_Dictionary)
            {
                member.Value.Avatar.PlayAnimation("Die", false);
            }
        }
    }
    IEnumerator PlayOutRound()
    {
        yield return StartCoroutine(PlayOutTeamRound(Team_A_Dictionary, Team_B_Dictionary));

        yield return StartCoroutine(PlayOutTeamRound(Team_B_Dictionary, Team_A_Dictionary));

        // Looping starts a fresh PlayOutRound coroutine after both teams finish, and this one then
        // ends.
        if (loop)
        {
            StartCoroutine(PlayOutRound());
        }
    }

    IEnumerator PlayOutTeamRound(Dictionary<TestCombatantSlot, CombatantViewController> team, Dictionary<TestCombatantSlot, CombatantViewController> otherTeam)
    {
        var teamResolutionPlayers = new List<VisualResolutionPlayer>();
        
        var teamViewControllers = team.Values.ToList();
        var otherTeamViewControllers = otherTeam.Values.ToList();

        foreach (var playerCSlot in team.Keys)
        {
            if (playerCSlot.attack)
            {
                CombatantViewController target;

                // The main target is looked up in the opposing team first, then in the attacker's
                // own team. A slot whose target is in neither team is skipped.
                if (otherTeam.ContainsKey(playerCSlot.mainTarget))
                {
                    target = otherTeam[playerCSlot.mainTarget];
                }
                else if (team.ContainsKey(playerCSlot.mainTarget))
                {
                    target = team[playerCSlot.mainTarget];
                }
                else
                {
                    continue;
                }

                // MoveCombatants gets the attacker, its whole team, the target and the whole
                // opposing team.
                var moveCombatants = new MoveCombatants(team[playerCSlot], teamViewControllers, target, otherTeamViewControllers);

                // The visual data comes from the slot's resolution asset rather than a real move
                // result.
                var moveRecord = MoveRecord.DEBUG_CreateWithVisuals(playerCSlot.resolution.resolution);

                teamResolutionPlayers.Add(new VisualResolutionPlayer(moveCombatants, moveRecord, true));
            }
        }

        foreach (var player in teamResolutionPlayers)
        {
            // All players prepare at once, each with 30f passed in. The next loop waits until
            // every one reports Ready.
            StartCoroutine(player.GetReadyCoroutine(30f));
        }

        foreach (var player in teamResolutionPlayers)
        {
            // Polls once per frame. A player that never becomes Ready holds up the whole turn.
            while (!player.Ready)
                yield return null;
        }

        foreach (var player in teamResolutionPlayers)
        {
            // Starts are staggered. With 3 attackers and a 0.5 s delay they begin at 0, 0.5 and
            // 1.0 s, and one more 0.5 s wait follows before the Ended checks.
            StartCoroutine(player.Play(30f));
            yield return new WaitForSeconds(delayBetweenAttacks);
        }

        foreach (var player in teamResolutionPlayers)
        {
            while (!player.Ended)
                yield return null;
        }
    }

    /// <summary>
    /// Builds a minimal state with id 0, the given NPC key and an empty behaviour element, then
    /// passes it to the NonPlayableCombatantState constructor.
    /// </summary>
    static NonPlayableCombatantState CreateDebugNpcState(string innerKey)
    {
        var stateObject = new SFSObject();

        stateObject.PutInt("id", 0);
        stateObject.PutUtfString("npcKey", innerKey);
        stateObject.PutUtfString("behaviour", "<behaviour/>");

        return new NonPlayableCombatantState(stateObject);
    }
}
