/*
 * Tool kinds with None at zero, so a default value means no tool.
 */
namespace ResistanceAcademy
{
	public enum ToolType
	{
		None,
		BibleReader,
		PostmansJournal,
		CallToAction
	}
}
