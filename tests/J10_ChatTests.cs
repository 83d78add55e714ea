/*
 * Grants chat permission at login and makes each CHAT_MESSAGE come back to the room as a "TLK:"
 * line. It then checks that a typed line, a typed emote command and an emote picked on the HUD
 * button all appear in the chat box, and that another user's typing flag, her line and her "EMO:"
 * emote show under her charName. PressReturn presses Return on one frame and releases it on the
 * next; the first press opens the chat, and a press with text in the field sends it.
 */
using System.Collections.Generic;
using Xunit;

public class J10_ChatTests : EngineTest
{
    [Fact]
    public void J10_TypedLinesAndEmotesAreSentAndRoomLinesAndTypingShowWithTheSendersName()
    {
        GameServerStandIn.LoginVariables["permission"] = PermissionCode.Chat;
        // the chat server broadcasts a player's line to his room as a "TLK:" message
        GameServerStandIn.OnExtension("CHAT_MESSAGE", (p, u) => { GameServerStandIn.Say(u.Name, "TLK:" + p.GetUtfString("MESSAGE")); return null; });
        RoomHost.EnterDefaultRoom();

        PressReturn(); // opens the chat
        UIChatPanel chat = UnityEngine.Object.FindObjectOfType<UIChatPanel>();
        chat.chatInput.value = "Hello there";
        // "Hello there" is 11 characters, and the counter shows them against a limit of 100.
        Assert.Equal("11/100", chat.characterCounter.text);
        PressReturn();
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("You say \"Hello there\""), 5f);

        // an emote typed as a command (the emotes ship in Data/Emotes), then one picked on the HUD's emote button
        UIChatPanel.TryOpenChat(true).chatInput.value = "/wave";
        PressReturn();
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("You wave."), 5f);
        UnityEngine.Transform emoteButton = UIGamePanelManager.Instance.TheHUD.EmoteButtons.transform.Find("EmotesButton");
        UICamera.Notify(emoteButton.gameObject, "OnPress", true);
        UICamera.Notify(emoteButton.Find("Emote1").gameObject, "OnPress", true);
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("You dance."), 5f);

        GameServerStandIn.AddUser("ann", "NML_Workshop");
        // The chat box shows her charName, "Ann", rather than her user name.
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "spawnPointSet", true }, { "charName", "Ann" }, { "avatar", RoomHost.Avatar } });
        GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<RemotePlayer>() != null, 5f);
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "chatting", true } });
        GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<RemotePlayer>().transform.Find("Typing/Dots").gameObject.activeSelf, 5f);
        GameServerStandIn.Say("ann", "TLK:Anyone here?");
        // A line ending in a question mark is expected as "asks", where the player's own plain
        // line above reads "say".
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("Ann asks \"Anyone here?\""), 5f);
        GameServerStandIn.Say("ann", "EMO:wave /Ann/ //");
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("Ann waves."), 5f);
    }

    /// <summary>
    /// A key held down for one frame and released on the next gives the input one complete press.
    /// </summary>
    static void PressReturn()
    {
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Return, true);
        UnityEngine.EngineStandIn.Tick(GameBoot.Frame);
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Return, false);
        UnityEngine.EngineStandIn.Tick(GameBoot.Frame);
    }
}
