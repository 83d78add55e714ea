using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioMultiPointVolumeController : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] private float volumeMultiplier = 1f;

    [SerializeField] private string soundGroup;
    [SerializeField] private AnimationCurve volumeCurve;

    private Transform player;

    private List<Vector3> audioPoints = new List<Vector3>();

    private const float UpdateFrequency = 0.15f;

    public bool IsRunning { get; set; }

    private void Start()
    {
        // Get all positions
        foreach (Transform child in transform)
        {
            // Positions are captured once here, so moving a child later has no effect on volume.
            audioPoints.Add(child.position);
        }

        // Setting IsRunning to false ends the loop for good; setting it true again does not
        // restart the coroutine.
        IsRunning = true;
        StartCoroutine(VolumeUpdateCoroutine());
    }

    private IEnumerator VolumeUpdateCoroutine()
    {
        // Wait for explorable room to be ready as we won't get the local player until then
        while (ExplorableRoomLogic.instance.IsReady == false)
        {
            yield return new WaitForSeconds(UpdateFrequency);
        }

        // Wait for local player to be within the world (triggered by the data from the server)
        while (ExplorableRoomLogic.instance.localPlayer == null)
        {
            yield return new WaitForSeconds(UpdateFrequency);
        }
        player = ExplorableRoomLogic.instance.localPlayer.transform;

        // Loop while running
        while (IsRunning)
        {
            // With no child points the distance stays float.MaxValue, and the curve is evaluated
            // there.
            float multiplier = volumeCurve.Evaluate(CalculateDistanceToClosestPoint());
            // The curve value is scaled by the inspector multiplier, e.g. 0.5 from the curve times
            // 0.8 gives volume 0.4.
            AudioService.Instance.SFX.ChangeVolumeOfSound(soundGroup, multiplier * volumeMultiplier);

            yield return new WaitForSeconds(UpdateFrequency);
        }
    }

    private float CalculateDistanceToClosestPoint()
    {
        float closestPoint = float.MaxValue;

        foreach (Vector3 point in audioPoints)
        {
            float distance = Vector3.Distance(point, player.position);
            if (distance < closestPoint)
            {
                closestPoint = distance;
            }
        }

        return closestPoint;
    }
}
