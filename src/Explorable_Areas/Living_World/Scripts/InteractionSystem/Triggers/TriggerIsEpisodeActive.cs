/*
 * At Start, fires the actions once if the episode's active state equals isActive; later changes
 * are not watched.
 */
using UnityEngine;

namespace InteractionSystem.Triggers
{
    public class TriggerIsEpisodeActive : Trigger
    {
        public EpisodeCode episode;
        public bool isActive=true;

        void Start()
        {
            if(EpisodeManager.Instance.IsEpisodeActive(episode)==isActive)
                TriggerActions();
        }
    }
}
