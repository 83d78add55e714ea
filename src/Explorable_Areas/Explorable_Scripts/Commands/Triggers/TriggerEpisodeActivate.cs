/*
 * Runs the actions each time the EpisodeManager raises an activation event for the configured
 * episode. The handler is attached in Start and detached in OnDestroy.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerEpisodeActivate : Trigger
    {
        public EpisodeCode episode;

        void Start()
        {
            bool isActive = EpisodeManager.Instance.IsEpisodeActive(episode);
            EpisodeManager.Instance.OnEpisodeActivate += HandleEpisodeActivate;
        }

        void OnDestroy()
        {
            // Detaches only while the manager still exists, so destroying this component does not
            // depend on one being present.
            if (EpisodeManager.IsCreated)
            {
                EpisodeManager.Instance.OnEpisodeActivate -= HandleEpisodeActivate;
            }
        }

        private void HandleEpisodeActivate(EpisodeCode ep)
        {
            if (ep == episode)
            {
                TriggerActions();
            }
        }


    }
}
