/*
 * Shakes the battle camera by adding several independent shakes together each frame. AddShake
 * pushes a CameraShakeDetails onto a list, and every Update sets the position to the one captured
 * in Start plus a random offset from each active shake. Each shake counts its shake value down
 * over time and is dropped from the list once it has run out.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CameraShakeDetails
{
    /// <summary>
    /// shake is a countdown, shakeAmount is the radius of the random offset and decreaseFactor is
    /// how fast the countdown falls per second, e.g. shake 0.5 with decreaseFactor 1 jitters for
    /// about half a second.
    /// </summary>
    public CameraShakeDetails(float shake, float shakeAmount, float decreaseFactor)
    {
        this.shake = shake;
        this.shakeAmount = shakeAmount;
        this.decreaseFactor = decreaseFactor;
    }

    public float shake;
    public float shakeAmount;
    public float decreaseFactor;
}

public class BattleRoomCamera : MonoBehaviour {
	

    private List<CameraShakeDetails> stackedCameraShakes = new List<CameraShakeDetails>();

    /// <summary>
    /// Captured once in Start; each frame overwrites the transform from it, so any other movement
    /// of the camera is undone on the next Update.
    /// </summary>
    Vector3 originalPosition;

    public void Start()
    {
        originalPosition = transform.position;
    }

    public void Update()
    {
        CameraUpdate();

    }

    bool needsPrune = false;
    public void CameraUpdate()
    {
        transform.position = originalPosition + CalculateCombinedCameraShake();
    }

    /// <summary>
    /// Sine offset with amplitude 0.1 on z and 0.2 on y and a period of about 21 seconds (2π /
    /// 0.3).
    /// </summary>
    private Vector3 CameraBob()
    {
        Vector3 cameraBob = new Vector3();
        cameraBob.z = 0.1f * Mathf.Sin(Time.time * 0.3f);
        cameraBob.y = 0.2f * Mathf.Sin(Time.time * 0.3f);
        return cameraBob;
    }

    public void AddShake(CameraShakeDetails cameraShakeDetails)
    {
        stackedCameraShakes.Add(cameraShakeDetails);
        
    }

    private void PruneShakeList()
    {
        List<CameraShakeDetails> tempList = new List<CameraShakeDetails>();
        foreach (var item in stackedCameraShakes)
        {
            if (item.shake > 0) tempList.Add(item);
        }
        stackedCameraShakes = tempList;
    }

    private Vector3 CalculateCombinedCameraShake()
    {
        Vector3 totalShake = new Vector3();

        foreach (var item in stackedCameraShakes)
        {
            totalShake += CalculateCameraShake(item);
        }

        // Pruning runs after the loop so the list is not replaced while it is being enumerated; an
        // expired entry adds a zero offset in the frame it is found.
        if (needsPrune) PruneShakeList();

        return totalShake;
    }

	private Vector3 CalculateCameraShake(CameraShakeDetails details)
    {   
        Vector3 cameraShake = new Vector3();

        if (details.shake > 0)
        {
           cameraShake = Random.insideUnitSphere * details.shakeAmount;
           // The countdown drops after the offset is taken, so a shake just above zero still moves
           // the camera for one last frame.
           details.shake -= Time.deltaTime * details.decreaseFactor;
        }
        else
        {
            cameraShake = Vector3.zero;
            needsPrune = true;
        }

        return cameraShake;
    }
}
