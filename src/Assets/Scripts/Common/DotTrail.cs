/*
 * Plays a guide trail by moving one sprite along a path and flip-booking its frames at each dot
 * position in turn. Play converts the path into evenly spaced dot positions and runs them in a
 * coroutine; Stop ends that coroutine. isPlaying blocks a second Play until the run finishes or is
 * stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DotTrail : MonoBehaviour {

#pragma warning disable 0649
    [SerializeField] private int maxDotCount = 5;
    [SerializeField] private float distanceToFirstDot = 2;
    [SerializeField] private float closestDotToTarget = 2;
    [SerializeField] private float dotGapDistance = 1;
    [SerializeField] private SpriteRenderer dotRenderer;
    [SerializeField] private Sprite[] dotSprites;
    [SerializeField] private float dotSpriteFrameDuration = 0.16666667f;
    [SerializeField] private float dotGapDelay = 0.2f;
    [SerializeField] private float dotHeightOffset = 0.1f;
#pragma warning restore 0649

    private bool isPlaying;
    private Transform dotTransform;

    void Awake() {
        dotTransform = dotRenderer.transform;
    }

    private Coroutine runningDotsCoroutine;

    /// <summary>
    /// Returns without playing when there is no room logic, since PlayDotsCoroutine needs its
    /// camera. onComplete is not called for an ignored or stopped run.
    /// </summary>
    public void Play(IList<Vector3> path, Action onComplete = null) {
        if (ExplorableRoomLogic.instance == null) {
            return;
        }

        if (isPlaying) {
            return;
        }

        if (runningDotsCoroutine != null) {
            Stop();
        }

        isPlaying = true;

        List<Vector3> positions = CalculateDotPositions(path);
        runningDotsCoroutine = StartCoroutine(PlayDotsCoroutine(positions, onComplete));
    }

    public void Stop() {
        if (!isPlaying) {
            return;
        }

        isPlaying = false;

        if (runningDotsCoroutine != null) {
            StopCoroutine(runningDotsCoroutine);
            runningDotsCoroutine = null;
        }
    }

    /// <summary>
    /// Walks the path measuring distance. It places the first dot distanceToFirstDot along the path
    /// and one every dotGapDistance after that, carrying leftover distance into the next segment.
    /// It stops at maxDotCount, or when a dot on the last segment comes within closestDotToTarget
    /// of the end. Example with the defaults and a height offset of 0: path (0,0,0), (3,0,0),
    /// (3,0,5) gives (2,0,0), (3,0,0), (3,0,1), (3,0,2), (3,0,3), stopping at five dots. Needs at
    /// least one path point.
    /// </summary>
    private List<Vector3> CalculateDotPositions(IList<Vector3> path) {
        List<Vector3> positions = new List<Vector3>();

        float spacingOffset = distanceToFirstDot;

        Vector3 finalPosition = path[path.Count - 1];
        bool breakPositionLoop = false;

        for (int i = 0; i < path.Count - 1 && !breakPositionLoop; i++) {
            bool lastSegment = (i == path.Count - 2);

            Vector3 origin = path[i];
            Vector3 worldTarget = path[i + 1];
            float worldDistance = Vector3.Distance(origin, worldTarget);
            Vector3 direction = (worldTarget - origin).normalized;

            // The segment is shorter than the remaining gap, so it gets no dot and the gap is
            // shortened.
            if (spacingOffset > worldDistance) {
                spacingOffset -= worldDistance;
                continue;
            }

            float d;

            for (d = spacingOffset; d < worldDistance; d += dotGapDistance) {
                Vector3 dotPos = origin + d * direction;

                if (!Mathf.Approximately(dotHeightOffset, 0)) {
                    dotPos.y += dotHeightOffset;
                }

                if (lastSegment && Vector3.Distance(dotPos, finalPosition) < closestDotToTarget) {
                    breakPositionLoop = true;
                    break;
                }

                positions.Add(dotPos);

                if (positions.Count >= maxDotCount) {
                    breakPositionLoop = true;
                    break;
                }
            }

            // Distance already past this segment's end, used as the start offset on the next
            // segment.
            spacingOffset = d - worldDistance;
        }

        return positions;
    }

    private Coroutine runningDotCoroutine;

    /// <summary>
    /// Stop ends only this outer coroutine, so a single dot may still be animating; the next run
    /// waits for it before clearing the sprite.
    /// </summary>
    private IEnumerator PlayDotsCoroutine(List<Vector3> positions, Action onComplete = null) {
        // Wait for the last dot to finish.
        if (runningDotCoroutine != null) {
            yield return runningDotCoroutine;
            runningDotCoroutine = null;
        }

        // Hide the last dot.
        dotRenderer.sprite = null;

        // Step through positions.
        foreach (Vector3 pos in positions) {
            // The trail ends at the first dot outside the player camera's viewport rather than
            // skipping that dot.
            Vector3 checkViewportPosition = ExplorableRoomLogic.instance.playerCamera.cam.WorldToViewportPoint(pos);

            // Break if we exceed viewport bounds.
            if (checkViewportPosition.x < 0 || checkViewportPosition.x > 1 || checkViewportPosition.y < 0 || checkViewportPosition.y > 1) {
                break;
            }

            runningDotCoroutine = StartCoroutine(PlayDotCoroutine(pos));
            yield return runningDotCoroutine;
        }

        // Invoke.
        if (onComplete != null) {
            // Runs while isPlaying is still true, so a Play call made directly inside the callback
            // would be ignored.
            onComplete();
        }

        isPlaying = false;
    }

    /// <summary>
    /// With six sprites at the default 0.1667 s each, one dot lasts about 1 s, followed by the 0.2
    /// s gap.
    /// </summary>
    private IEnumerator PlayDotCoroutine(Vector3 worldPosition) {
        dotTransform.position = worldPosition;

        foreach (Sprite sprite in dotSprites) {
            dotRenderer.sprite = sprite;
            yield return new WaitForSeconds(dotSpriteFrameDuration);
        }

        // Hide the dot.
        dotRenderer.sprite = null;

        // Wait for gap delay.
        if (dotGapDelay > 0) {
            yield return new WaitForSeconds(dotGapDelay);
        }
    }

}
