/*
 * Met when the quest manager's current episode has the code stored in CurrentEpisode, compared by
 * equality.
 */
using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Conditions
{
    public class ConditionOnEpisode : Condition {
        public EpisodeCode CurrentEpisode;

        protected override bool conditionMetImpl
        {
            get { return QuestSystem.QuestManager.Instance.CurrentEpisode.Code == CurrentEpisode; }
        }

    }
}
