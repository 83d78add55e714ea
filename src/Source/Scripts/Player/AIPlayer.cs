using System;
using UnityEngine;
using Pathfinding;
using System.Collections;

/// <summary>
/// currentPatrolTarget holds a patrol index when patrolling, -1 when stopped or following, and -2
/// while heading to targetPosition before the patrol restarts at point 0.
/// </summary>
public class AIPlayer : BasePlayer
{
    public float speed = .5f;
    public Transform[] patrolPoints;
    public Transform guardPoint;
    public bool loopPatrol = true;
    public bool doIdleBreakAnimation = false;      // Play an "idle break" animations when not patrolling or following
    public bool doPatrolBreakAnimation = false;    // Play a "idle break" animations when reaching patrol points

    protected int currentPatrolTarget = -1;
    protected Vector3 followLastSeen = Vector3.zero;
    protected bool pathfindOnStart = true;

    protected float nextIdleBreak = 7.0f;

    private Coroutine patrolCoroutine;

    private BasePlayer followTarget = null;
    public BasePlayer FollowTarget
    {
        get { return followTarget; }
        set
        {
            // Clearing followLastSeen on every assignment forces Update to compute a new path to
            // the target.
            followLastSeen = Vector3.zero;
            if (followTarget != value)
            {
                followTarget = value;
                // With endFollowOnCollision, Update handles the drop itself, so no guard or patrol
                // path is started here.
                if (followTarget == null && !endFollowOnCollision)
                {
                    if (guardPoint != null)
                        PathFind(guardPoint.position, guardPoint.eulerAngles, true, null);
                    else
                        ContinuePatrolFromNearestPoint();
                }
                else
                    currentPatrolTarget = -1;
            }
        }
    }
    public float followDistance = 0;                         // Distance from target to stop following, when it encounters the target previously
    public bool endFollowOnCollision = false;
    protected bool doingBreakAnimation = false;
    protected float lastPatrolBreakTime = 0f;

    protected override void Start()
    {
        base.Start();
        // follow the set patrol points starting at the first position set in the inspector
        if (patrolPoints != null && patrolPoints.Length > 1 && pathfindOnStart)
        {
            cachedTransform.position = patrolPoints[0].position;
            currentPatrolTarget = 1;
            PathFind(patrolPoints[1].position, Vector3.zero, false, null);
        }
    }

    protected virtual void OnEnable()
    {
        patrolCoroutine = StartCoroutine(PatrolCoroutine());
    }
    protected virtual void OnDisable()
    {
        if (patrolCoroutine != null)
            StopCoroutine(patrolCoroutine);
        patrolCoroutine = null;
    }

    protected override void Update()
    {
        if (currentPatrolTarget == -2)
        {
            // Within 0.5 units of targetPosition, start patrolling from point 0, or idle if there
            // are no points.
            if (Vector3.Distance(position, targetPosition) < 0.5f)
            {
                if (patrolPoints.Length > 0)
                {
                    currentPatrolTarget = 0;
                    PathFind(patrolPoints[currentPatrolTarget].position, Vector3.zero, false, null);
                }
                else
                    currentPatrolTarget = -1;
            }
        }
        else if (FollowTarget != null)
        {
            // Squared distance below 1 means within 1 unit of the target.
            if ((cachedTransform.position - FollowTarget.position).sqrMagnitude < 1)
            {
                if (endFollowOnCollision)
                {
                    FollowTarget = null;
                    currentPatrolTarget = -1;
                }
                StopAvatar();
            }
            else if (followLastSeen == Vector3.zero || (followLastSeen - FollowTarget.position).sqrMagnitude > 2)
            {
                followLastSeen = FollowTarget.position;
                PathFind(followLastSeen, Vector3.zero, false, new OnPathDelegate(OnFollowPathComplete));
            }
            else if ((cachedTransform.position - followLastSeen).sqrMagnitude < 1)     // If we've reached them again, do another check to see if we should still follow
            {
                if (followDistance > 0)
                {
                    if ((cachedTransform.position - FollowTarget.position).sqrMagnitude > (followDistance))
                        FollowTarget = null;
                }
                if (FollowTarget != null)
                {
                    followLastSeen = FollowTarget.position;
                    PathFind(followLastSeen, Vector3.zero, false, new OnPathDelegate(OnFollowPathComplete));
                }
            }
        }
        else if (doIdleBreakAnimation && currentPatrolTarget < 0 && !doingBreakAnimation)
        {
            nextIdleBreak -= Time.deltaTime;
            if (nextIdleBreak < 0)
                StartCoroutine(IdleBreakCoroutine());
        }
        base.Update();
    }

    public void OnFollowPathComplete(Path _p)
    {
        // Drops path results that arrive after following has ended.
        if (followTarget != null)
            OnPathComplete(_p);
    }

    // Modify how fast we move
    protected override float SpeedModifier() { return speed; }

    // Get us started back on our patrol route
    protected void ContinuePatrolFromNearestPoint()
    {
        if (patrolPoints != null && patrolPoints.Length > 0)
        {
            currentPatrolTarget = 0;
            for (int i = 1; i < patrolPoints.Length; i++)
            {
                // Strict less-than, so on a tie the lower index is kept.
                if ((patrolPoints[i].position - position).sqrMagnitude < (patrolPoints[currentPatrolTarget].position - position).sqrMagnitude)
                    currentPatrolTarget = i;
            }
            PathFind(patrolPoints[currentPatrolTarget].position, Vector3.zero, false, null);
        }
    }

    protected IEnumerator IdleBreakCoroutine()
    {
        doingBreakAnimation = true;
        // Schedules the next idle break 7 to 12 seconds out.
        nextIdleBreak = UnityEngine.Random.Range(7f, 12f);
        avatar.PlayAnimation("IdleBreak", false);
        yield return 0;         // Wait for a frame to make sure the animator has had time to switch animations
        AnimatorStateInfo state = avatar.characterAnim.animator.GetNextAnimatorStateInfo(0);
        // The next-state length is 0 when no transition is under way; the wait is then skipped.
        if (state.length > 0)
            yield return new WaitForSeconds(state.length);
        doingBreakAnimation = false;
    }

    /// <summary>
    /// Started in OnEnable and stopped in OnDisable, so it restarts from this wait on each enable.
    /// </summary>
    protected IEnumerator PatrolCoroutine()
    {
        // Wait for us to be assigned some patrol points
        while (patrolPoints == null || patrolPoints.Length <= 1)
            yield return 0;

        // Loop forever trying to find a new point to travel to
        while (true)
        {
            // If we're not currently following a path, do nothing and wait for something else to tell us to start
            if (currentPatrolTarget >= 0)
            {
                // Check if we've reached our target point
                if ((position - patrolPoints[currentPatrolTarget].position).sqrMagnitude < 1)
                {
                    currentPatrolTarget++;
                    // Past the last point, wrap to 0 when looping; otherwise stop with -1.
                    if (currentPatrolTarget >= patrolPoints.Length)
                    {
                        if (loopPatrol)
                            currentPatrolTarget = 0;
                        else
                            currentPatrolTarget = -1;
                    }

                    if (currentPatrolTarget >= 0)
                    {
                        // Pause at our arrival point to decide on our next target
                        yield return new WaitForSeconds(0.5f);
                        // 50% chance, at most once every 5 seconds. A break pauses 0.5 + 0.5 +
                        // clip length + 0.5 s; a normal stop pauses 0.5 + 1.5 = 2 s.
                        if (doPatrolBreakAnimation && UnityEngine.Random.value > 0.5 && Time.time - lastPatrolBreakTime > 5 && avatar.characterAnim != null)
                        {
                            lastPatrolBreakTime = Time.time;
                            doingBreakAnimation = true;
                            yield return new WaitForSeconds(0.5f);
                            avatar.PlayAnimation("PatrolBreak", false);
                            yield return 0;         // Wait for a frame to make sure the animator has had time to switch animations
                            AnimatorStateInfo state = avatar.characterAnim.animator.GetNextAnimatorStateInfo(0);
                            yield return new WaitForSeconds(state.length + .5f);
                            doingBreakAnimation = false;
                        }
                        else
                        {
                            yield return new WaitForSeconds(1.5f);
                        }

                        // Rechecked because FollowTarget can set -1 during the waits above.
                        if (currentPatrolTarget >= 0)
                        {
                            PathFind(patrolPoints[currentPatrolTarget].position, Vector3.zero, false, null);
                        }
                    }
                }
            }
            yield return 0;
        }
    }
}
