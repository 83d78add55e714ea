using UnityEngine;

// Drives a crane claw: moves it in world space towards its horizontal (x, z) and vertical (y) targets,
// each at its own speed, frame by frame, and opens or closes the claw.
public class CraneClawDriver : MonoBehaviour
{
    public float horizontalSpeed = 1.0f;
    public float verticalSpeed = 1.0f;
    public float tolerance = 0.01f;
    public bool IsOpen { get; private set; }

    private Vector3 target;
    private bool hasTarget;

    // The claw's own place is taken once it is placed (its first target or frame), not in Awake.
    void TakePlace()
    {
        if (!hasTarget)
            target = transform.position;
        hasTarget = true;
    }

    // A speed of 0 keeps the previous speed.
    public void SetTargetHorPosition(Vector2 position, float speed)
    {
        TakePlace();
        target.x = position.x;
        target.z = position.y;
        if (speed > 0)
            horizontalSpeed = speed;
    }

    public void SetTargetVertPosition(float position, float speed)
    {
        TakePlace();
        target.y = position;
        if (speed > 0)
            verticalSpeed = speed;
    }

    public bool IsAtPositionX(float x) { return Mathf.Abs(transform.position.x - x) <= tolerance; }
    public bool IsAtPositionY(float y) { return Mathf.Abs(transform.position.y - y) <= tolerance; }
    public bool IsAtPositionZ(float z) { return Mathf.Abs(transform.position.z - z) <= tolerance; }

    public void CraneOpenClaw() { IsOpen = true; }
    public void CraneCloseClaw() { IsOpen = false; }

    void Update()
    {
        TakePlace();
        var position = transform.position;
        var horizontal = Vector2.MoveTowards(new Vector2(position.x, position.z), new Vector2(target.x, target.z), horizontalSpeed * Time.deltaTime);
        var y = Mathf.MoveTowards(position.y, target.y, verticalSpeed * Time.deltaTime);
        transform.position = new Vector3(horizontal.x, y, horizontal.y);
    }
}
