/*
 * Attaches triggers to the lever's current state, its Off state or a loose object, each with an
 * ActionGiveItem beside it, and judges whether a trigger fired by the user's item count. The cases
 * cover a pressed trigger limited to one run, proximity and click volumes, a fog check, a realtime
 * timer, and a default item response that must stay quiet. Each test reads the count after
 * entering the room, so only the change caused by the trigger is compared.
 */
using System.Reflection;
using InteractionSystem.Triggers;
using UnityEngine;
using Xunit;

public class J13_TriggerTests : EngineTest
{
    [Fact]
    public void J13_PressedTriggerRunsItsActionsOnlyAsOftenAsAllowed()
    {
        Prop lever = InteractionTest.EnterRoom();
        var press = InteractionTest.AddTrigger<TriggerGUIPress>(lever);
        press.IsDown = true;
        // With an amount of 2 and one allowed run, the count must end at cogs + 2; had the second
        // press also run, it would reach cogs + 4.
        press.AllowedCount = 1;
        var give = press.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Cog";
        give.Amount = 2;
        give.ShowPlayer = false;
        int cogs = InteractionTest.Count("ITM_Cog");

        UICamera.Notify(press.gameObject, "OnPress", true);
        // Waiting until the item change is sent ensures the first run is complete before the
        // second press.
        GameBoot.RunUntil(() => InteractionTest.Sent("UPDATE_USER_TRANSACTION", "ITM_Cog"));
        UICamera.Notify(press.gameObject, "OnPress", true);
        // The second press is given a full second, so a late extra run would also show in the
        // count.
        UnityEngine.EngineStandIn.Run(1f);

        Assert.Equal(cogs + 2, InteractionTest.Count("ITM_Cog"));
    }

    [Fact]
    public void J13_ProximityTriggerRunsWhenThePlayerWalksInAndClickTriggerWhenTheMouseIsPressedOnIt()
    {
        Prop lever = InteractionTest.EnterRoom();
        int cogs = InteractionTest.Count("ITM_Cog");
        Volume<TriggerProximity>(lever, new Vector3(6, 0, 1), 2); // on the floor, where clicks go through it (Ignore Raycast)
        // Layer 0 is Default, so a mouse ray hits this box's collider, unlike the proximity box on
        // Ignore Raycast.
        var clickable = Volume<TriggerClick>(lever, new Vector3(0, 1, 1), 0);

        // a press on the floor inside the volume, which NGUI delivers to its fall-through object, the player: he walks in
        RoomHost.PressAt(new Vector3(6, 0, 1));
        GameBoot.RunUntil(() => InteractionTest.Count("ITM_Cog") == cogs + 1, 10f);

        // Mouse button 0 is held for one frame over the clickable box; the count must reach cogs +
        // 2, one cog from each volume.
        Input.mousePosition = Camera.main.WorldToScreenPoint(clickable.transform.position);
        Input.SetMouseButton(0, true);
        EngineStandIn.Tick(GameBoot.Frame);
        Input.SetMouseButton(0, false);
        GameBoot.RunUntil(() => InteractionTest.Count("ITM_Cog") == cogs + 2, 5f);
    }

    // A level designer's trigger object under the prop's state: a box at a place that gives a cog.
    static T Volume<T>(Prop prop, Vector3 position, int layer) where T : Trigger
    {
        var go = new GameObject(typeof(T).Name) { layer = layer };
        go.transform.parent = prop.stateMachine.CurrentState.transform;
        go.transform.position = position;
        go.AddComponent<BoxCollider>();
        var give = go.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Cog";
        give.Amount = 1;
        // Each firing adds exactly one cog, so the count tells how many times the volumes have
        // fired.
        give.ShowPlayer = false;
        return go.AddComponent<T>();
    }

    [Fact]
    public void J13_FogTriggerFiresWhenTheRoomsFogIsOutsideItsRange()
    {
        InteractionTest.EnterRoom();
        var fog = InteractionTest.AddTrigger<TriggerCheckFogLevels>();
        // With checkWithinRange false, the trigger fires when the fog lies outside 0.5 to 1, and
        // the test expects the room's fog to be outside that range without any change.
        fog.checkWithinRange = false;
        fog.fogRange = new UnityEngine.Vector2(0.5f, 1f);
        var give = fog.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Spring";
        give.ShowPlayer = false;
        int springs = InteractionTest.Count("ITM_Spring");

        GameBoot.RunUntil(() => InteractionTest.Count("ITM_Spring") == springs + 1);
    }

    [Fact]
    public void J13_RealtimeTriggerWaitsItsIntervalInSeconds()
    {
        Prop lever = InteractionTest.EnterRoom();
        var realtime = new GameObject("Realtime").AddComponent<TriggerRealtime>();
        // Parented under the Off state, not the current "On" state, so the timer only starts once
        // the lever switches Off.
        realtime.transform.parent = lever.transform.Find("States/Off");
        foreach (string interval in new[] { "minTriggerInterval", "maxTriggerInterval" })
            typeof(TriggerRealtime).GetField(interval, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(realtime, 2f);
        var give = realtime.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Cog";
        give.ShowPlayer = false;
        int cogs = InteractionTest.Count("ITM_Cog");

        // The player pulls the lever into its "Off" state, whose timer then starts: a cog comes 2 seconds later.
        RoomHost.PressAt(lever.transform.position);
        GameBoot.RunUntil(() => lever.stateMachine.CurrentState.StateName == "Off", 10f);
        // The five-second wait covers the two-second interval after the switch.
        GameBoot.RunUntil(() => InteractionTest.Count("ITM_Cog") > cogs, 5f);
    }

    [Fact]
    public void J13_APlainInteractionWithAPropDoesNotFireItsDefaultItemResponse()
    {
        Prop lever = InteractionTest.EnterRoom();
        var response = InteractionTest.AddTrigger<TriggerDefaultItemResponse>(lever);
        var give = response.gameObject.AddComponent<ActionGiveItem>();
        give.ItemID = "ITM_Cog";
        give.ShowPlayer = false;
        int cogs = InteractionTest.Count("ITM_Cog");

        // The player walks to the lever with no item chosen: it is pushed, and the response for a used item stays quiet.
        RoomHost.PressAt(lever.transform.position);
        GameBoot.RunUntil(() => lever.stateMachine.CurrentState.StateName == "Off", 10f);
        // One more second after the switch gives a late firing time to show up; the count must
        // stay unchanged.
        EngineStandIn.Run(1f);
        Assert.Equal(cogs, InteractionTest.Count("ITM_Cog"));
    }
}
