/*
 * Records the transform's local position as a trail, measures spacing as straight-line distance
 * and interpolates linearly; LerpDistance steps a given distance from a toward b.
 */
using UnityEngine;

public class PositionRecorder : TrailRecorder<Vector3>
{
    protected override Vector3 GetCurrentValue()
    {
        return transform.localPosition;
    }

    protected override float CalculateDistance(Vector3 a, Vector3 b)
    {
        return Vector3.Distance(a, b);
    }

    protected override Vector3 LerpPercentage(Vector3 a, Vector3 b, float percentage)
    {
        return a + (b - a) * percentage;
    }

    protected override Vector3 LerpDistance(Vector3 a, Vector3 b, float distance)
    {
        return a + (b - a).normalized * distance;
    }
}
