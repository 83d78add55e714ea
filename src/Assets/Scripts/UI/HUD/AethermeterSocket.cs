/*
 * Defines a HUD socket on the aether meter that runs a type-specific action when it is asked to
 * consume aether. Its action runs only if the socket is available. init binds the action for the
 * socket's type to clickEvent. The pointer handlers drive the glow on drag and pass presses to the
 * HUD's aether meter. The extension marks which socket types work only inside an explorable room.
 */
using System;
using InteractionSystem.Actions;
using UnityEngine;

public static class AethermeterSocketExtensions
{
    public static bool IsOnlyUsableInExplorableRoom(this AethermeterSocket.SocketType type)
    {
        return (type == AethermeterSocket.SocketType.Map);
    }
}

public class AethermeterSocket : MonoBehaviour, Item.IAetherConsumerMB
{
    public AethermeterSocketGlow glow;

    public delegate void SocketEvent();

    /// <summary>
    /// Starts as an empty handler, so invoking it is never a null call even when init adds nothing.
    /// </summary>
    public event SocketEvent clickEvent = () => { }; //Set in function based on Socket Type

    public float cost;

    public enum SocketType
    {
        None,
        Dreamweaver,
        Map,
        Socket3,
        Socket4
    }

    public SocketType type;

    private BoxCollider collider;

    public event SocketEvent newSocketEarntEvent = () => { };

    private UISprite spriteIcon;

    /// <summary>
    /// False outside an explorable room for room-only types such as Map; otherwise it depends on
    /// whether the player's items include this socket type.
    /// </summary>
    public bool Available
    {
        get
        {
            if ((ExplorableRoomLogic.instance == null) && type.IsOnlyUsableInExplorableRoom()) return false;

            return Item.ItemManager.Instance.PlayerHas(type);
        }
    }

    public void init()
    {
        collider = GetComponent<BoxCollider>();
        spriteIcon = GetComponent<UISprite>();

        if (collider)
        {
            collider.enabled = true;
        }

        // SetFunction returns null for every type except Map, and adding null leaves the event
        // unchanged. Each call to init appends the handler again.
        clickEvent += SetFunction(type);
    }

    private void OnDragOver(GameObject g)
    {
        // Dragging over an unavailable socket shows no glow, but dragging out always stops it.
        if (!Available) return;

        Debug.Log("Start glow");
        glow.StartGlow(true);
    }

    private void OnDragOut(GameObject g)
    {
        glow.StartGlow(false);
    }

    private void OnPress(bool isDown)
    {
        if (UIGamePanelManager.Instance != null)
            UIGamePanelManager.Instance.TheHUD.UIAetherMeter.OnPress(isDown);
    }

    /// <summary>
    /// Never takes any aether: the leftover is always the full amount and no meter update is
    /// requested. The return value only reports whether the socket action ran.
    /// </summary>
    public bool TryConsumeAether(float aetherAmount, out float amountLeftover, out bool needToUpdateAether)
    {
        amountLeftover = aetherAmount;
        needToUpdateAether = false;

        if (Available)
        {
            clickEvent();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps a socket type to its action; only Map has one.
    /// </summary>
    private SocketEvent SetFunction(SocketType type)
    {
        switch (type)
        {
            case SocketType.Map:
                return new SocketEvent(OpenMap);
        }

        return null;
    }

    private void OpenMap()
    {
        Item.ItemManager.Instance.TryUseFunctionalItem("ITM_Map");
    }
}
