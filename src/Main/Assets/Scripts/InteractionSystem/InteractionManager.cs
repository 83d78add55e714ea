/*
 * Runs lists of interaction actions as coroutines on a singleton. Actions go into a queue for
 * their prop, or into one shared queue when no prop is given, or run in the background outside any
 * queue. New queued actions are sorted by Weight and filtered by ReadyToEnqueue. A draining
 * coroutine starts only when the queue was empty, so later calls for a busy prop just append. Each
 * drain waits for the explorable room to be ready, runs inside a "InteractionManagerActions" user
 * transaction, and updates the count behind IsExecutingAnyActions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InteractionSystem.Actions;
using InteractionSystem.Conditions;
using Requests;
using UnityEngine;

namespace InteractionSystem
{
    public class InteractionManager : Singleton<InteractionManager>
    {
        /// <summary>
        /// Shared queue for actions run without a prop.
        /// </summary>
        private Queue<Action> genericActions = new Queue<Action>();
        /// <summary>
        /// Per-prop queues, created on first use by GetActionQueue, so each prop's actions run in
        /// order and apart from other props.
        /// </summary>
        private Dictionary<Prop, Queue<Action>> propActions = new Dictionary<Prop, Queue<Action>>();

        private bool isExecutingAnyActions;
        /// <summary>
        /// Number of drain coroutines now running; isExecutingAnyActions is true while it is above
        /// zero.
        /// </summary>
        private int executingQueueCount;

        public static bool Run(List<Condition> conditions)
        {
            return Instance.ConditionsMet(conditions);
        }

        private bool ConditionsMet(List<Condition> conditions)
        {
            // A null or empty list counts as met; otherwise every condition must pass, and the
            // first failure returns false.
            if (conditions == null || conditions.Count <= 0)
                return true;

            foreach (var condition in conditions)
            {
                if (!condition.ConditionMet)
                    return false;
            }

            return true;
        }

        public static void Run(List<Action> actions, Prop prop = null, InteractionContext context = null)
        {
            if (actions == null || actions.Count <= 0)
                return;

            Instance.RunActions(actions, prop, context);
        }

        /// <summary>
        /// Background runs skip the queues, the Weight sort, the ReadyToEnqueue filter and the user
        /// transaction, and do not count toward IsExecutingAnyActions.
        /// </summary>
        public static void RunInBackground(List<Action> actions, InteractionContext context = null)
        {
            if (actions == null || actions.Count <= 0)
                return;

            Instance.StartCoroutine(Instance.RunActionsInBackgroundCoroutine(actions, context));
        }

        // This property specifies whether the interactionmanager is currently running any queues of actions.
        public bool IsExecutingAnyActions
        {
            get
            {
                return isExecutingAnyActions;
            }
        }

        private Queue<Action> GetActionQueue(Prop prop = null)
        {
            if (prop == null)
                return genericActions;

            Queue<Action> queue;
            if (!propActions.TryGetValue(prop, out queue))
            {
                queue = new Queue<Action>();
                propActions.Add(prop, queue);
            }

            return queue;
        }

        private void AddActionsToQueue(IEnumerable<Action> actions, Queue<Action> queue)
        {
            if (queue == null || actions == null)
                return;

            // Put the actions into prioritized order and then proceed in that order
            actions = actions.OrderBy(w => w.Weight);

            foreach (var action in actions)
            {
                // Null actions and those not ready to enqueue are dropped here.
                if (action && action.ReadyToEnqueue)
                    queue.Enqueue(action);
            }
        }

        private bool IsExecutingActions(Queue<Action> queue)
        {
            if (queue == null)
                return false;

            return queue.Count > 0;
        }

        private void RunActions(IEnumerable<Action> actions, Prop prop = null, InteractionContext context = null)
        {
            if (actions == null)
                return;

            var queue = GetActionQueue(prop);

            if (queue == null)
                return;

            // Read before adding. If a drain is already running it loops on queue.Count and picks
            // up the new actions, using the context it started with, not this call's.
            bool wasExecutingActions = IsExecutingActions(queue);

            AddActionsToQueue(actions, queue);

            if (!wasExecutingActions)
                StartCoroutine(StartExecutingActionsCoroutine(queue, context));
        }

        private IEnumerator RunActionsInBackgroundCoroutine(IEnumerable<Action> actions, InteractionContext context = null)
        {
            if (actions == null)
                yield break;

            // Delays the first action by one frame.
            yield return null;

            foreach (var action in actions)
            {
                if (action == null)
                    continue;

                // Waiting actions block the next one; the others are started and left running.
                if (action.WaitForActionToFinish)
                {
                    yield return StartCoroutine(action.DoAction(context));
                }
                else
                {
                    StartCoroutine(action.DoAction(context));
                }
            }
        }

        private IEnumerator StartExecutingActionsCoroutine(Queue<Action> queue, InteractionContext context = null)
        {
            if (queue == null)
                yield break;

            executingQueueCount++;
            isExecutingAnyActions = true;
            
            // Polls each frame until the room logic exists and reports ready.
            while (ExplorableRoomLogic.instance == null || !ExplorableRoomLogic.instance.IsReady)
            {
                yield return null;
            }
            
            // Must pair with End below under the same name, which runs only after the whole queue
            // is drained.
            RequestManager.Instance.UserTransactionStack.Start(Singleton<GameCore>.Instance.SmartFox, "InteractionManagerActions");

            var subCoroutine = this.StartSafeCoroutine(StartExecutingActionsSubCoroutine(queue, context));
            
            yield return subCoroutine.coroutine;
            
            RequestManager.Instance.UserTransactionStack.End("InteractionManagerActions");

            // Example: two props draining gives a count of 2; when one finishes it drops to 1 and
            // the flag stays true.
            executingQueueCount--;
            isExecutingAnyActions = executingQueueCount > 0;
        }

        private IEnumerator StartExecutingActionsSubCoroutine(Queue<Action> queue, InteractionContext context = null)
        {
            List<Coroutine> pendingCoroutines = new List<Coroutine>();

            while (queue.Count > 0)
            {
                // The action is peeked, not dequeued, while it runs. The queue stays non-empty, so
                // RunActions sees it as busy and does not start a second drain.
                var action = queue.Peek();

                if (action == null)
                {
                    queue.Dequeue();
                    continue;
                }

                if (action.WaitForActionToFinish)
                {
                    yield return StartCoroutine(action.DoAction(context));
                }
                else
                {
                    pendingCoroutines.Add(StartCoroutine(action.DoAction(context)));
                }

                queue.Dequeue();
            }

            // Make sure all independent coroutines we started end before exiting
            foreach (Coroutine pendingCoroutine in pendingCoroutines)
            {
                yield return pendingCoroutine;
            }
        }
    }
}
