/*
 * Guides the local player toward a target object with a repeating trail of dots along an A* path,
 * and hands over to the tap helper's pointer once the player is close. UpdatePlayers3dTarget sets
 * the target and can delay the trail through Invoke; LateUpdate then checks the distance each
 * frame and shows or hides the trail. ShowHelperArrow starts a loop: DelayShowTrail waits,
 * requests a path and plays the DotTrail, and the trail's completion callback starts the next
 * round while arrowHelperShowing is still true. HideHelperArrow clears that flag and stops the
 * trail, which ends the loop.
 */
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class ArrowHelper : MonoBehaviour
{
    /// <summary>
    /// Template for the single DotTrail instance created in Start.
    /// </summary>
    [SerializeField] private DotTrail dotTrailPrefab;

    private DotTrail dotTrail;
    public Animator animationLink;
    public bool arrowHelperShowing = false;
    /// <summary>
    /// True while a delay or path request is pending, so at most one DelayShowTrail waits at a
    /// time.
    /// </summary>
    private bool isWaitingToShow;
    /// <summary>
    /// While true, LateUpdate returns early and leaves the scheduled ShowHelperArrow to bring the
    /// trail back.
    /// </summary>
    public bool arrowHelperDelay = false;
    public TutorialManager tutorialManager;

    [SerializeField] private float dotTrailStartDelay = 1;
    //load target object into this, put arrow object in helper arrow, attach this component

    public float positionRelativeToPlayer = 1f;
    /// <summary>
    /// Distance in world units below which the target counts as close.
    /// </summary>
    public float thresholdBetweenPointerAndArrow = 3.57f;

    protected List<Vector3> path = new List<Vector3>();



    //vector variables
    public Camera cam;
    public GameObject targetObject;
    public GameObject PlayersHelperArrow;
    public Quaternion prescribedLookLocation;
    public Vector3 refVel = Vector3.zero;
    public Vector3 refVel1 = Vector3.zero;
    public Vector3 prescribedTargetLocation;
    public Vector3 arrowOffset;
    public float bearingSpeedModifer = 200;
    public float targetSpeedModifer = 0.1f;
    public float arrowSpeedModifer = 0.1f;
    private Vector3 vectorToTarget;
    private float prescribedDirection;
    public float ArrowHelperSmoothTime = 1f;
    public float ArrowHelperMaxSmooth = 1f;
    public float FastRotationSpeed = 9000;
    private float distanceBetweenPlayerAndTarget;
    private FunnelModifier fMod;
    private SimpleSmoothModifier sMod;
    private bool _targetClose;
    /// <summary>
    /// Snaps the path end to the closest point on a graph node through the shared static modifier.
    /// It then straightens the path with a FunnelModifier, added to this object the first time it
    /// is needed.
    /// </summary>
    public void SetPathingModifiers(ABPath p)
    {
        statEndMod.Apply(p);
        if (fMod == null)
        { fMod = gameObject.AddComponent<FunnelModifier>(); }
        fMod.Apply(p);
    }


    /// <summary>
    /// Not a plain read: it recomputes the player-target distance, hides the trail when close, and
    /// on a change from close to far opens a 0.3 s window in which LateUpdate skips proximity
    /// checks. It returns true when there is no room logic, target or local player. Example with
    /// threshold 3.57: distance 2 gives true; a later distance 5 gives false and starts the window.
    /// </summary>
    public bool TargetClose
    {
        get
        {
            if (ExplorableRoomLogic.instance == null)
            {
                return true;
            };

            if (targetObject == null || ExplorableRoomLogic.instance.localPlayer == null)

            {
                return true;
            }

            distanceBetweenPlayerAndTarget = Vector3.Distance(targetObject.transform.position, ExplorableRoomLogic.instance.localPlayer.transform.position);
            
            if (distanceBetweenPlayerAndTarget < thresholdBetweenPointerAndArrow)
            {
                _targetClose = true;
            }
            else
            {
                if (_targetClose)
                    NullifyLateUpdateAndSetupFastRotate();
                _targetClose = false;
            
            
            
            }
            //if the arrow is still active, switch it off
            if (arrowHelperShowing == true && _targetClose == true)
            {
                HideHelperArrow();
            }

            return _targetClose;
        }
    }

    public Vector3 easedVectorToTarget;

    void Start() {
        // Must happen before HideHelperArrow below, which calls dotTrail.Stop.
        dotTrail = Instantiate(dotTrailPrefab);

        if (cam == null)
            cam = Camera.main;

        if (testingMode)
        {
            //if no targetObject was handed over... create a sphere (for testing without an input)
          
            if (targetObject == null)
            {
                targetObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                tutorialManager.tapHelper.SetTapHelpersTarget(targetObject, new Vector3());
            }

            if (PlayersHelperArrow == null)
            {
                PlayersHelperArrow = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            }
        }
        // Detaches the arrow from its parent so it keeps a world scale of one.
        PlayersHelperArrow.transform.parent = null;
        PlayersHelperArrow.transform.localScale = Vector3.one;
        HideHelperArrow();
        animationLink.SetBool("visible", false);
    }



    /// <summary>
    /// A null target hides the trail and stops LateUpdate work. The offset only goes to the tap
    /// helper.
    /// </summary>
    public void UpdatePlayers3dTarget(GameObject g, float delay = 0, Vector3 offset = new Vector3())
    {
        TutorialLog.UpdateLog("Setting target");
        targetObject = g;

        if (g == null)
        {
            HideHelperArrow();
            return;
        }

        //proximity here is for the tap helper, in case the player is already close to the target.
        tutorialManager.tapHelper.SetTapHelpersTarget(g, offset);
        
        if (delay > 0)
        {
            // Cancels any earlier scheduled show so only the latest delay applies.
            if (IsInvoking("ShowHelperArrow"))
            {

                TutorialLog.UpdateLog("Cancelling an invoke  + ShowHelperArrow ");
                CancelInvoke("ShowHelperArrow");
            }

            TutorialLog.UpdateLog("Setting target with delay " + delay);
            HideHelperArrow();
            // Keeps LateUpdate from showing the trail before the Invoke fires.
            arrowHelperDelay = true;
            Invoke("ShowHelperArrow", delay);
            tutorialManager.tapHelper.tapSymbol.SetActive(false);
            return;
        }
        TutorialLog.UpdateLog("Setting target with no delay ");
        arrowHelperDelay = false;
        // Without a delay the flag is set directly, and LateUpdate decides on the next frame
        // whether the trail actually plays.
        arrowHelperShowing = true;
    }

    private void ShowArrowHelperBasedOnProxmity()
    {
        if (TargetClose)
        {
            HideHelperArrow();
        }
        else
            ShowHelperArrow();

    }

    /// <summary>
    /// Called every frame while the target is far. Repeated calls start nothing new while
    /// isWaitingToShow is set, and DotTrail.Play ignores calls while a trail is running.
    /// </summary>
    private void ShowHelperArrow()
    {
        arrowHelperDelay = false;
        arrowHelperShowing = true;

        TutorialLog.UpdateLog("Showing helper arrow");

        Action play = null;
        // The closure refers to itself so it can serve as the trail's completion callback. This
        // restarts the wait-path-play cycle until arrowHelperShowing goes false.
        play = () => {
            if (arrowHelperShowing && !isWaitingToShow) {
                StartCoroutine(DelayShowTrail(dotTrailStartDelay, play));
            }
        };

        play();
    }

    private IEnumerator DelayShowTrail(float delay, Action onComplete) {
        isWaitingToShow = true;

        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        if (targetObject == null) {
            isWaitingToShow = false;
            yield break;
        }

        if (ExplorableRoomLogic.instance == null) {
            Debug.LogError("Exiting delay show trail early.");
            yield break;
        }

        // The path is planned from the player's position at the end of the delay, not from where
        // the player was when the trail was requested.
        AstarPath.StartPath(ABPath.Construct(
            ExplorableRoomLogic.instance.localPlayer.position,
            targetObject.transform.position,
            (Path _p) => {
                isWaitingToShow = false;

                // Rechecked because the trail may have been hidden while the path was computed.
                if (arrowHelperShowing) {
                    SetPathingModifiers(_p as ABPath);
                    dotTrail.Play(_p.vectorPath, onComplete);
                }
            }
        ), false);
    }

    private void ResetArrowPosition()
    {
        TutorialLog.UpdateLog("Calling reset");
        PlayersHelperArrow.transform.position = ExplorableRoomLogic.instance.localPlayer.transform.position;
    }

    /// <summary>
    /// Hides the inherited parameterless CancelInvoke when called through this type, cancelling
    /// only the scheduled ShowHelperArrow.
    /// </summary>
    public new void CancelInvoke()
    {
        CancelInvoke("ShowHelperArrow");
    }

    public void HideHelperArrow()
    {
        TutorialLog.UpdateLog("hiding helper arrow");
        arrowHelperShowing = false;
        arrowHelperDelay = false;
        // Stopping the trail is enough to end the loop, since the next play check sees
        // arrowHelperShowing as false.
        dotTrail.Stop();
    }

    private bool testingMode = false;

    void LateUpdate()
    {
        if (targetObject == null || arrowHelperDelay == true)
        { return; }
        // During the 0.3 s window set when the target moves out of range, the proximity checks and
        // the pointer update are skipped.
        if (nullifyLateUpdate == true)
        {
            FastRotate();
            return;
        }
        ShowArrowHelperBasedOnProxmity();
        // Reads TargetClose again, so the pointer shows exactly when the trail is hidden for
        // closeness.
        tutorialManager.tapHelper.ShowPointer(TargetClose);
    }

    private bool nullifyLateUpdate;

    private void FastRotate()
    {
    }

    public virtual void OnPathComplete(Path _p)
    {
        ABPath p = _p as ABPath;
        AssignNewPath(p);
    }

    /// <summary>
    /// The direction is the normalised sum of the first two segment directions when the path has
    /// three or more points, otherwise the first segment alone. Example: points (0,0,0), (1,0,0),
    /// (1,0,1) sum to (1,0,1), about (0.707, 0, 0.707) after normalising.
    /// </summary>
    private void AssignNewPath(ABPath p)
    {
        SetPathingModifiers(p);
        path = p.vectorPath;
        for (int i = 0; i < path.Count - 2; i++)
        {
            Debug.DrawLine(path[i], path[i + 1], Color.white, 1);
        }
        Vector3 newVectorToTarget = Vector3.zero;

        if (path.Count >= 3)
        {
            for (int i = 0; i < 2; i++)
            {
                newVectorToTarget += (path[i + 1] - path[i]).normalized;
            }

            vectorToTarget = newVectorToTarget.normalized;
        }
        else
        {
            newVectorToTarget = path[1] - path[0];
            vectorToTarget = newVectorToTarget.normalized;

        }
        // Arguments map to SmoothDamp's smoothTime, maxSpeed and deltaTime, in that order.
        easedVectorToTarget = Vector3.SmoothDamp(easedVectorToTarget, vectorToTarget, ref refVel1, this.targetSpeedModifer, ArrowHelperSmoothTime, ArrowHelperMaxSmooth);

        // Places the arrow positionRelativeToPlayer units from the player along the eased
        // direction.
        prescribedTargetLocation = ExplorableRoomLogic.instance.localPlayer.transform.position + easedVectorToTarget * positionRelativeToPlayer;

        Quaternion newRotation = Quaternion.LookRotation(vectorToTarget);
        newRotation.x = newRotation.z = 0f;
        prescribedLookLocation = newRotation;

    }

    private void RotateToward()
    {
        Quaternion prescribedLookLocation = Quaternion.AngleAxis(Mathf.Atan2((vectorToTarget.y), (vectorToTarget.x)) * 180 / Mathf.PI - 270, Vector3.forward);
        transform.rotation = Quaternion.Slerp(transform.rotation, prescribedLookLocation, Time.deltaTime * 1);
    }
    /// <summary>
    /// Static, so every instance shares one StartEndModifier.
    /// </summary>
    protected static StartEndModifier statEndMod = new StartEndModifier() { exactEndPoint = StartEndModifier.Exactness.ClosestOnNode, useGraphRaycasting = true };


    /// <summary>
    /// Does nothing when there is no target; otherwise the window closes after 0.3 s through
    /// SwitchOffNullify.
    /// </summary>
    private void NullifyLateUpdateAndSetupFastRotate()
    {
        if (targetObject != null)
        {
            FastRotate();
            nullifyLateUpdate = true;
            Invoke("SwitchOffNullify", 0.3f);
        }
    }

    private void SwitchOffNullify()
    {
        nullifyLateUpdate = false;
    }
}
