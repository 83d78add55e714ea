namespace QuestSystem
{
	/// <summary>
	/// represents the committed state.  Used internally by the Quest system, this is simply a record of what has changed
	/// and the new state of the changes.
	/// </summary>
	public class QuestEventResult
	{
		/// <summary>
		/// Every flag starts false and records only what an event changed.
		/// </summary>
		public bool dirty = false;
		public bool conditionCompleted = false;
		public bool taskCompleted = false;
		public bool questCompleted = false;
	}
}
