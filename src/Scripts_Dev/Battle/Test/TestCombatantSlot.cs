/*
 * Editor-set description of one test combatant: player or NPC, which bundles to load for it,
 * whether it attacks, which slot it targets and which resolution visuals it plays.
 */
using UnityEngine;
using Battle;


public class TestCombatantSlot : MonoBehaviour 
{
    
    
	public enum CombatantType { Player, NPC }

	public enum Gender { Male, Female }

	public CombatantType combatantType = CombatantType.NPC;
	public bool displayGizmos = true;
	public TestCombatantSlot mainTarget;

	public bool attack;
    

	public VisualResolutionAsset resolution;

	public Bundles.BundleKey npcBundle;
	public Bundles.BundleKey playerBodyKey;
	public Bundles.BundleKey playerWeaponKey;

	public Gender gender;

}
