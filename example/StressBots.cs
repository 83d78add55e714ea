// The stress bots' start: the host's part for StressBot (src/Assets/Scripts/StressBot). Each bot gets a parent
// object that receives what it reports through SendMessageUpwards("actionCount", ...); the bots' StressBotData
// comes from the game's own settings (its version, the server list in Resources Data/GameServers) and the
// given percentages; the host pumps frames and prints each bot's reported actions.
//   dotnet run --project example -- --bots <name> [<name> ...] [--refuse <name>] [--chat <0..1>] [--rooms <0..1>] [--seconds <s>]
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StressBots : MonoBehaviour
{
    public const string Password = "secret";
    const float Frame = 1f / 30f;

    public string botName;
    public readonly List<string> actions = new List<string>();

    // Creates a bot for each name under its own host object and sets it going.
    public static List<StressBots> StartBots(IEnumerable<string> names, float chatPercent, float roomPercent)
    {
        var data = new StressBotData
        {
            chatPercent = chatPercent,
            roomPercent = roomPercent,
            gameVersion = GameVersion.LoadFromResources(),
            servers = GameCore.LoadServerList()
        };
        var hosts = new List<StressBots>();
        foreach (string name in names)
        {
            var host = new GameObject("StressBots " + name).AddComponent<StressBots>();
            host.botName = name;
            var bot = new GameObject("StressBot").AddComponent<StressBot>();
            bot.transform.SetParent(host.transform);
            bot.Initialize(name, Password, data);
            hosts.Add(host);
        }
        return hosts;
    }

    void actionCount(string action)
    {
        actions.Add(action);
        Console.WriteLine("Host: " + botName + " reports " + action);
    }

    // The --bots mode of the example.
    public static int Run(string[] args)
    {
        var names = new List<string>();
        float chat = 0.5f, rooms = 0.1f, seconds = 30f;
        for (int i = 1; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--refuse": GameServerStandIn.RefuseLogin(args[++i], StressBotData.ERROR_NOT_RECOGNISED); break;
                case "--chat": chat = float.Parse(args[++i]); break;
                case "--rooms": rooms = float.Parse(args[++i]); break;
                case "--seconds": seconds = float.Parse(args[++i]); break;
                default: names.Add(args[i]); break;
            }
        }
        var hosts = StartBots(names, chat, rooms);
        for (float t = 0; t < seconds; t += Frame)
        {
            EngineStandIn.Tick(Frame);
        }
        foreach (var host in hosts)
        {
            Console.WriteLine("Host: " + host.botName + " actions: " + string.Join(", ",
                host.actions.GroupBy(a => a).Select(g => g.Key + " " + g.Count())));
        }
        return 0;
    }
}
