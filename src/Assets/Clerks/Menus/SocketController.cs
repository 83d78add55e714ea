/*
 * Shows or hides one object per socket type, based on whether the player has that type. Start
 * initialises each listed socket, builds the type-to-object map and applies a first refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocketController : MonoBehaviour
{
    public List<AethermeterSocket> Sockets = new List<AethermeterSocket>();
    private Dictionary<AethermeterSocket.SocketType, GameObject> Elements = new Dictionary<AethermeterSocket.SocketType, GameObject>();
    public GameObject transformDreamweaver;
    public GameObject transformMap;
    public GameObject transformSocket3;
    public GameObject transformSocket4;
    private bool ready = false;

    void Start()
    {
        foreach(AethermeterSocket socket in Sockets)
        {
            socket.init();
        }
        this.init();
        this.RefreshSockets();
    }

    /// <summary>
    /// The ready flag keeps Dictionary.Add from throwing on a second run, since Add rejects
    /// duplicate keys.
    /// </summary>
    private void init()
    {
        if (this.ready) return;
        Elements.Add(AethermeterSocket.SocketType.Dreamweaver, transformDreamweaver);
        Elements.Add(AethermeterSocket.SocketType.Map, transformMap);        
        Elements.Add(AethermeterSocket.SocketType.Socket3, transformSocket3);
        Elements.Add(AethermeterSocket.SocketType.Socket4, transformSocket4);
        this.ready = true;
    }

    /// <summary>
    /// A socket type missing from the map makes the indexer in EnableElement throw; when two
    /// sockets share a type, the later one's result sticks.
    /// </summary>
    public void RefreshSockets()
    {
        foreach(AethermeterSocket socket in Sockets)
        {
            this.EnableElement(socket.type, Item.ItemManager.Instance.PlayerHas(socket.type));
        }
    }

    private void EnableElement(AethermeterSocket.SocketType socket, bool enable)
    {
        // Builds the map lazily, so a refresh that arrives before Start still finds its entries.
        if (!this.ready) this.init();
        this.Elements[socket].SetActive(enable);
    }
}
