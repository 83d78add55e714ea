/*
 * Five activity kinds here, separate from the Tracking ActivityType enum of the same name.
 */
namespace ResistanceAcademy
{
    public enum ActivityType
    {
		Workbook,
		ComparisonEngine,
		ActionLearning,
		FictionEngine,
		ThemeMachine
    }
}
