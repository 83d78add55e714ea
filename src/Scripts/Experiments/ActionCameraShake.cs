/*
 * Shakes a camera for a cutscene: with no camera set it asks the player camera to shake, otherwise
 * a coroutine jitters the given camera's local position each frame until shake runs out.
 */
using CinemaDirector;
using InteractionSystem.Actions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CutsceneItem("Camera", "Shake", CutsceneItemGenre.WaitItem)]
public class ActionCameraShake : InteractionSystem.Actions.Action
{
    public float shake = 0.5f;
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;
    public Camera camera;
    private Vector3 originalPos;

    protected override void DoActionImpl(InteractionContext context = null) 
    {
        if (camera == null)
        {
            ExplorableRoomLogic.instance.playerCamera.ShakeCamera(shake, shakeAmount, decreaseFactor);
        }
        else
        {
            // Saved so the coroutine can put the camera back when the shake ends.
            originalPos = camera.transform.localPosition;
            StartCoroutine(Shake());
        }
    }

    IEnumerator Shake()
    {
        while (shake > 0f)
        {
            camera.transform.localPosition = originalPos + UnityEngine.Random.insideUnitSphere * shakeAmount;
            // shake counts down in seconds scaled by decreaseFactor; for example, 0.5 at a factor
            // of 1 lasts about half a second.
            shake -= Time.deltaTime * decreaseFactor;
            yield return null;
        }
        shake = 0f;
        camera.transform.localPosition = originalPos;
    }
}
