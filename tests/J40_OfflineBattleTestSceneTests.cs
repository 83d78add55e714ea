using Battle;
using Bundles;
using UnityEngine;
using Xunit;

public class J40_OfflineBattleTestSceneTests : EngineTest
{
    static TestCombatantSlot Slot(string team, string name)
    {
        var slot = new GameObject(name).AddComponent<TestCombatantSlot>();
        // A team object is created for the first slot of a team name, and later slots reuse it.
        slot.transform.parent = (GameObject.Find(team) ?? new GameObject(team, typeof(TestCombatantTeam))).transform;
        slot.npcBundle = new BundleKey(BundleType.Npc, "NPC_Automaton");
        return slot;
    }

    [Fact]
    public void J40_PlayingARoundOfflineStrikesTheTarget()
    {
        // The test scene as laid out: an attacking NPC slot in team A aimed at the NPC slot of team B.
        var attacker = Slot("Team_A", "A1");
        var target = Slot("Team_B", "B1");
        attacker.attack = true;
        attacker.mainTarget = target;
        attacker.resolution = ScriptableObject.CreateInstance<VisualResolutionAsset>();
        // One impact, named hit, lands 0.4 s into the attack.
        attacker.resolution.resolution = VisualResolution.FromXml(Xml.XMLNodeHandler.convert("<visuals type=\"NPC\" et=\"1\"><ipList><imp n=\"hit\" t=\"0.4\"/></ipList></visuals>"));
        EngineStandIn.Tick(0.02f); // the teams gather their slots

        var scene = new GameObject("TestResolutionPlayer").AddComponent<TestResolutionPlayer>();
        scene.Team_A = attacker.GetComponentInParent<TestCombatantTeam>();
        scene.Team_B = target.GetComponentInParent<TestCombatantTeam>();
        scene.delayBetweenAttacks = 0.1f;
        EngineStandIn.Run(0.5f); // Start builds both combatants and their avatars load

        // The coroutine is started by its name, so renaming PlayOutRound breaks this line without
        // a compile error.
        scene.StartCoroutine("PlayOutRound"); // what the scene's "Play" button starts
        EngineStandIn.Run(3f);

        // Only the target takes the hit; the attacker is left undamaged.
        Assert.True(target.GetComponentInChildren<Animator>().GetBool("Damage"));
        Assert.False(attacker.GetComponentInChildren<Animator>().GetBool("Damage"));
    }
}
