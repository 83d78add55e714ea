/*
 * Starts a countdown while the player stands inside this collider and runs the actions when it
 * ends, as long as a transition is still allowed then. OnTriggerStay checks CanTransition on every
 * physics step and starts the BeginCountdown coroutine once. Leaving the collider or disabling the
 * component stops the countdown and hides the timer. CanTransition refuses when there is no local
 * user, when a transition is running or was running on entry, or when a user transaction is
 * pending; in that last case it also shows the busy message.
 */
using UnityEngine;
using System;
using System.Collections;

namespace InteractionSystem.Triggers
{
    [Obsolete("See RoomPortalTrigger and TriggerTransition instead")]
    [RequireComponent(typeof(Collider))]
    public class TriggerTransitionWithCustomAction : Trigger
    {
        public string targetRoomID;
        public TransitionCogController transitionCogController;
        public int DelayTime = 2;
        public Behaviour animationToFreezeOnTimerStart;
        private bool startedCountdown = false;
        /// <summary>
        /// Set on entry if a transition was already running, and blocks the countdown until the
        /// player leaves and comes back.
        /// </summary>
        bool playerEnteredWhileTransitioning = false;
        public UIHUDPanel hud;
        void OnTriggerEnter(Collider other)
        {
            if (other.tag != "Player")
                return;

            // Recorded only on entry, so a player who arrives during a transition must exit and
            // re-enter before a countdown can start.
            playerEnteredWhileTransitioning = Transition.TransitionManager.IsTransitioning;
        }

        void OnTriggerStay(Collider other)
        {
            if (other.tag != "Player")
                return;

            if (!CanTransition())
                return;

            // Stay is reported repeatedly; this flag keeps the coroutine from being started more
            // than once.
            if (!startedCountdown)
                StartTrigger();

            // Reaching this line means CanTransition passed, so any busy message it showed earlier
            // is cleared.
            Requests.RequestManager.Instance.ShowBusyMessage(false);
        }

        void OnTriggerExit(Collider other)
        {
            if (other.tag != "Player")
                return;

            if (startedCountdown)
                StopTrigger();

            Requests.RequestManager.Instance.ShowBusyMessage(false);
            // Cleared so the next entry records the transition state afresh.
            playerEnteredWhileTransitioning = false;
        }

        bool CanTransition()
        {
            if (GameCore.Instance.LocalUser == null)
                return false;

            if (Transition.TransitionManager.IsTransitioning || playerEnteredWhileTransitioning)
                return false;

            var requestManager = Requests.RequestManager.Instance;
            if (requestManager.UserTransactionStack.HasTransactionInProgress)
            {
                requestManager.ShowBusyMessage(true);
                return false;
            }

            return true;
        }

        private void StartTrigger()
        {
            if (transitionCogController)
                transitionCogController.SetStateToActive(true);
            AudioService.Instance.UI.PlayUIAudio("RoomTransitionSign");

            startedCountdown = true;
            // Started by name, so StopTrigger can halt it by passing the same string to
            // StopCoroutine.
            StartCoroutine("BeginCountdown");
        }

        void StopTrigger()
        {
            if (transitionCogController)
                transitionCogController.SetStateToActive(false);
            // don't play the stop sound if the trigger is no longer active
            // because the player triggered a transition
            if (!Transition.TransitionManager.IsTransitioning)
            {
                AudioService.Instance.UI.StopUIAudio("RoomTransitionSign");
                AudioService.Instance.UI.PlayUIAudio("RoomTransitionSignOut");
            }

            startedCountdown = false;
            StopCoroutine("BeginCountdown");
            LevelTransitionController.instance.ShowTimer(false);
        }

        void OnDisable()
        {
            // we need this terribly complex if statement because LevelTransitionController.instance
            // is going to be null if the game asset bundle isn't loaded yet.
            if (GameCore.IsCreated && startedCountdown && LevelTransitionController.instance != null)
                StopTrigger();

            if (Requests.RequestManager.IsCreated)
                Requests.RequestManager.Instance.ShowBusyMessage(false);
        }


        private IEnumerator BeginCountdown()
        {
            LevelTransitionController.instance.ShowTimer(true);
            int seconds = DelayTime;
            string portalTargetName = Map.RegionController.GetRoomName(targetRoomID);
            LevelTransitionController.instance.setCountdownTimer(seconds, portalTargetName);

            // Waits slightly less than the displayed count: with DelayTime 2, the transition fires
            // after 1.7 seconds.
            yield return new WaitForSeconds(seconds - 0.3f);

            MakeTransition();

        }

        public void MakeTransition()
        {
            // Checked again because things may have changed during the wait; failing here cancels
            // the countdown and resets the sign.
            if (!CanTransition())
            {
                StopTrigger();
                return;
            }

            TriggerActions();
            LevelTransitionController.instance.ShowTimer(false);
        }
    }
}
