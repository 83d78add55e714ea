using System.Collections.Generic;
using InteractionSystem.Manager;
using InteractionSystem.Triggers;
using UnityEngine;
using Xunit;

public class J12_PropTests : EngineTest
{
    [Fact]
    public void J12_RoomPropEntersItsStateAndSendsItsChangeInATransaction()
    {
        Prop lever = InteractionTest.EnterRoom();
        Assert.Equal("On", lever.stateMachine.CurrentState.StateName);
        Assert.False(lever.transform.Find("States/Off").gameObject.activeSelf);

        // Subscribed before the failing state change, so its error is caught.
        var errors = InteractionTest.Errors();
        lever.ChangeState("Off");
        // A state change goes to the server as a transaction carrying state="Off".
        GameBoot.RunUntil(() => InteractionTest.Sent("UPDATE_USER_TRANSACTION", "state=\"Off\""));
        Assert.True(lever.transform.Find("States/Off").gameObject.activeSelf);
        // The prop cache, keyed by the prop's path, holds the new state.
        Assert.Equal("Off", PropManager.Instance.GetCachedProp(lever.Path).GetString("state"));

        // The workshop quest hears the prop's state change and moves on from its first task.
        GameBoot.RunUntil(() => QuestSystem.QuestManager.Instance.MainQuest.CurrentTask.key == "T2");

        // The state machine reports the unknown state; the prop then fails on its missing state (caught where actions run it).
        Record.Exception(() => lever.ChangeState("Broken"));
        Assert.Contains(errors, e => e.Contains("unknown state [Broken]"));
    }
}

// Helpers for the interaction-system tests: the default room with its lever prop (PRP_Lever, "On" in its config).
public static class InteractionTest
{
    public static Prop EnterRoom()
    {
        RoomHost.EnterDefaultRoom();
        // Cleared so Sent sees only requests made after entering the room.
        GameServerStandIn.ExtensionRequests.Clear();
        return ExplorableRoomLogic.instance.FindProp("NML_Workshop_Lever");
    }

    // A trigger object (under a prop's current state, or alone), as a level designer adds one; its actions and conditions go beside it.
    public static T AddTrigger<T>(Prop prop = null) where T : Trigger
    {
        var go = new GameObject(typeof(T).Name);
        // Without a prop the trigger stays at the scene root.
        if (prop != null)
            go.transform.parent = prop.stateMachine.CurrentState.transform;
        return go.AddComponent<T>();
    }

    public static int Count(string itemKey)
    {
        var item = Item.ItemManager.Instance.GetUserItem(itemKey);
        // An item the player does not own counts as 0.
        return item != null ? item.Count : 0;
    }

    public static List<string> Errors()
    {
        var errors = new List<string>();
        // The handler is never removed, so the list keeps collecting errors from later code too.
        Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Error) errors.Add(text); };
        return errors;
    }

    public static bool Sent(string cmd, string text)
    {
        // Unescaping the JSON lets text with quotes, such as state="Off", match without
        // backslashes.
        return GameServerStandIn.ExtensionRequests.Exists(r => r.Cmd == cmd && System.Text.RegularExpressions.Regex.Unescape(r.Params.ToJson()).Contains(text));
    }
}
