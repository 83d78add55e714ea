/*
 * Steers one particle toward a target with a turn rate and speed that oscillate, then can pull it
 * into a point and shrink it until it destroys itself. Update picks its behaviour by distance to
 * currTarget. While cleaning up and inside distToCleanup, it shrinks. While sucking and inside
 * distToSuckIntoPoint, it lerps straight in and skips steering. Otherwise StepHeading turns the
 * heading and StepPosition moves along it. SuckIntoPoint turns on both end-phase flags.
 */
using UnityEngine;

public class AetherOutParticle : MonoBehaviour
{
    [SerializeField]
    private Trail trail;

    public Transform trans;

    public float spawnTime;

    public bool isCleaningUp;
    public bool isSuckingIntoPoint;

    [SerializeField]
    private float minSpeed = 1;
    [SerializeField]
    private float distToStartSlowdown = 1;

    [SerializeField]
    private float distToSuckIntoPoint = 0.5f;

    [SerializeField]
    private float distToCleanup = 0.01f;
    [SerializeField]
    private float speedWhileSuckingIntoPoint = 10;
    [SerializeField]
    private float scaleToDestroy = 0.01f;

    // target: vector2
    // curr vel: vector2
    // speed: float
    // curr heading: float
    // curr angular speed: float
    // max angular speed: float
    // osc frequency: float
    // osc magnitude: float

    public Vector2 currTarget;
    public Vector2 currVelocity;
    public float currSpeed;
    public float currHeading;
    public float currAngularSpeed;

    public float maxSpeed;
    public float maxAngularSpeed;

    public float oscMagnitude;
    public float oscFrequency;

    void Awake()
    {
        trans = transform;

        spawnTime = Time.time;

        isCleaningUp = false;
    }

    void Start()
    {
        // Steps once before the first regular Update so the initial heading and position apply at
        // once.
        Update();
    }

    void Update()
    {
        float dt = Time.deltaTime;

        float distToTarget = Vector2.Distance(trans.position, currTarget);

        if (isCleaningUp)
        {
            // Shrinking does not return, so the suck-in lerp below can still run in the same
            // frame.
            if (distToTarget <= distToCleanup)
            {
                UpdateCleanup(distToTarget);
            }
        }

        if (isSuckingIntoPoint)
        {
            if (distToTarget <= distToSuckIntoPoint)
            {
                UpdateSuckIntoPoint(dt);
                return;
            }
        }
        
        // Both steppers use the same sine of this elapsed time, so turn rate and speed oscillate
        // in phase.
        float timeSinceSpawn = Time.time - spawnTime;

        currHeading = StepHeading(currHeading, dt, timeSinceSpawn);

        trans.rotation = Quaternion.AngleAxis(currHeading, Vector3.forward);

        trans.position = StepPosition(trans.position, dt, timeSinceSpawn);
    }

    private float StepHeading(float heading, float dt, float timeSinceSpawn)
    {
        float oscValue = Mathf.Sin(timeSinceSpawn * oscFrequency) * oscMagnitude;
        // The turn rate swings between maxAngularSpeed minus and plus twice oscMagnitude. For
        // example, 4 and 3 give a range of -2 to 10.
        currAngularSpeed = maxAngularSpeed - (oscValue * 2);

        Vector3 toNewFlowParticleTarget = currTarget - (Vector2)trans.position;
        
        float heading_change = MathUtil.SignedAngle2D(currVelocity, toNewFlowParticleTarget) * currAngularSpeed * dt;
        
        float newHeading = heading + heading_change;
        
        // -- wrap new heading around if necessary
        if (newHeading < 360)
        {
            newHeading += 360;
        }
        else if (newHeading > 360)
        {
            newHeading -= 360;
        }

        return newHeading;
    }

    private Vector2 StepPosition(Vector2 position, float dt, float timeSinceSpawn)
    {
        float distToTarget = Vector2.Distance(position, currTarget);

        // Speed scales down linearly inside distToStartSlowdown. With that set to 1, a distance of
        // 0.5 gives lerpAmt 0.5, so maxSpeed 8 with zero oscillation yields 4, clamped to at least
        // minSpeed.
        float lerpAmt = distToTarget < distToStartSlowdown ? (distToTarget / distToStartSlowdown) : 1.0f;

        float speedOsc = Mathf.Sin(timeSinceSpawn * oscFrequency) * oscMagnitude;
        currSpeed = Mathf.Max(minSpeed, (maxSpeed - speedOsc * 2) * lerpAmt);

        MathUtil.Velocity2D(currSpeed, currHeading, out currVelocity);
        Vector2 increment = currVelocity * dt;

        return position + increment;
    }

    private void UpdateSuckIntoPoint(float dt)
    {
        // Each frame closes the fraction dt*speedWhileSuckingIntoPoint of the remaining gap, about
        // a sixth at 60 fps with the value 10.
        trans.position = Vector2.Lerp(trans.position, currTarget, dt * speedWhileSuckingIntoPoint);
    }

    private void UpdateCleanup(float distToTarget)
    {
        // Scale runs from 1 at distToCleanup down toward 0 at the target. With both values at
        // 0.01, the particle is destroyed once it is within 0.0001.
        float scale = distToTarget / distToCleanup;

        trans.localScale = new Vector3(scale, scale, scale);
        if (scale <= scaleToDestroy)
        {
            // Destroy takes effect at the end of the frame, so the trail calls below still run.
            Destroy(gameObject);

            if (trail)
            {
                trail.Cleanup();
            }
        }

        if (trail)
        {
            trail.emit = false;
        }
    }

    public void Initialize(float initSpeed, float initHeading, 
        float maxSpeed, float maxAngularSpeed, float oscMagnitude, float oscFrequency)
    {
        currSpeed = initSpeed;
        currHeading = initHeading;
        this.maxSpeed = maxSpeed;
        this.maxAngularSpeed = maxAngularSpeed;
        this.oscMagnitude = oscMagnitude;
        this.oscFrequency = oscFrequency;
    }

    public void UpdateTarget(Vector2 target)
    {
        currTarget = target;
    }

    public void SuckIntoPoint(Vector2 target)
    {
        currTarget = target;

        isSuckingIntoPoint = true;
        isCleaningUp = true;
    }

}
