/*
 * Cutscene action that applies the assigned RenderSettingsDef when run; the field must be set,
 * since it is used without a check.
 */
using UnityEngine;
using CinemaDirector;
using System;
using Item;
using InteractionSystem.Actions;
using QuestSystem;

[CutsceneItem("Room", "SetRenderSettings", CutsceneItemGenre.CameraItem)]
public class ActionSetRenderSettings : InteractionSystem.Actions.Action
{
    public RenderSettingsDef newRenderSettings;

    protected override void DoActionImpl(InteractionContext context)
    {
        newRenderSettings.ApplyRenderSettings();
    }
}
