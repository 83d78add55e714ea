/*
 * Satisfied when the quest manager's current episode code reports IsAfter for the configured
 * Episode.
 */
using QuestSystem;

namespace InteractionSystem
{
    namespace Conditions
    {
        public class ConditionFinishedEpisode : Condition
        {
            public EpisodeCode Episode;

            protected override bool conditionMetImpl
            {
                get { return QuestManager.Instance.CurrentEpisode.Code.IsAfter(Episode); }
            }

        }
    }
}
