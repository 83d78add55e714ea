// Stand-in for the A* Pathfinding Project (namespace Pathfinding): paths are straight lines from start to end,
// delivered through their callback on the next frame, as the real pathfinder does from its queue.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public abstract class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        public string errorLog = "";
        internal OnPathDelegate callback;

        public float GetTotalLength()
        {
            float length = 0f;
            for (int i = 1; i < vectorPath.Count; i++) length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return length;
        }

        internal abstract void Calculate();
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
            => new ABPath { startPoint = start, endPoint = end, callback = callback };

        internal override void Calculate()
        {
            vectorPath.Clear();
            vectorPath.Add(startPoint);
            vectorPath.Add(endPoint);
        }
    }

    // Moves the ends of a path onto its exact start and end points.
    public class StartEndModifier
    {
        public enum Exactness { ClosestOnNode }

        public Exactness exactEndPoint = Exactness.ClosestOnNode;
        public bool useGraphRaycasting;

        public void Apply(Path p)
        {
            if (!(p is ABPath ab) || ab.vectorPath.Count == 0) return;
            ab.vectorPath[0] = ab.startPoint;
            ab.vectorPath[ab.vectorPath.Count - 1] = ab.endPoint;
        }
    }

    // A straight path has no corners to pull tight or smooth: these modifiers keep it as it is.
    public class FunnelModifier : MonoBehaviour
    {
        public void Apply(Path p) { }
    }

    public class SimpleSmoothModifier : MonoBehaviour
    {
        public void Apply(Path p) { }
    }

    // Cuts holes in a navmesh; the straight-line paths ignore it, it only keeps its enabled state.
    public class NavmeshCut : MonoBehaviour { }

    public static class AstarMath
    {
        // The point of the segment lineStart-lineEnd nearest to point.
        public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 dir = lineEnd - lineStart;
            float sqr = dir.sqrMagnitude;
            if (sqr < 1e-12f) return lineStart;
            float t = Mathf.Clamp01(Vector3.Dot(point - lineStart, dir) / sqr);
            return lineStart + dir * t;
        }
    }
}

// The pathfinder object of a room. StartPath queues a path; the active pathfinder computes it and calls its
// callback during its next Update. One is created when a path is asked for and the scene has none.
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    private static readonly List<Pathfinding.Path> queue = new List<Pathfinding.Path>();

    static AstarPath() { EngineStandIn.Resetting += () => { queue.Clear(); active = null; }; }

    private void Awake()
    {
        if (!active) active = this;
    }

    private void OnDestroy()
    {
        if (active == this) active = null;
    }

    public static void StartPath(Pathfinding.Path p, bool pushToFront = false)
    {
        if (p == null) return;
        if (!active)
        {
            queue.Clear();
            active = new GameObject("Pathfinder").AddComponent<AstarPath>();
        }
        if (pushToFront) queue.Insert(0, p); else queue.Add(p);
    }

    private void Update()
    {
        if (active != this) return;
        var due = queue.ToArray();
        queue.Clear();
        foreach (var p in due)
        {
            p.Calculate();
            p.callback?.Invoke(p);
        }
    }
}
