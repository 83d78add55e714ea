/*
 * Turns <prereq> definition nodes into typed prerequisite objects and writes them back out as XML
 * or as a SmartFox object. CreateFromDefinitionXML picks the subclass from the type attribute and
 * lets it read its own attributes. Each subclass's Write fills whichever of the node or the object
 * is non-null, so one method serves both outputs.
 */
using Sfs2X.Entities.Data;

namespace QuestSystem
{
	// What a quest needs before it may be offered: a finished quest, a character level or items; kept as <prereq type=".."/> in the definition.
	public abstract class BaseQuestPrerequisite
	{
		public const string NodeName = "prereq";
		protected const string TypeAttrName = "type";

		protected abstract string TypeName { get; }

		protected abstract void FromDefinitionXML(XMLNode node);

		protected abstract void Write(XMLNode node, ISFSObject obj);

		public XMLNode ToDefinitionXML()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute(TypeAttrName, TypeName);
			// Only the node is passed, so subclasses skip their SFSObject puts, and the type
			// attribute is written here rather than by Write.
			Write(node, null);
			return node;
		}

		public ISFSObject ToDefinitionSFSObject()
		{
			ISFSObject obj = new SFSObject();
			// The object gets no type entry, only the subclass's fields, under its own key names
			// such as questKey and itemKey instead of the XML attribute names.
			Write(null, obj);
			return obj;
		}

		public static BaseQuestPrerequisite CreateFromDefinitionXML(XMLNode node)
		{
			BaseQuestPrerequisite prerequisite;
			// A missing type attribute becomes an empty string and, like any unknown type, returns
			// null rather than throwing. "Quest" and "quest" both create a QuestPrerequisite.
			switch ((node.GetString(TypeAttrName) ?? "").ToLowerInvariant())
			{
				case "quest": prerequisite = new QuestPrerequisite(); break;
				case "level": prerequisite = new LevelPrerequisite(); break;
				case "item": prerequisite = new ItemPrerequisite(); break;
				default: return null;
			}
			prerequisite.FromDefinitionXML(node);
			return prerequisite;
		}
	}

	public class QuestPrerequisite : BaseQuestPrerequisite
	{
		public string QuestKey;

		protected override string TypeName { get { return "quest"; } }

		protected override void FromDefinitionXML(XMLNode node) { QuestKey = node.GetString("key"); }

		protected override void Write(XMLNode node, ISFSObject obj)
		{
			if (node != null) node.SetAttribute("key", QuestKey);
			if (obj != null) obj.PutUtfString("questKey", QuestKey);
		}
	}

	public class LevelPrerequisite : BaseQuestPrerequisite
	{
		public int CharLevelId;

		protected override string TypeName { get { return "level"; } }

		protected override void FromDefinitionXML(XMLNode node) { CharLevelId = node.GetInteger("level", 0); }

		protected override void Write(XMLNode node, ISFSObject obj)
		{
			if (node != null) node.SetAttribute("level", CharLevelId.ToString());
			if (obj != null) obj.PutInt("level", CharLevelId);
		}
	}

	public class ItemPrerequisite : BaseQuestPrerequisite
	{
		public string ItemKey;
		public int ItemAmount = 1;

		protected override string TypeName { get { return "item"; } }

		protected override void FromDefinitionXML(XMLNode node)
		{
			ItemKey = node.GetString("key");
			ItemAmount = node.GetInteger("amount", 1);
		}

		protected override void Write(XMLNode node, ISFSObject obj)
		{
			if (node != null) { node.SetAttribute("key", ItemKey); node.SetAttribute("amount", ItemAmount.ToString()); }
			if (obj != null) { obj.PutUtfString("itemKey", ItemKey); obj.PutInt("amount", ItemAmount); }
		}
	}
}
