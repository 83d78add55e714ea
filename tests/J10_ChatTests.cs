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
        Assert.Equal("11/100", chat.characterCounter.text);
        PressReturn();
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("You say \"Hello there\""), 5f);

        // emote definitions (no loader fills them in this code) and the emote typed as a command
        UIChatBox.emotes["/wave"] = new UIChatBox.EmoteCommand { command = "/wave", FS1PNoTarget = "you wave.", TPNoTarget = "{0} waves." };
        UIChatPanel.TryOpenChat(true).chatInput.value = "/wave";
        PressReturn();
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("You wave."), 5f);

        GameServerStandIn.AddUser("ann", "NML_Workshop");
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "spawnPointSet", true }, { "charName", "Ann" }, { "avatar", RoomHost.Avatar } });
        GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<RemotePlayer>() != null, 5f);
        GameServerStandIn.SetUserVariables("ann", new Dictionary<string, object> { { "chatting", true } });
        GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<RemotePlayer>().transform.Find("Typing/Dots").gameObject.activeSelf, 5f);
        GameServerStandIn.Say("ann", "TLK:Anyone here?");
        GameBoot.RunUntil(() => UIChatBox.instance.textBox.text.Contains("Ann asks \"Anyone here?\""), 5f);
    }

    static void PressReturn()
    {
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Return, true);
        UnityEngine.EngineStandIn.Tick(GameBoot.Frame);
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Return, false);
        UnityEngine.EngineStandIn.Tick(GameBoot.Frame);
    }
}
