using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class J56_StressBotTests : EngineTest
{
    // The bots' host: counts what its bots report through actionCount.
    class BotCounter : MonoBehaviour
    {
        public readonly List<string> actions = new List<string>();
        void actionCount(string action) { actions.Add(action); }
    }

    [Fact]
    public void J56_Bot_logs_in_enters_a_room_moves_dresses_and_chats()
    {
        GameServerStandIn.OnExtension("GET_ITEM_DEFINITIONS", (p, u) =>
        {
            var items = SFSArray.NewInstance();
            foreach (string key in new[] { "HAIR_Urchin", "HEAD_Normal", "HAT_Tricorn", "MASK_Goggles", "BODY_StarterRags" })
                items.AddUtfString("<item key=\"" + key + "\" cat=\"Clothes\" max=\"1\"><name>" + key + "</name></item>");
            var answer = new SFSObject();
            answer.PutUtfString("RESULT_CODE", "OK");
            answer.PutSFSArray("ITEMS", items);
            return answer;
        });
        var host = new GameObject("StressBots").AddComponent<BotCounter>();
        var bot = new GameObject("Bot").AddComponent<StressBot>();
        bot.transform.SetParent(host.transform);

        bot.Initialize("bot1", "secret", new StressBotData
        {
            chatPercent = 1f,
            roomPercent = 0f,
            gameVersion = GameVersion.LoadFromResources(),
            servers = new List<GameServer> { new GameServer("Local", "game-server-stand-in", 9933, 0) }
        });
        GameBoot.RunUntil(() => host.actions.Contains("shrug"), 20f);

        Assert.Equal(new[] { "initialiseSmartFox", "connect_attempt", "connect", "login_attempt", "login", "room_attempt", "room" },
            host.actions.Take(7));
        var user = GameServerStandIn.GetUser("bot1");
        Assert.Contains(new[] { "NML_Workshop", "NML_BeachEngine" }, room => GameServerStandIn.GetRoom(room).ContainsUser(user));
        Assert.True(user.ContainsVariable("x") && user.ContainsVariable("avatar"));
        Assert.Contains(GameServerStandIn.ExtensionRequests, r => r.Cmd == "CHAT_MESSAGE" && r.User == "bot1"
            && r.Params.GetUtfString("MESSAGE") == "Chuck Norris Rocks!");
    }
}
