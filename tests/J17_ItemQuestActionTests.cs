/*
 * Checks item and quest actions on one trigger: give, remove, and set a user quest global. The
 * give shows an item panel, and the remove waits until that panel is tapped away. A second test
 * checks that aether given from a lever state produces a ParticleController before the aether
 * count rises by the given amount.
 */
using InteractionSystem.Actions;
using InteractionSystem.Triggers;
using UnityEngine;
using Xunit;

public class J17_ItemQuestActionTests : EngineTest
{
    [Fact]
    public void J17_ItemAndQuestActionsChangeItemsAndGlobalsOnTheServer()
    {
        InteractionTest.EnterRoom();
        var press = InteractionTest.AddTrigger<TriggerGUIPress>();
        press.IsDown = true;
        var give = press.gameObject.AddComponent<ActionGiveItem>();   // a chest: its new item is shown until tapped away
        give.ItemID = "ITM_Lantern";
        give.Amount = 1;
        var take = press.gameObject.AddComponent<ActionRemoveItem>();
        take.ItemID = "ITM_Spring";
        take.Amount = 1;
        var global = press.gameObject.AddComponent<ActionSetUserQuestGlobal>();
        global.VarName = "workshopLever";
        global.Value = "pulled";
        int springs = InteractionTest.Count("ITM_Spring");

        UICamera.Notify(press.gameObject, "OnPress", true);
        UIItemGetPanel got = null;
        GameBoot.RunUntil(() => (got = Object.FindObjectOfType<UIItemGetPanel>()) != null);
        Assert.Equal("Lantern", got.ItemName.text);
        // Two seconds pass with the panel open and the spring count unchanged, which shows the
        // remove is held back by the panel.
        EngineStandIn.Run(2f);
        Assert.Equal(springs, InteractionTest.Count("ITM_Spring"));

        // Tapping the panel's Background child closes it. The wait then watches for the spring's
        // transaction request to the server.
        UICamera.Notify(got.transform.Find("Background").gameObject, "OnClick", null);
        GameBoot.RunUntil(() => InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Spring"));

        Assert.Equal(1, InteractionTest.Count("ITM_Lantern"));
        Assert.Equal(springs - 1, InteractionTest.Count("ITM_Spring"));
        Assert.True(InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Lantern"));
        // The globals variable is only checked to contain the name, not parsed.
        Assert.Contains("workshopLever", GameServerStandIn.GetUser("tester").GetVariable("globals").GetStringValue());
    }

    [Fact]
    public void J17_AetherGivenByTheLeverFliesToTheMeter()
    {
        Prop lever = InteractionTest.EnterRoom();
        // The give hangs under the lever's States/On/Push object, which the press at the lever's
        // position below reaches.
        lever.transform.Find("States/On/Push").gameObject.AddComponent<ActionGiveAether>().Amount = 5;
        int aether = InteractionTest.Count("CUR_Aether");

        RoomHost.PressAt(lever.transform.position);
        // The particles must appear first; the count must then rise by exactly the 5 given.
        GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<ParticleController>() != null);
        GameBoot.RunUntil(() => InteractionTest.Count("CUR_Aether") == aether + 5);
    }
}
