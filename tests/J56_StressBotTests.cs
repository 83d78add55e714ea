/*
 * Starts one bot per test and checks the server-side results against the actions list the bot
 * records. The first bot is followed through connect, login and room entry, and then its position,
 * avatar and chat. The second bot's login is refused with the not-recognised error, which leads to
 * a registration request.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Through the stress bots' start (example/StressBots.cs): the host's objects, the game's settings and data.
public class J56_StressBotTests : EngineTest
{
    [Fact]
    public void J56_Bot_logs_in_enters_a_room_moves_dresses_and_chats()
    {
        StressBots host = StressBots.StartBots(new[] { "bot1" }, 1f, 0f)[0];
        // Runs for up to 20 seconds, until "shrug" appears in the recorded actions.
        GameBoot.RunUntil(() => host.actions.Contains("shrug"), 20f);

        // The first seven actions must come in exactly this order.
        Assert.Equal(new[] { "initialiseSmartFox", "connect_attempt", "connect", "login_attempt", "login", "room_attempt", "room" },
            host.actions.Take(7));
        var user = GameServerStandIn.GetUser("bot1");
        // Passes if the bot's user is in either of these two rooms.
        Assert.Contains(new[] { "NML_Workshop", "NML_BeachEngine" }, room => GameServerStandIn.GetRoom(room).ContainsUser(user));
        Assert.True(user.ContainsVariable("x") && user.ContainsVariable("avatar"));
        Assert.Contains("MASK_Goggles", user.GetVariable("avatar").GetStringValue());
        Assert.Contains(GameServerStandIn.ExtensionRequests, r => r.Cmd == "CHAT_MESSAGE" && r.User == "bot1"
            && r.Params.GetUtfString("MESSAGE") == "Chuck Norris Rocks!");
    }

    [Fact]
    public void J56_Unrecognised_bot_logs_in_to_the_login_zone_and_registers()
    {
        // The server refuses the "bot2" login with the not-recognised error before the bot starts.
        GameServerStandIn.RefuseLogin("bot2", StressBotData.ERROR_NOT_RECOGNISED);
        StressBots host = StressBots.StartBots(new[] { "bot2" }, 1f, 0f)[0];
        GameBoot.RunUntil(() => host.actions.Contains("register_attempt"), 5f);
        // One more second of engine time, so that any action added after registration would make
        // the exact comparison below fail.
        EngineStandIn.Run(1f);

        // Skips the first three actions and then expects exactly two login attempts followed by
        // one registration attempt.
        Assert.Equal(new[] { "login_attempt", "login_attempt", "register_attempt" }, host.actions.Skip(3));
        Assert.Contains(GameServerStandIn.ExtensionRequests, r => r.Cmd == "USER_REGISTRATION" && r.User == "bot2"
            && r.Params.GetUtfString("USERNAME") == "bot2");
    }
}
