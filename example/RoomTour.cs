// The host's part of a short tour of the room: another user, a chat line, the lever, the quest and a dialogue.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;

static class RoomTour
{
    // What the server keeps in a user's "avatar" variable.
    const string Avatar = "<config gen=\"M\"><slot id=\"Body\"><uitem itemkey=\"BODY_StarterRags\" count=\"0\"><details /></uitem></slot>"
        + "<slot id=\"Head\"><uitem itemkey=\"HEAD_Normal\" count=\"0\"><details /></uitem></slot></config>";

    // What the player says after using the lever (the prop's default chatter in its definition).
    const string LeverChatter = "<prop key=\"PRP_Lever\"><beldarel name=\"Default\" key=\"DLG_Lever_Default\">"
        + "<node id=\"0\" type=\"Start\"><out nodeId=\"1\"/></node>"
        + "<node id=\"1\" type=\"Dialogue\"><text>The lever is stiff. What now?</text><choice nodeId=\"2\">Oil it</choice><choice nodeId=\"3\">Leave it</choice></node>"
        + "<node id=\"2\" type=\"Dialogue\"><text>Much smoother.</text><out nodeId=\"3\"/></node><node id=\"3\" type=\"End\"/></beldarel></prop>";

    // Before the login: what the server stand-in must answer.
    public static void Prepare()
    {
        // Given to the logging-in user; the same string is ann's avatar below.
        GameServerStandIn.LoginVariables["avatar"] = Avatar;
        // Gives the logging-in user the chat permission, which the chat steps below rely on.
        GameServerStandIn.LoginVariables["permission"] = PermissionCode.Chat;
        // the chat server broadcasts a player's line to his room as a "TLK:" message
        GameServerStandIn.OnExtension("CHAT_MESSAGE", (p, u) => { GameServerStandIn.Say(u.Name, "TLK:" + p.GetUtfString("MESSAGE")); return null; });
        // Answers every prop definition request with one definition, LeverChatter, whatever was
        // asked for.
        GameServerStandIn.OnExtension("GET_PROP_DEFINITIONS", (p, u) => { var a = new SFSObject(); a.PutUtfStringArray("PROPS", new[] { LeverChatter }); return a; });
    }

    // In the room: a person's clicks, and other users through the server stand-in.
    public static void Run()
    {
        // ann's client, her room loaded, sets the variables every client sets there
        Console.WriteLine("Host: ann joins the workshop");
        // ann is added straight into NML_Workshop; her remote player only appears once her
        // variables arrive on the next line.
        GameServerStandIn.AddUser("ann", "NML_Workshop");
        // The position values are doubles, as they are sent for every client's "x", "y", "z" and
        // "rot".
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "spawnPointSet", true }, { "charName", "Ann" }, { "avatar", Avatar }, { "x", 4.0 }, { "y", 0.0 }, { "z", 1.0 }, { "rot", 0.0 }, { "battling", false } });
        // Ann() returns null until a RemotePlayer for ann exists, so this waits up to 5 s for it
        // to be spawned.
        Until(() => Ann() != null, 5f);
        Console.WriteLine("  remote player Ann at " + Ann().position);

        Console.WriteLine("Host: ann walks to (1, 0, 5)");
        // Only the position changes; her other variables stay as set.
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "x", 1.0 }, { "y", 0.0 }, { "z", 5.0 } });
        // The remote player has arrived when it is within 0.5 units of the target.
        Until(() => Vector3.Distance(Ann().position, new Vector3(1, 0, 5)) < 0.5f, 5f);
        Console.WriteLine("  remote player Ann at " + Ann().position);

        Console.WriteLine("Host: alice presses Enter, types \"Hello there\" and presses Enter; ann says \"Anyone here?\"");
        // The first Return opens the chat panel; the wait gives it up to 1 s to appear.
        Host.PressReturn();
        Until(() => UnityEngine.Object.FindObjectOfType<UIChatPanel>() != null, 1f);
        UIChatPanel chat = UnityEngine.Object.FindObjectOfType<UIChatPanel>();
        chat.chatInput.value = "Hello there";
        // The second Return sends the typed line; the CHAT_MESSAGE handler in Prepare broadcasts
        // it back as a "TLK:" message.
        Host.PressReturn();
        GameServerStandIn.Say("ann", "TLK:Anyone here?");
        // Waiting for ann's line, said after alice's, means both lines have reached the chat box
        // before it is printed.
        Until(() => UIChatBox.instance.textBox.text.Contains("Anyone here?"), 5f);
        Console.WriteLine("  chat box: " + UIChatBox.instance.textBox.text.Trim().Replace("\n", " | "));

        // Kept so the task can be compared before and after the lever is used.
        QuestSystem.Quest quest = QuestSystem.QuestManager.Instance.MainQuest;
        Console.WriteLine("  quest " + quest.QuestKey + ", task " + quest.CurrentTask.key + " \"" + quest.CurrentTask.name + "\"");
        Prop lever = ExplorableRoomLogic.instance.FindProp("NML_Workshop_Lever");
        Console.WriteLine("Host: alice clicks the lever (state " + lever.stateMachine.CurrentState.StateName + ")");
        Host.PressAt(lever.transform.position);
        // Waits up to 10 s for both the lever to reach "Off" and the quest to move past task T1.
        Until(() => lever.stateMachine.CurrentState.StateName == "Off" && quest.CurrentTask.key != "T1", 10f);
        // Looks through every extension request so far for a transaction whose JSON contains the
        // text "Off" anywhere.
        bool sent = GameServerStandIn.ExtensionRequests.Any(r => r.Cmd == "UPDATE_USER_TRANSACTION" && r.Params.ToJson().Contains("Off"));
        Console.WriteLine("  lever state " + lever.stateMachine.CurrentState.StateName + (sent ? ", sent in a transaction" : ", NOT sent"));
        Console.WriteLine("  quest task T1 " + (quest.tasks[0].IsCompleted ? "completed" : "open") + ", now task " + quest.CurrentTask.key + " \"" + quest.CurrentTask.name + "\"");

        // Waits for the lever's chatter to show in a banter dialogue with at least one choice
        // active.
        Until(() => Dialog() != null && Dialog().choices.Choices.Any(c => c.gameObject.activeSelf), 5f);
        UIChoice[] choices = Dialog().choices.Choices.Where(c => c.gameObject.activeSelf).ToArray();
        Console.WriteLine("  dialogue: \"" + Dialog().phrase.Label.text + "\" choices: " + string.Join(", ", choices.Select(c => "[" + c.label.text + "]")));
        Console.WriteLine("Host: alice clicks [" + choices[0].label.text + "]");
        EngineStandIn.Run(1f);
        UICamera.Notify(choices[0].gameObject, "OnClick", null);
        EngineStandIn.Run(0.5f);
        // The null-conditional prints empty quotes if no banter dialogue is open any more after
        // the choice.
        Console.WriteLine("  dialogue: \"" + Dialog()?.phrase.Label.text + "\"");

        // the new task's briefing rings on the communicator
        UIDialog briefing = UIGamePanelManager.Instance.TheHUD.UICommunicator.dialogUI;
        // The briefing counts as ringing once the communicator's dialogue is active in the
        // hierarchy with a choice to click.
        Until(() => briefing.gameObject.activeInHierarchy && briefing.choices.Choices.Any(c => c.gameObject.activeSelf), 5f);
        choices = briefing.choices.Choices.Where(c => c.gameObject.activeSelf).ToArray();
        Console.WriteLine("  communicator: \"" + briefing.phrase.Label.text + "\" choices: " + string.Join(", ", choices.Select(c => "[" + c.label.text + "]")));
        Console.WriteLine("Host: alice clicks [" + choices[0].label.text + "]");
        EngineStandIn.Run(1f);
        UICamera.Notify(choices[0].gameObject, "OnClick", null);
        // The briefing is done when its dialogue is no longer active in the hierarchy.
        Until(() => !briefing.gameObject.activeInHierarchy, 5f);
        // Icons with no quest are left out.
        Console.WriteLine("  quest icons: " + string.Join(", ", UIGamePanelManager.Instance.TheHUD.UIQuestIcons.GetComponentsInChildren<UIQuestIconController>().Where(i => i.Quest != null).Select(i => i.Quest.QuestKey)));

        Console.WriteLine("Host: alice presses Enter, types \"/wave\" and presses Enter, then picks the second emote on the emote button; ann waves");
        // Counts the chat lines so far, so only the lines added by the emote steps are printed at
        // the end.
        int lines = UIChatBox.instance.textBox.text.Trim().Split('\n').Length;
        Host.PressReturn();
        Until(() => UnityEngine.Object.FindObjectOfType<UIChatPanel>() != null, 1f);
        chat = UnityEngine.Object.FindObjectOfType<UIChatPanel>();
        chat.chatInput.value = "/wave";
        Host.PressReturn();
        Transform emotes = UIGamePanelManager.Instance.TheHUD.EmoteButtons.transform.Find("EmotesButton");
        UICamera.Notify(emotes.gameObject, "OnPress", true);
        // With the emote button still held, the press moves on to its Emote1 child.
        UICamera.Notify(emotes.Find("Emote1").gameObject, "OnPress", true);
        // The "EMO:" message from ann is expected to appear in the chat box as "Ann waves.", which
        // the wait checks for.
        GameServerStandIn.Say("ann", "EMO:wave /Ann/ //");
        Until(() => UIChatBox.instance.textBox.text.Contains("Ann waves."), 5f);
        Console.WriteLine("  chat box: " + string.Join(" | ", UIChatBox.instance.textBox.text.Trim().Split('\n').Skip(lines)));

        Console.WriteLine("Host: alice clicks the mission board");
        // "Level" is the name Host gives the room's instance, so the board is looked up under it.
        GameObject board = GameObject.Find("Level/MissionBoard");
        Host.Click(board);
        Until(() => UnityEngine.Object.FindObjectOfType<UIMissionBoardPanel>() != null, 5f);
        EngineStandIn.Run(0.5f);
        Console.WriteLine("  mission board offers: " + string.Join(", ", UnityEngine.Object.FindObjectOfType<UIMissionBoardPanel>().GetComponentsInChildren<UIBoardWidget>().Select(w => w.QuestTitleLabel.text)));
        // A second click on the board is expected to close the panel the first one opened.
        Host.Click(board);
        Until(() => UnityEngine.Object.FindObjectOfType<UIMissionBoardPanel>() == null, 5f);
        Console.WriteLine("  mission board closed with a second click");
    }

    // Jasper in the workshop: his intro splash, his line of the quest, and the quest handed in from the HUD.
    public static void MeetJasper()
    {
        // Kept so the wait at the end can tell when a different main quest has taken its place.
        QuestSystem.Quest quest = QuestSystem.QuestManager.Instance.MainQuest;
        Prop jasper = ExplorableRoomLogic.instance.FindProp("NPC_Jasper");
        Console.WriteLine("Host: alice clicks Jasper");
        Host.PressAt(jasper.transform.position);
        UINpcSplashPanel splash = null;
        // The assignment inside the condition keeps the splash panel found.
        Until(() => (splash = UnityEngine.Object.FindObjectOfType<UINpcSplashPanel>()) != null, 10f);
        Console.WriteLine("  splash: " + splash.nameLabel.text + ", " + splash.taglineLabel.text);
        Until(() => Dialog() != null && Dialog().choices.Choices.Any(c => c.gameObject.activeSelf), 10f);
        UIChoice[] choices = Dialog().choices.Choices.Where(c => c.gameObject.activeSelf).ToArray();
        Console.WriteLine("  dialogue: \"" + Dialog().phrase.Label.text + "\" choices: " + string.Join(", ", choices.Select(c => "[" + c.label.text + "]")));
        // Takes the second choice, so an index out of range is thrown if fewer than two choices
        // are active.
        Console.WriteLine("Host: alice clicks [" + choices[1].label.text + "]");
        EngineStandIn.Run(1f);
        UICamera.Notify(choices[1].gameObject, "OnClick", null);
        // Waits up to 5 s for the next line, the one containing "door".
        Until(() => Dialog() != null && Dialog().phrase.Label.text.Contains("door"), 5f);
        Console.WriteLine("  dialogue: \"" + Dialog().phrase.Label.text + "\"");
        Console.WriteLine("Host: alice taps the dialogue on");
        EngineStandIn.Run(1f);
        // Clicking the dialogue's fullscreen collider moves it on past that line.
        UICamera.Notify(Dialog().fullscreenCollider.gameObject, "OnClick", null);

        // the completed quest is handed in from the HUD
        UISideQuestCompletePanel completed = null;
        Until(() => (completed = UnityEngine.Object.FindObjectOfType<UISideQuestCompletePanel>()) != null, 10f);
        Console.WriteLine("  quest complete: " + completed.QuestTitleLabel.text + ", rewards: RP " + completed.rewardsManager.rpReward.amountLabel.text + ", "
            + string.Join(", ", completed.rewardsManager.itemRewards.Where(i => i.gameObject.activeSelf).Select(i => i.UserItem.defn.name + " x" + i.UserItem.Count)));
        // Waits up to 10 s until there is a main quest with a different key from the one handed
        // in.
        Until(() => QuestSystem.QuestManager.Instance.MainQuest != null && QuestSystem.QuestManager.Instance.MainQuest.QuestKey != quest.QuestKey, 10f);
        Console.WriteLine("  next quest " + QuestSystem.QuestManager.Instance.MainQuest.QuestKey + ", RP " + Item.ItemManager.Instance.RP.Count);
    }

    /// <summary>
    /// Null until a RemotePlayer with a user named "ann" exists.
    /// </summary>
    static RemotePlayer Ann() =>
        UnityEngine.Object.FindObjectsOfType<RemotePlayer>().FirstOrDefault(p => p.user != null && p.user.Name == "ann");

    /// <summary>
    /// The dialogue of the first banter panel whose dialogue is active, or null if none is, so
    /// callers check for null before reading it.
    /// </summary>
    static UIDialog Dialog() =>
        UnityEngine.Object.FindObjectsOfType<UIBanterPanel>().Select(b => b.dialogUI).FirstOrDefault(d => d != null && d.gameObject.activeInHierarchy);

    static void Until(Func<bool> done, float seconds)
    {
        // Ticks 1/30 s frames until the condition holds or the time runs out, e.g. about 30 frames
        // for 1 s.
        for (float t = 0; t < seconds && !done(); t += 1f / 30f)
            EngineStandIn.Tick(1f / 30f);
        // Checks once more after the last frame and throws, so a step that never happens stops the
        // tour.
        if (!done()) throw new TimeoutException("the host waited in vain");
    }
}
