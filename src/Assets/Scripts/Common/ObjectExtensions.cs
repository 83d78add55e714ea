using UnityEngine;

public static class ObjectExtensions

{
    //Transform Extensions

    /// <summary> Resets position, euler angles, and scale of the transform. Silently fails if null passed or object is pending destroy. </summary>
    public static void Reset(this Transform t)

    {
        //Silently fail to avoid having to always wrap in if(object != null).

        if (!t)
        {
            return;
        }
        // Values are local, so the transform sits on its parent's origin, unrotated, at unit
        // scale.
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }
}
