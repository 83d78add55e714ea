/*
 * Shows the joined room's aetherLevel room variable as a ripple shader level. Start subscribes to
 * room variable updates, reads maxAetherLevel once and sets the ripple without animation. Later
 * changes to aetherLevel trigger a refresh that tweens. With global fog, the shown level is
 * aetherLevel / maxAetherLevel shaped by GetRippleLevel. Without fog, any positive level shows a
 * small fixed ripple.
 */
using Sfs2X;
using Sfs2X.Util;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Core;
using System.Collections.Generic;
using System.Collections;
using Xml;
using UnityEngine;
using System.Linq;
using System;
using BeldaRel;

public class AetherLevelShieldMeter : MonoBehaviour{
    public RippleShader ripple;
    float aetherLevel;
    float maxAetherLevel;

    #region Unity Methods
    void Start()
    {
        Singleton<GameCore>.Instance.SmartFox.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVarsUpdate);

        // maxAetherLevel is read only here; if the variable is absent it stays 0.
        RoomVariable variable = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("maxAetherLevel");
        if (variable != null)
            maxAetherLevel = float.Parse(variable.GetDoubleValue().ToString());
        
        ripple.level = 0;

        RefreshAetherLevels(false);
    }
    #endregion

    #region Private Methods
    private void OnRoomVarsUpdate(BaseEvent sfsEvt)
    {
        if (sfsEvt.Params.Contains("changedVars"))
        {
            // changedVars lists the names of changed variables, and each occurrence of aetherLevel
            // triggers a tweened refresh.
            foreach (object var in sfsEvt.Params["changedVars"] as ArrayList)
            {
                if (var.ToString() == "aetherLevel")
                {
                    RefreshAetherLevels(true);
                }
            }
        }
    }

    private void RefreshAetherLevels(bool tween)
    {
        RoomVariable variable = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
        // When the variable is missing, the previous aetherLevel is kept.
        if (variable != null)
        {
            float level = float.Parse(variable.GetDoubleValue().ToString());

            // In case the server sends a negative value, clamp to zero
            aetherLevel = Mathf.Max(level, 0);
        }
        
        if (ripple != null)
        {
            if (ExplorableRoomLogic.instance.fogController.IsGlobalFog(true)) 
            {
                if (tween)
                {   
                    SetAetherLevelToChangeOverTime(aetherLevel / maxAetherLevel, 0.25f);
                }
                else
                {
                    ripple.level = GetRippleLevel(aetherLevel / maxAetherLevel);
                }               
            }       
            else
            {
                // If fog not on but the player has an aether level show a little smudge
                if (aetherLevel > 0)
                {
                    // GetRippleLevel(0.01) gives 0.01^0.65 ≈ 0.05, which clamps up to 0.15.
                    ripple.level = GetRippleLevel(0.01f);
                }
                else
                {
                    ripple.level = 0;
                }
            }
        }
    }
    #endregion

    #region Public Methods
    public void SetAetherLevelToChangeOverTime(float newValue, float speed)
    {
        // Stopping all coroutines first cancels any running interpolation, so the new one starts
        // from the ripple's current level.
        this.StopAllCoroutines();
        this.StartCoroutine(AetherLevelInterpolation(newValue, speed));
    }

    IEnumerator AetherLevelInterpolation(float newValue, float speed)
    {
        float startValue = ripple.level;
        float endValue = GetRippleLevel(newValue);
        float t = 0;
        // The per-frame step is fixed from the first frame's deltaTime. With speed 0.25 at 1/60 s,
        // t grows about 0.0042 per frame, roughly 240 frames in all. Mathf.Lerp clamps t, so the
        // frame where t passes 1 lands on endValue.
        float transSpeed = speed * Time.deltaTime;

        while (t <= 1)
        {
            t += transSpeed;
            Mathf.Clamp(t, 0, 1);

            ripple.level = Mathf.Lerp(startValue, endValue, t);
            yield return 0;
        }
    }
    #endregion

    /// <summary>
    /// Zero maps to zero. Any other level is raised to the power 0.65 and clamped to the range 0.15
    /// to 1. Example: 0.5 gives about 0.637, while inputs above 1 give 1.
    /// </summary>
    private float GetRippleLevel(float level)
    {
        if (level == 0)
            return 0;

        level = Mathf.Pow(level, 0.65f);

        return Mathf.Clamp(level, 0.15f, 1);
    }
}
