/*
 * Each frame rotates the object about one chosen local axis by amp·sin(startAngle + time·freq)
 * degrees. Rotate adds to the current orientation, so the turn rate swings back and forth while
 * the two unused axes of rot stay zero.
 */
using UnityEngine;

public class AutoRotateSin : MonoBehaviour {
    public enum RotAxis { x, y, z }
    public RotAxis rotAxis;
    Vector3 rot = new Vector3(0f, 0f, 0f);
    float deg2Rad = Mathf.Deg2Rad;
    public float amp;
    public float freq;
    float angle;
    float startAngle;

    void Start() {
        switch (rotAxis) {
            case RotAxis.x:
                startAngle = transform.localRotation.x * deg2Rad;
                break;
            case RotAxis.y:
                startAngle = transform.localRotation.y * deg2Rad;
                break;
            case RotAxis.z:
                startAngle = transform.localRotation.z * deg2Rad;
                break;
        }
    }
    // Update is called once per frame
    void Update() {
        // With startAngle 0, amp 10 and freq 1, the per-frame step is 10·sin(t) degrees: it peaks
        // at 10 near t = 1.57 s and turns negative after t ≈ 3.14 s.
        angle = Mathf.Sin(startAngle + Time.time * freq) * amp;
        Debug.Log(angle);
        switch (rotAxis) {
            case RotAxis.x:
                rot.x = (angle);
                break;
            case RotAxis.y:
                rot.y = (angle);
                break;
            case RotAxis.z:
                rot.z = (angle);
                break;
        }
        transform.Rotate(rot);
    }
}
