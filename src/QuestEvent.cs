using System;
using System.Collections.Generic;

namespace QuestSystem
{
	/// <summary>
	/// represents an event emitted with optional paremters.
	/// </summary>
	public class QuestEvent
	{
		/// <summary>
		/// The constructor does not set these, so they are null until assigned.
		/// </summary>
		public Quest Quest;
		public QuestTask Task;

		/// <summary>
		/// Initializes a new instance of the <see cref="QuestSystem.QuestEvent"/> class.
		/// </summary>
		/// <param name="type">Event type that is being emitted</param>
		/// <param name="key">Key identifying what the event type to apply to.  This can be an empty string.</param>
		public QuestEvent (string type, string key = "")
		{
			this.type = type;
			this.key = key;
		}

		/// <summary>
		/// Emitted event type - one of the EventName constants in QuestTask 
		/// </summary>
		/// <value>The type.</value>
		public string Type {
			get {
				return type;
			}

			set {
				type = value;
			}
		}
		/// <summary>
		/// Gets or sets the type of the key.  Depending on event type, this can be the npc, item name, etc...
		/// </summary>
		/// <value>The type of the key.</value>
		public string Key {
			get {
				return key;
			}

			set {
				key = value;
			}
		}
		/// <summary>
		/// Gets or sets the path.  This typically resolves to the test point name (so it really resolves to the location in the
		/// scene hierarchy of the object).
		/// </summary>
		/// <value>The path.</value>
		public string Path {
			get {
				return path;
			}

			set {
				path = value;
			}
		}

		/// <summary>
		/// The parameters for the event.  This is a dictionary of key/value pairs where the keys are strings
		/// (just like other acces into QUest variables) and the value is the parameter value in an object.
		/// </summary>
		public Dictionary<string, object> parameters = new Dictionary<string, object> ();

		/// <summary>
		/// return a string version.
		/// </summary>
		public override string ToString ()
		{
			string s = Type;

			// Empty or null key and path lines are left out.
			if (!string.IsNullOrEmpty (Key)) {
				s += "\nkey=" + Key;
			}
			if (!string.IsNullOrEmpty (Path)) {
				s += "\npath=" + Path;
			}
			// A blank line separates the header from the parameters, which follow in dictionary
			// order. For example, type "kill", key "orc" and count=3 give
			// "kill\nkey=orc\n\ncount=3".
			s += "\n";
			foreach (KeyValuePair<string, object> kvp in parameters) {
				s += string.Format ("\n{0}={1}", kvp.Key, kvp.Value);
			}

			return s;
		}

		string type;
		string key;
		/// <summary>
		/// The constructor never sets path, so it stays null until assigned.
		/// </summary>
		string path;
	}
}
