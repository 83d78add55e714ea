// The start: a console host doing Unity's part for the game's scripts. It loads the login scene
// (the scenes are not written, so it creates the objects that scene holds from their view files),
// pumps frames, types the name and password given into the login page and clicks through to the
// game; the game's own Debug.Log lines show what happens.
//   dotnet run --project example -- <name> <password> [seconds]
// (or the stress bots' start, example/StressBots.cs: dotnet run --project example -- --bots <name> ...)
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const float Frame = 1f / 30f;

    static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "--bots")
        {
            return StressBots.Run(args);
        }
        string name = args.Length > 0 ? args[0] : "";
        string password = args.Length > 1 ? args[1] : "";
        float seconds = args.Length > 2 ? float.Parse(args[2]) : 60f;

        RoomTour.Prepare();
        ItemTour.Prepare();
        SceneManager.sceneLoaded += (scene, mode) => Host.CreateSceneObjects(scene.name);
        SceneManager.LoadScene(Host.LoginScene);

        bool typed = false, played = false;
        for (float t = 0; t < seconds; t += Frame)
        {
            EngineStandIn.Tick(Frame);
            MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
            if (!typed && menu != null && Host.LoginZoneReady(menu))
            {
                typed = true;
                Host.TypeAndClickLogin(menu, name, password);
            }
            else if (typed && !played && menu != null && menu.Pages.CurrentPage == (int)PageType.CharacterSelect)
            {
                played = true;
                Host.Click(menu.transform.Find("Pages/CharacterSelect/PlayButton").gameObject);
            }
            else if (typed && !played && menu != null && Host.LoginRefused(menu))
            {
                Console.WriteLine("Login screen says: " + Host.Message(menu));
                return 1;
            }
            else if (played && Host.InRoom())
            {
                EngineStandIn.Run(2f);
                Console.WriteLine("In room " + GameCore.Instance.CurrentRoomObject.RoomKey + " as " + GameCore.Instance.Username);
                RoomTour.Run();
                ItemTour.Run();
                return 0;
            }
        }
        Console.WriteLine("Stopped after " + seconds + " s, status " + (GameCore.IsCreated ? GameCore.Instance.Status.ToString() : "none"));
        return 2;
    }
}
