/*
 * Holds one item grant as an item key and amount plus an optional Key, and converts it to and from
 * an XML item node or into a UserItem.
 */
using UnityEngine;

namespace Item
{
	public class PackageItem
	{
		public const string NodeName = "item";

		public string ItemKey { get; private set; }
		public int Amount { get; private set; }
		public string Key = "";

		public PackageItem(string key, string itemKey, int amount) {
			Key = key;
			this.ItemKey = itemKey;
			this.Amount = amount;
		}

		public PackageItem(string itemKey, int amount)
			: this(null, itemKey, amount)
		{
		}

		public XMLNode ToXml() {
            XMLNode outNode = new XMLNode( NodeName );
			outNode.SetAttribute( "key", this.Key );
			outNode.SetAttribute("itemKey", this.ItemKey);
			outNode.SetAttribute("amount", this.Amount.ToString());
			
			return outNode;
		}

		public static PackageItem FromXml(XMLNode node)
		{
			// Returns null rather than throwing for a missing node, another element name, an empty
			// itemKey or a non-positive amount; the amount lookup passes 1 as its fallback.
			if(node == null || node.ElementName != NodeName ) {
				return null;
			}

			string key 		  = node.GetString("itemKey");
			int amount 		  = node.GetInteger("amount", 1);
			
			if(string.IsNullOrEmpty(key) || amount <= 0) {
				return null;
			}
			return new PackageItem(node.GetString("key"), key, amount);
		}
		
		public UserItem ToUserItem() {
			return new UserItem(this.ItemKey, this.Amount);
		}
		
		public override string ToString()
		{
			return string.Format( "Key={0}, Count={1}", ItemKey, Amount );
		}
	}
}
