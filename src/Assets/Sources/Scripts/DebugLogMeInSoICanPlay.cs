/*
 * Logs in when play starts and moves to an explorable room once login, items and quests are ready.
 * Start hands off to Execute with no context. DoActionImpl fills in the credentials and zone and
 * then logs in, and Update polls for readiness.
 */
using UnityEngine;

using InteractionSystem.Actions;
using Item;
using QuestSystem;
using Transition;

public class DebugLogMeInSoICanPlay : Action
{
    public string user;
    public string pass;
    public string zone;

    void Start()
    {
        if (Application.isPlaying)
        {
            Execute(null);            
        }
    }

    void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (Singleton<GameCore>.Instance.Status == GameStatus.LoggedIn &&
            ItemManager.Instance.IsReady &&
            QuestManager.Instance.Ready)
        {
            // Called on every frame in which all three conditions hold.
            TransitionManager.GoToExplorableRoom(Singleton<GameCore>.Instance.GetExplorableRoomTransitionData(zone, "defaultSpawn"));
        }
    }

    protected override void DoActionImpl(InteractionContext context)
    {
        // Empty fields fall back to the credentials saved in GameCore.
        user = string.IsNullOrEmpty(user) ? GameCore.SavedUsername : user;
        pass = string.IsNullOrEmpty(pass) ? GameCore.SavedPassword : pass;

        RoomInfo roomInfo = FindObjectOfType<RoomInfo>();

        // The zone comes from the field, otherwise from the scene's RoomInfo roomID; with neither,
        // the action throws.
        zone = !string.IsNullOrEmpty(zone) ? zone : roomInfo ? roomInfo.roomID : "";

        if (string.IsNullOrEmpty(zone))
        {
            throw new UnityException("This Scene needs a RoomInfo object.");
        }

        Singleton<GameCore>.Instance.Login(zone, user, pass, null);
    }
}
