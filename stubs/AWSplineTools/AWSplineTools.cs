// Stand-in for the AW spline tools: a path of built points (straight segments) and a follower that rides it
// frame by frame at unitsPerSecond, stopping at a chosen waypoint.
using System.Collections.Generic;
using UnityEngine;

// A path; its built points are given, or else taken from its child transforms in order.
public class AW_Path : MonoBehaviour
{
    public List<Vector3> builtPathPoints = new List<Vector3>();

    private void Awake()
    {
        if (builtPathPoints == null || builtPathPoints.Count == 0)
        {
            builtPathPoints = new List<Vector3>();
            foreach (Transform child in transform) builtPathPoints.Add(child.position);
        }
    }
}

namespace AW_SplineTools
{
    public class AW_PathFollower : MonoBehaviour
    {
        public string nameId = "";
        public AW_Path path;
        public Transform ridePoint;
        public float unitsPerSecond;
        public int curWPIndex;

        private int stopIndex = -1;

        private List<Vector3> Points => path ? path.builtPathPoints : null;

        public void SnapToPoint(int waypoint)
        {
            var points = Points;
            if (points == null || points.Count == 0) return;
            curWPIndex = Mathf.Clamp(waypoint, 0, points.Count - 1);
            transform.position = points[curWPIndex];
        }

        public void StopAtPoint(int waypoint)
        {
            if (curWPIndex == waypoint) unitsPerSecond = 0f;
            else stopIndex = waypoint;
        }

        private void Update()
        {
            var points = Points;
            if (points == null || points.Count < 2 || unitsPerSecond <= 0f) return;
            float step = unitsPerSecond * Time.deltaTime;
            while (step > 0f && curWPIndex < points.Count - 1)
            {
                Vector3 next = points[curWPIndex + 1];
                float dist = Vector3.Distance(transform.position, next);
                if (dist > step)
                {
                    Vector3 dir = (next - transform.position) / dist;
                    transform.position += dir * step;
                    transform.rotation = Quaternion.LookRotation(dir);
                    return;
                }
                transform.position = next;
                step -= dist;
                curWPIndex++;
                if (curWPIndex == stopIndex) { unitsPerSecond = 0f; stopIndex = -1; return; }
            }
        }
    }
}

namespace AW_DataStructures
{
    // The callers import this namespace but use nothing from it; this marker makes it exist.
    public static class NamespaceMarker { }
}

namespace AW_SplineTools.SimpleJSON
{
    // The callers import this namespace but use nothing from it; this marker makes it exist.
    public static class NamespaceMarker { }
}
