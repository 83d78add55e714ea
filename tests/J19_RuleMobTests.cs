/*
 * Two tests. In the first, a limit rule parsed from XML moves props registered with it into its
 * state, but no more than its max. In the second, a room mob loaded from a room variable starts a
 * battle on contact only while no repel is applied. The rule is added to PropManager before any
 * prop is attached to it, and each prop is initialised from user XML before AddPropToRule.
 */
using System.Collections.Generic;
using System.Linq;
using Bundles;
using InteractionSystem.Manager;
using InteractionSystem.Manager.Rules;
using UnityEngine;
using Xml;
using Xunit;

public class J19_RuleMobTests : EngineTest
{
    [Fact]
    public void J19_LimitRuleMovesPropsOfItsTypeIntoItsStateUpToItsCap()
    {
        InteractionTest.EnterRoom();
        var rule = Rule.FromXML(XMLNodeHandler.convert(
            "<rule key='crates' type='1' state='On' max='2' rate='1' maxTotal='5' timeFrame='1' timeFrameUnit='2' types='11'/>"),
            new GameObject("Rule"));
        // The rule must be registered before the props are attached to it below.
        PropManager.Instance.AddRules(new[] { rule });
        var crates = Enumerable.Range(0, 3).Select(i =>
        {
            // All three crates come from the lever's bundle; each gets its own key, Crate0 to
            // Crate2, and starts Off.
            var prop = BundleManager.Instance.GetSingleAsset<Prop>(Prop.CreateBundleKey("PRP_Lever"));
            Prop.InitialiseWithUserXml(null, prop, XMLNodeHandler.convert(
                "<prop key='Crate" + i + "' prefab='PRP_Lever' state='Off' rule='1' typeForLimitRule='11'/>"), "NML_Workshop");
            PropManager.Instance.AddPropToRule(prop);
            return prop;
        }).ToList();

        // The wait ends on the rule's transaction, found by its key; three more seconds then pass
        // so that any extra state changes would show.
        GameBoot.RunUntil(() => InteractionTest.Sent("UPDATE_USER_TRANSACTION", "key=\"crates\""));
        EngineStandIn.Run(3f);

        // Of three crates, exactly two may be On, which is the rule's max='2'.
        Assert.Equal(2, crates.Count(c => c.stateMachine.CurrentState.StateName == "On"));
    }

    [Fact]
    public void J19_TouchingARoomMobStartsItsBattleUnlessRepelled()
    {
        InteractionTest.EnterRoom();
        GameServerStandIn.SetRoomVariables("NML_Workshop", new Dictionary<string, object> {
            { "mob1", "<mob key='MOB_Automaton_1' name='Automaton' typeKey='MOB_Automaton'><trans><p x='5' y='0' z='5'/></trans></mob>" } });
        Mob mob = null;
        // The mob appears after the room variable is set, so the wait needs it both found and
        // IsLoaded.
        GameBoot.RunUntil(() => (mob = Object.FindObjectOfType<Mob>()) != null && mob.IsLoaded);
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;

        CommandManager.Instance.ExecuteCommands("#ApplyRepel()");
        // The repel's own transaction must also be finished, so the walk does not start while it
        // is open.
        GameBoot.RunUntil(() => Mob.IsGlobalRepelApplied && !Requests.RequestManager.Instance.UserTransactionStack.HasTransactionInProgress);
        // a press on the ground at the mob, which NGUI delivers to its fall-through object, the player: he walks into it
        RoomHost.PressAt(mob.transform.position);
        // The player must be within 0.8 of the mob and done pathfinding, and a further second
        // passes, before the no-battle check.
        GameBoot.RunUntil(() => Vector3.Distance(player.position, mob.transform.position) < 0.8f && !player.IsPathFinding, 10f);
        EngineStandIn.Run(1f);
        Assert.False(mob.InBattle);

        CommandManager.Instance.ExecuteCommands("#RemoveRepel()");
        // Once the repel is removed, the player is still at the mob, and the battle must start
        // within 10 seconds with no further press.
        GameBoot.RunUntil(() => mob.InBattle, 10f);
    }
}
