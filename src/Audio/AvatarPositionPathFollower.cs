/*
 * Moves a target transform along a built path so that it follows the local player. Every 0.2
 * seconds it finds the path points nearest the player and steers the target to the nearest point,
 * or to the nearest spot on the segment between the two nearest points. The loop starts only when
 * a target, a path and built points all exist, and it first waits for the room to be ready and for
 * the local player. Setting IsRunning to false ends the loop after its current wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AvatarPositionPathFollower : MonoBehaviour
{
    public enum FollowType
    {
        ClosestPoint,
        PointBetweenTwoClosestPoints
    }

    [SerializeField]
    private AW_Path path;

    [SerializeField]
    private float moveSpeed = 4;
    [SerializeField]
    private float maxDistanceToLerp = 15;

    [SerializeField]
    private Transform target;

    private const float UpdateFrequency = 0.2f;

    [SerializeField] private FollowType followType;

    private List<Vector3> points = new List<Vector3>();
    private Transform player;

    public bool IsRunning { get; set; }

    private void Start()
    {
        IsRunning = false;

        if (target == null)
        {
            Debug.Log("AUDIO - AvatarPositionPathFollower has no target assigned. Coroutine will not be started.");
            return;
        }

        if (path == null)
        {
            Debug.Log("AUDIO - AvatarPositionPathFollower has no path assigned. Coroutine will not be started.");
            return;
        }

        points = path.builtPathPoints;
        if (points == null)
        {
            Debug.Log("AUDIO - AvatarPositionPathFollower path has no built path points. Coroutine will not be started.");
            return;
        }

        IsRunning = true;
        StartCoroutine(PositionUpdateCoroutine());
    }

    private IEnumerator PositionUpdateCoroutine()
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
            UpdatePosition();
            yield return new WaitForSeconds(UpdateFrequency);
        }
    }

    private void UpdatePosition()
    {
        int closestPoint = 0;
        float closestDistance = float.MaxValue;

        // 2nd closest
        int secondClosestPoint = 0;
        float secondClosestDistance = float.MaxValue;

        for (int i = 0; i < points.Count; i++)
        {
            float distance = Vector3.Distance(points[i], player.position);
            if (distance < closestDistance)
            {
                // A new nearest point moves the old nearest to second place; e.g. distances 5, 3,
                // 4 end with closest index 1 and second index 2.
                secondClosestPoint = closestPoint;
                secondClosestDistance = closestDistance;
                closestPoint = i;
                closestDistance = distance;
            }
            else if (distance < secondClosestDistance)
            {
                secondClosestPoint = i;
                secondClosestDistance = distance;
            }
        }

        
        Vector3 targetPoint = new Vector3();

        if (followType == FollowType.ClosestPoint)
        {
            targetPoint = points[closestPoint];
        }
        else if (followType == FollowType.PointBetweenTwoClosestPoints)
        {
            // With one point both indices are 0, so b - a is zero; the projection is then 0 and a
            // is returned.
            targetPoint = ClosestPointOnLine(points[closestPoint], points[secondClosestPoint], player.position);
        }

        // If movement is too far away, just snap to position instantly
        if (Vector3.Distance(targetPoint, target.position) > maxDistanceToLerp)
        {
            target.position = targetPoint;
        }
        else
        {
            // Each tick moves a fixed fraction of the remaining gap. With moveSpeed 4 the factor
            // is 0.8, so a 10 unit gap shrinks to 2. Lerp clamps factors above 1, which turns the
            // move into a snap.
            target.position = Vector3.Lerp(target.position, targetPoint, UpdateFrequency * moveSpeed);
        }
    }

    /// <summary>
    /// Calculates the closest point on a Vector3 line to an input Vector3
    /// </summary>
	private Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 point)
	{
		Vector3 toPoint = point - a;
		Vector3 normalized = (b - a).normalized;
		float magnitude = (b - a).magnitude;
		// The projection is the distance from a along a→b; values outside 0 to the segment length
		// are clamped to the nearer end, e.g. a (0,0,0), b (10,0,0) and point (4,3,0) give
		// (4,0,0).
		float projection = Vector3.Dot(normalized, toPoint);

		if (projection <= 0f)
		{
			return a;
		}
		if (projection >= magnitude)
		{
			return b;
		}
		Vector3 offset = normalized * projection;
		return a + offset;
	}
}
