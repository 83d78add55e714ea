/*
 * Base for the interaction triggers. Subclasses detect an event and call TriggerActions, which
 * checks AllowedCount and the Condition components on the same object. It then runs the subclass's
 * TriggerImpl and all Action components inside a user transaction. Actions, conditions and the
 * owning Prop are looked up on each access. OnInitialise and OnTransitionIn mark the trigger
 * ready, and OnTransitionIn also resets the fire count.
 */
using System.Collections.Generic;
using System.Linq;
using InteractionSystem.Actions;
using InteractionSystem.Conditions;

using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class Trigger : MonoBehaviour 
    {
        public Prop Prop
        {
            get
            {
                return NGUITools.FindInParents<Prop>(gameObject);
            }
        }

        /// <summary>
        /// Maximum number of firings; zero or less means unlimited.
        /// </summary>
        public int AllowedCount;
        protected int Count;
        private bool isReady;

        protected bool IsReady
        {
            get { return isReady; }
        }

        public bool debugActivateTrigger;

        protected List<Action> actions {get { return GetComponents<Action>().ToList(); }}
        protected List<Condition> conditions {get {return GetComponents<Condition>().ToList();}}
        public bool TriggeredDuringInitialisation { get; protected set; }

        public void TriggerActions(Prop prop)
        {
            InteractionContext context = new InteractionContext();
            context.prop = prop;
            TriggerActions(context);
        }

        /// <summary>
        /// Trigger the actions from this trigger.
        /// </summary>
        public void TriggerActions(InteractionContext context = null)
        {
            // With AllowedCount 1, the second call returns here because Count is already 1.
            if (AllowedCount > 0 && Count >= AllowedCount)
                return;

            if (!InteractionManager.Run(conditions))
                return;
            
            var requestManager = Requests.RequestManager.Instance;
            // Paired with End in the finally block, so the transaction is closed even if an action
            // throws.
            requestManager.UserTransactionStack.Start(GameCore.Instance.SmartFox, "TriggerActions");
            try
            {
                // Runs before the context is created below, so TriggerImpl overrides may receive
                // null.
                TriggerImpl(context);
                if (context == null)
                    context = new InteractionContext();
                context.trigger = this;
                DoActions(context);
            }
            catch (System.Exception e)
            {
                Debug.LogError(string.Format("{0}\n{1}", e.Message, e.StackTrace));
            }
            finally
            {
                requestManager.UserTransactionStack.End("TriggerActions");
            }
            
            // Counted even when TriggerImpl or an action threw, because the exception is logged
            // and not rethrown.
            Count++;
        }

        protected virtual void TriggerImpl(InteractionContext context = null)
        {
        }

        void DoActions(InteractionContext context = null)
        {
            InteractionManager.Run(actions, this.Prop, context);
        }

        public virtual void OnInitialise()
        {
            isReady = true;
            TriggeredDuringInitialisation = false;
        }

        public virtual void OnTransitionIn()
        {
            isReady = true;
            TriggeredDuringInitialisation = false;
            Count = 0;
        }

        public virtual void OnTransitionOut()
        {
            isReady = false;
        }
    }
}
