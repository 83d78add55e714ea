/*
 * Base for timeline-triggered actions. Trigger checks the owning track's conditions, then Execute
 * starts the DoAction coroutine. DoAction calls PreAction, waits Delay seconds, polls IsReady each
 * frame, calls DoActionImpl, waits TimeToComplete, polls IsFinished, then calls PostAction,
 * updating the execution state at each stage. Subclasses override these hooks and the readiness,
 * completion and validity properties. When WaitForActionToFinish is set, the parent PropState is
 * told to wait on the action.
 */
using System;
using System.Collections;
using CinemaDirector;
using UnityEngine;

namespace InteractionSystem.Actions
{
    public class Action : CinemaGlobalEvent
    {
        /// <summary>
        /// Action execution state
        /// </summary>
        public enum ExecutionStateType
        {
            None,       // no state
            Waiting,    // waiting for delay to expire
            Loading,    // delay is up. the condition for ready to execute is waiting to be satisifed
            Running,    // ready to execute. running the code
            Finished    // complete
        }

        /// <summary>
        /// Seconds DoAction waits before the readiness poll; zero or less skips the wait.
        /// </summary>
        [HideInInspector]
        public float Delay;
        [HideInInspector]
        public int Weight;

        public bool IsRunning { get; protected set; }
        /// <summary>
        /// When true, the parent PropState is asked to wait on this action, and DoAction polls
        /// IsFinished before PostAction.
        /// </summary>
        [HideInInspector]
        public bool WaitForActionToFinish = true;
        /// <summary>
        /// Cached PropState from the parents; set in Initialize and looked up again in Trigger if
        /// still empty.
        /// </summary>
        PropState propState;

        ExecutionStateType currentExecutionState;

        /// <summary>
        /// Virtual methonds provide a hollow function that needs to be defined when overriding this class.
        /// </summary>
        public virtual bool IsFinished
        {
            get { return true; }
        }

        public virtual bool IsReady
        {
            get { return true; }
        }

        public virtual string ValidityErrors { get { return null; } }
        /// <summary>
        /// Valid when ValidityErrors is null or empty, so overrides that build an empty string
        /// report valid.
        /// </summary>
        public virtual bool IsValid { get { return string.IsNullOrEmpty(ValidityErrors); } }

        public virtual bool ReadyToEnqueue
        {
            get { return true; }

        }

        protected virtual float TimeToComplete
        {
            get { return 0; }
        }

        public float TotalTimeToComplete
        {
            get { return Delay + TimeToComplete; }
        }

        /// <summary>
        /// True when Delay plus TimeToComplete is zero or less; e.g. Delay 0.2 with TimeToComplete
        /// 0 gives 0.2, not instant.
        /// </summary>
        public bool IsInstant
        {
            get { return TotalTimeToComplete <= 0; }
        }

        public ExecutionStateType CurrentExecutionState
        {
            get { return currentExecutionState; }
        }

        /// <summary>
        /// Idle in the None and Finished states; busy from Waiting through Running.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                switch (currentExecutionState)
                {
                    case ExecutionStateType.Waiting:
                    case ExecutionStateType.Loading:
                    case ExecutionStateType.Running:
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Runs base.Initialize first, then resets the state to None and caches the parent
        /// PropState.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            currentExecutionState = ExecutionStateType.None;
            propState = GetComponentInParent<PropState>();
        }

        /// <summary>
        /// Only acts in play mode. With a PropStateTrack above, the action runs only if
        /// InteractionManager.Run passes the track's conditions; with no track it runs
        /// unconditionally.
        /// </summary>
        public override void Trigger()
        {
            if (Application.isPlaying)
            {
                var cp = GetComponentInParent<PropStateTrack>();
                if (cp != null)
                {
                    if (InteractionManager.Run(cp.Conditions))
                    {
                        Execute();
                        if (WaitForActionToFinish)
                        {
                            // Falls back to a fresh parent lookup when Initialize left propState
                            // empty.
                            if (!propState)
                                propState = GetComponentInParent<PropState>();

                            if (propState)
                                propState.WaitForActionFinish(this);
                        }
                    }
                }
                else
                {
                    Execute();
                    if (WaitForActionToFinish)
                    {
                        if (!propState)
                            propState = GetComponentInParent<PropState>();

                        if (propState)
                            propState.WaitForActionFinish(this);
                    }
                }
            }

        }

        // trigger an rpoperty action appropriately
        public void Execute(InteractionContext context = null)
        {
            // Runs as a coroutine on this component, so deactivating its GameObject or destroying
            // it stops the sequence midway.
            StartCoroutine(DoAction(context));

        }


        /// <summary>
        /// Each hook call is wrapped so an exception is logged and the sequence continues. A
        /// throwing DoActionImpl also skips the IsFinished wait, so PostAction still runs and the
        /// state ends at Finished.
        /// </summary>
        public IEnumerator DoAction(InteractionContext context = null)
        {
            try
            {
                PreAction();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // wait until action is allowed to run by (READY == waiting for delay to expire)
            currentExecutionState = ExecutionStateType.Waiting;
            if (Delay > 0)
                yield return new WaitForSeconds(Delay);

            // wait until action is ready to run (LOADING == waiting for ready to be satisfied)
            currentExecutionState = ExecutionStateType.Loading;
            // Polled once per frame; while IsReady stays false the action remains in Loading.
            while (!IsReady)
            {
                yield return 0;
            }
            currentExecutionState = ExecutionStateType.Running;

            bool hasErrored = false;
            // do the job
            try
            {
                DoActionImpl(context);
            }
            catch (Exception e)
            {
                hasErrored = true;
                Debug.LogException(e);
            }

            // wait until action is finished
            if (TimeToComplete > 0)
                yield return new WaitForSeconds(TimeToComplete);

            // With WaitForActionToFinish false, IsFinished is never consulted.
            if (WaitForActionToFinish && !hasErrored)
            {
                while (!IsFinished)
                {
                    yield return 0;
                }
            }
            // optional post processing 
            try
            {
                PostAction();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            currentExecutionState = ExecutionStateType.Finished;
        }

        // the method to override to implement the action
        protected virtual void DoActionImpl(InteractionContext context = null)
        {

        }

        /// <summary>
        /// Runs before the delay; ActionMineCartBase uses it to find its path follower.
        /// </summary>
        protected virtual void PreAction()
        {

        }

        protected virtual void PostAction()
        {

        }

        /// <summary>
        /// Logs the holding Prop's key, its current state name and this action's type, for
        /// diagnosing failures.
        /// </summary>
        public void Trace()
        {
            Prop holder = NGUITools.FindInParents<Prop>(transform);
            Action action = this;
            Debug.Log("Prop [" + holder.propKey + "] in state [" + holder.stateMachine.CurrentState.StateName + "] action type [" + action.GetType().Name + "]");
        }
    }
}
