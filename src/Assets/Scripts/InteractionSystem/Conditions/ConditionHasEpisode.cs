/*
 * Satisfied when the PermissionManager singleton's HasEpisode returns true for RequiredEpisode.
 */
namespace InteractionSystem.Conditions
{
    public class ConditionHasEpisode : Condition
    {
        public EpisodeCode RequiredEpisode;
        protected override bool conditionMetImpl
        {
            get { return Singleton<PermissionManager>.Instance.HasEpisode(RequiredEpisode); }
        }

    }
}
