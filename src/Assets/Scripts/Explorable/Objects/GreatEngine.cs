/*
 * Drives an engine object from a shared aether level that lives in the joined SmartFox room's
 * "aetherLevel" variable, while keeping a local copy. On start it reads the room's cap, pulls the
 * current level, sets the wing animation's speed from it, and listens for room variable changes
 * from other players. A donation clamps the new level, raises quest events, writes it back to the
 * room, awards RP and may briefly clear global fog. The HUD aether meter's collecting state
 * toggles a highlight particle effect.
 */
using Item;
using InteractionSystem.Actions;
using QuestSystem;
using Sfs2X.Core;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GreatEngine : MonoBehaviour
{
    /// <summary>
    /// Runs as a coroutine so it can wait for the HUD, which may not exist yet on the first frame.
    /// </summary>
    private IEnumerator Start()
    {
        // A missing "WingsAction" clip drops the animation reference, so RefreshSpeed can skip the
        // animation through its null check.
        if (!(this.greatEngineAnimation == null) && this.greatEngineAnimation.GetClip("WingsAction") == null)
        {
            this.greatEngineAnimation = null;
        }
        RoomVariable roomVariable = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("maxAetherLevel");
        // The cap must be set before the refresh calls below, because RefreshSpeed divides by it;
        // without a room value it defaults to 1000.
        this.maxAetherLevel = ((roomVariable != null) ? float.Parse(roomVariable.GetDoubleValue().ToString()) : 1000f);
        this.RefreshAetherLevels();
        this.RefreshSpeed();
        Singleton<GameCore>.Instance.SmartFox.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, new EventListenerDelegate(this.OnRoomVarsUpdate));
        // Polls once per frame until the panel manager exists.
        while (UIGamePanelManager.Instance == null)
        {
            yield return 0;
        }
        if (UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null)
        {
            UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate += new UIAetherMeter.OnCollectAetherUpdate(this.PlayerCollectAetherUpdate);
        }
        if (!string.IsNullOrEmpty(this.spinAudioGroupID))
        {
            AudioService.Instance.SFX.AddToSoundEffectsPool(this.spinAudioGroupID, Requests.RequestType.SoundEffectBundleDefault);
        }
        yield break;
    }

    private void OnDisable()
    {
        if (UIGamePanelManager.Instance != null && UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null)
        {
            UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate -= new UIAetherMeter.OnCollectAetherUpdate(this.PlayerCollectAetherUpdate);
        }
    }

    private void Debug_Reset()
    {
        RoomVariable variable = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
        if (variable != null)
        {
            string str = "[AETHER] Server aether at time of reset ";
            float num = float.Parse(variable.GetDoubleValue().ToString());
            Debug.Log(str + num.ToString());
        }
        List<RoomVariable> list = new List<RoomVariable>();
        list.Add(new SFSRoomVariable("aetherLevel", 0.0));
        Singleton<GameCore>.Instance.SendRoomVariablesUpdate(new SetRoomVariablesRequest(list, Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom));
        this.RefreshAetherLevels();
    }

    private void PlayerCollectAetherUpdate(bool collecting)
    {
        // Plays the highlight while the player is collecting aether and stops it otherwise;
        // nothing happens without a highlight assigned.
        if (this.highlightOnCollectingAether != null)
        {
            if (collecting)
            {
                this.highlightOnCollectingAether.Play();
                return;
            }
            this.highlightOnCollectingAether.Stop();
        }
    }

    /// <summary>
    /// Returns the part of the amount that was not taken: all of it when the amount is zero or
    /// negative, otherwise 0. For example, 12.7 is applied in full to the level but GiveRP and the
    /// quest events receive 12.
    /// </summary>
    public float DonateAether(float amount)
    {
        RoomFogController fogController = ExplorableRoomLogic.instance.fogController;
        // Resyncs with the server value before adding, unless the fog controller reports a local
        // override; with no fog controller the local copy is used as is.
        if (fogController != null && !fogController.UsingLocalOverride)
        {
            this.RefreshAetherLevels();
        }
        if (amount <= 0f)
        {
            Debug.Log("[AETHER] Attempting to donate nothing! Not exactly a donation if you ask me. . . Returning.");
            return amount;
        }
        Debug.Log("[AETHER] " + amount + " Aether donated to engine.");
        this.UpdateAetherLevel(amount);
        Debug.Log("[AETHER] Aether recieved successfully! Aether level = " + this.aetherLevel);
        this.RefreshSpeed();
        this.GiveRP((int)amount);
        if (fogController != null && fogController.IsGlobalFog(true))
        {
            fogController.SetFogToZeroThenReturnToNormal();
        }
        return 0f;
    }

    /// <summary>
    /// Locks the player, waits one second, then keeps the camera's current height and depth but
    /// takes the engine target's x. It holds for the blend-in time, the focus time and the default
    /// blend-back time together (1 + 1.5 + 1 gives 3.5 seconds), then blends back and unlocks.
    /// </summary>
    private IEnumerator FocusCameraOnEngine()
    {
        ExplorableRoomLogic.instance.SetPlayerLock(true);
        yield return new WaitForSeconds(1f);
        Vector3 position = ExplorableRoomLogic.instance.playerCamera.transform.position;
        this.cameraSettings.PositionTarget.position = new Vector3(this.cameraSettings.PositionTarget.position.x, position.y, position.z);
        ExplorableRoomLogic.instance.playerCamera.BlendToTarget(this.cameraSettings, false);
        if (!string.IsNullOrEmpty(this.spinAudioGroupID))
        {
            AudioService.Instance.SFX.PlaySound(this.spinAudioGroupID, base.transform, 1f, 0f, true);
        }
        yield return new WaitForSeconds(this.cameraSettings.TimeToSwitch + this.cameraFocusTime + ExplorableRoomLogic.instance.playerCamera.DefaultCameraSettings.TimeToSwitch);
        ExplorableRoomLogic.instance.playerCamera.BlendToTarget(null, -1f, iTween.EaseType.easeInOutSine);
        ExplorableRoomLogic.instance.SetPlayerLock(false);
        yield break;
    }

    /// <summary>
    /// Adds to the local copy and clamps it to the cap, so 950 + 100 with a cap of 1000 stores
    /// 1000. The quest events go out before the room variable request.
    /// </summary>
    private void UpdateAetherLevel(float amount)
    {
        RoomVariable variable = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
        if (variable != null)
        {
            string str = "[AETHER] Server aether at time of recieve ";
            float num = float.Parse(variable.GetDoubleValue().ToString());
            Debug.Log(str + num.ToString());
        }
        this.aetherLevel = Mathf.Clamp(this.aetherLevel + amount, 0f, this.maxAetherLevel);
        RoomVariable item = new SFSRoomVariable("aetherLevel", double.Parse(this.aetherLevel.ToString()));
        List<RoomVariable> list = new List<RoomVariable>();
        list.Add(item);
        this.SendDonatedAetherQuestEvent(amount);
        Singleton<GameCore>.Instance.SendRoomVariablesUpdate(new SetRoomVariablesRequest(list, Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom));
    }

    private void SendDonatedAetherQuestEvent(float amount)
    {
        // Two quest events with the same truncated amount: "DonatedAether" and "AetherUsed".
        QuestEvent questEvent = new QuestEvent("DonatedAether", null);
        questEvent.parameters["amount"] = (int)amount;
        QuestManager.Instance.ProcessEvent(questEvent);
        questEvent = new QuestEvent("AetherUsed", null);
        questEvent.parameters["amount"] = (int)amount;
        QuestManager.Instance.ProcessEvent(questEvent);
    }

    private void GiveRP(int amount)
    {
        // Grants RP equal to the truncated donation and fires the matching particle burst from the
        // engine.
        ItemManager.Instance.AddItem("CUR_RP", amount);
        ParticleController.Fire(ParticleController.ParticleType.RP, amount, base.transform);
    }

    private void RefreshAetherLevels()
    {
        // Nothing changes when no room has been joined or the room has no "aetherLevel" variable;
        // the local value is kept.
        if (Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom != null)
        {
            RoomVariable variable = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
            if (variable != null)
            {
                float num = float.Parse(variable.GetDoubleValue().ToString());
                Debug.Log("Aether Level refresh from server [" + num + "]");
                this.aetherLevel = num;
                this.RefreshSpeed();
            }
        }
    }

    private void RefreshSpeed()
    {
        // Speed is the level as a fraction of the cap: a level of 250 with a cap of 1000 gives
        // 0.25.
        this.speed = 1f / this.maxAetherLevel * this.aetherLevel;
        if (this.greatEngineAnimation != null)
        {
            this.greatEngineAnimation["WingsAction"].speed = this.speed;
        }
    }

    private void OnRoomVarsUpdate(BaseEvent sfsEvt)
    {
        // "changedVars" holds the names of the changed variables; only a change to "aetherLevel"
        // triggers a resync.
        if (sfsEvt.Params.Contains("changedVars"))
        {
            foreach (object obj in (sfsEvt.Params["changedVars"] as ArrayList))
            {
                if (obj.ToString() == "aetherLevel")
                {
                    Debug.Log("[AETHER] Aether level has been changed by another player!");
                    this.RefreshAetherLevels();
                }
            }
        }
    }

    public Animation greatEngineAnimation;

    public bool testReset;

    public bool testDonate;

    public float testAmount;

    /// <summary>
    /// The level is clamped to the cap on donation, which keeps this fraction within 0 to 1 after a
    /// donation.
    /// </summary>
    [Range(0f, 1f)]
    public float speed;

    /// <summary>
    /// Local copy of the room's "aetherLevel", overwritten whenever the server value is refreshed.
    /// </summary>
    public float aetherLevel;

    public string spinAudioGroupID;

    private float maxAetherLevel;

    public ParticleSystem highlightOnCollectingAether;

    public float cameraFocusTime = 1.5f;

    public CutsceneCameraSettings cameraSettings;
}
