/*
 * Fetches the list of game server instances in a coroutine and reports it through a callback. The
 * URL comes from a GameVersion's API URL and server version. After the request yields, each
 * element of the JSON array response becomes a GameServer, and onComplete receives the list and an
 * error string.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GameServer
{
    public string name;
    public string ip;
    public int port;
    public int onlinePlayers;

    public GameServer(string name, string ip, int port, int onlinePlayers)
    {
        this.name = name;
        this.ip = ip;
        this.port = port;
        this.onlinePlayers = onlinePlayers;
    }

    public static IEnumerator FetchInstancesCoroutine(GameVersion gv, GameServerFetchDelegate onComplete)
    {
        List<GameServer> servers = new List<GameServer>();
        string error = null;

        // Example: a ServerVersion of "1.5" appends "/server/v1.5/instances" to the API URL.
        string serverInstancesUrl = gv.aetherlightApiUrl + "/server/v" + gv.ServerVersion + "/instances";

        Debug.Log("Fetching server instances from apiUrl=" + serverInstancesUrl);
        Log.TrackInfo("GameServer", "Fetching server instances from apiUrl=" + serverInstancesUrl);

        WWW www = new WWW(serverInstancesUrl);

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            JSONArray responseArray = JSON.Parse(www.text).AsArray;

            foreach (JSONNode node in responseArray)
            {
                servers.Add(new GameServer(node["name"], node["ip"], node["port"].AsInt, node["onlinePlayers"].AsInt));
            }
        }
        else
        {
            error = www.error;
        }

        // On failure the list is empty and error holds the request error; on success error stays
        // null.
        if (onComplete != null)
        {
            onComplete(servers, error);
        }

        yield break;
    }

    public delegate void GameServerFetchDelegate(List<GameServer> onComplete, string error);
}
