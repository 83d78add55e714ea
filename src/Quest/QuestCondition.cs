using System;
using System.Collections.Generic;

namespace QuestSystem
{
	public abstract class QuestCondition
	{
		// the XML node name
		public const string NodeName = "cond";
		// the XML key
		public string key = "";
		// the XML text
		public string text = "";
		// the script to run if the condition is met (thru the task)
		public string script = "";

		// the xml node attribute name for Key
		public const string KeyAttrName = "key";
		// the xml attribute name when storing the type
		const string TypeAttrName = "type";
		// the xml node name for text
		const string TextNodeName = "text";
		// the xml node attribute name for IsMet
		const string IsMetAttrName = "isMet";

		// true of the condition is met
		bool isMet = false;

		/// <summary>
		/// Returns true or false depending on whether the quest condition is met.
		/// </summary>
		/// <returns>Returns true or false depending on whether the quest condition is met</returns>
		public virtual bool Check ()
		{
			// The base condition is never met by checking; subclasses must override this.
			return false;
		}

		/// <summary>
		/// returns the IsMet flag - some conditions (the default) latch the IsMet and can only get reset by calling 
		/// Reset.  other can change their status based on their conditions.
		/// </summary>
		/// <value>The isMet flag</value>
		public virtual bool IsMet {
			get {
				// The base flag latches: Check never sets it, so it changes only through the
				// setter, Reset or FromUserXML.
				return isMet;
			}
			set {
				isMet = value;
			}
		}

		/// <summary>
		/// Process the specified event and optional data.  This allows the condtion to process an event (e.g. an NPC
		/// was killed) rather than waiting for the condition to be met.
		/// </summary>
		/// <param name="qe">event to process.</param>
		/// <param name="qer">data.</param>
		public virtual void ProcessEvent (QuestEvent qe, QuestEventResult qer)
		{
		}

		/// <summary>
		/// resets the IsMet flag to false
		/// </summary>
		public virtual void Reset ()
		{
			isMet = false;
		}

		/// <summary>
		/// Loads this condition from the XML node.  Note that this class only saves the key and 
		/// text fields (plus the type to create the object).  You should override this method 
		/// to load other, derived attributes as required.
		/// </summary>
		/// <param name="node">XML node to load the cond from</param>
		public virtual void FromXML (XMLNode node)
		{
			key = node.GetString (KeyAttrName);
			text = node.GetTextNode (TextNodeName);
		}

		/// <summary>
		/// returns an XMLNode with this contidion's data.  Note that this class only saves the key and 
		/// text fields (plus the type to create the object).  You should override this method 
		/// to save other, derived attributes as required.
		/// </summary>
		/// <returns>The xml node with this object's data</returns>
		public virtual XMLNode ToXML ()
		{
			XMLNode node = new XMLNode (NodeName);

			node.SetAttribute (KeyAttrName, key);
			// The runtime type's full name is stored, so a derived condition is recreated as
			// itself rather than as the base class.
			node.SetAttribute (TypeAttrName, GetType ().FullName);
			node.AddTextNode (TextNodeName, text);

			return node;
		}

		/// <summary>
		/// Loads the user data from the given node (internally, it only reads the isMet flag).
		/// You should override this as required.
		/// </summary>
		/// <param name="node">Node.</param>
		public virtual void FromUserXML (XMLNode node)
		{
			// A missing isMet attribute loads as not met.
			isMet = node.GetBoolean (IsMetAttrName, false);
		}

		/// <summary>
		/// returns the user data for this condition (internal it only stores the isMet flag but you may override
		/// this as required).
		/// </summary>
		/// <returns>user data XML node</returns>
		public virtual XMLNode ToUserXML ()
		{
			XMLNode node = new XMLNode (NodeName);

			node.SetAttribute (KeyAttrName, key);
			// bool.ToString writes "True" or "False".
			node.SetAttribute (IsMetAttrName, isMet.ToString ());

			return node;
		}

		/// <summary>
		/// creates and initializes a condtion from the given XML node.
		/// </summary>
		/// <param name="node">XML node to load and create the condition from</param>
		/// <returns>The condition</returns>
		public static QuestCondition CreateFromXML (XMLNode node)
		{
			// Rebuilds the concrete subclass from the full type name that ToXML writes. The
			// subclass needs a public parameterless constructor. Type.GetType returns null for an
			// unknown name, and Activator.CreateInstance then throws.
			QuestCondition cond = (QuestCondition)Activator.CreateInstance (Type.GetType (node.GetString (TypeAttrName)));
			cond.FromXML (node);
			return cond;
		}

		/// <summary>
		/// creates and initializes a condtion from given user XML node.
		/// </summary>
		/// <param name="node">XML node to load and create the condition from</param>
		/// <returns>The condition</returns>
		public static QuestCondition CreateFromUserXML (XMLNode node)
		{
			// The node must carry the type attribute. FromUserXML only reads isMet, so key and
			// text stay empty unless set afterwards.
			QuestCondition cond = (QuestCondition)Activator.CreateInstance (Type.GetType (node.GetString (TypeAttrName)));
			cond.FromUserXML (node);

			return cond;
		}

		public override string ToString ()
		{
			return text;
		}

		/// <summary>
		/// returns any appendable text for the cond.  Although having multiple lines is supported, the
		/// view of the data only shows the first line.
		/// </summary>
		/// <returns>The append text.</returns>
		public virtual string GetAppendText ()
		{
			return "";
		}
		/// <summary>
		/// Returns the validity.  If the error list doesnot contain any errors, then the condition is considered valid
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
		public bool IsValid {
			get {
				// Errors is virtual, so validity follows any override. The base list starts empty,
				// so a base condition is valid.
				return Errors.Count == 0;
			}
		}

		/// <summary>
		/// Gets the list of current errors.
		/// </summary>
		/// <value>The errors.</value>
		public virtual List<string> Errors {
			get {
				if (errors == null) {
					// Created lazily so Errors never returns null.
					errors = new List<string> ();
				}
				return errors;
			}
		}

		protected List<string> errors;
	}
}
