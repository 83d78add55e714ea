/*
 * Tracks one item the player holds: key, a clamped count, an optional cap, seen and member flags
 * and an optional XML details node. It loads from an XML uitem node or a server SFSObject with
 * short keys, writes back to XML, and builds SFSObject change requests under the longer key names.
 * The definition behind defn comes from ItemManager on first use and is cached; HasTag goes
 * through it.
 */
using UnityEngine;
using System;

using Sfs2X.Entities.Data;

namespace Item
{
    [System.Serializable]
    public class UserItem
    {
        private const string ItemKeyVarName = "ITEM_KEY";
        private const string CountVarName = "COUNT";
        private const string IsSeenVarName = "IS_SEEN";
        private const string DetailsVarName = "DETAILS";

        public string ItemKey;
        public int Max;
        public bool IsSeen;
        public bool MemberOnly;

        private int _count;
        private XMLNode _details;
        private ItemDefn itemDefn;

        public void FromXML(XMLNode itemNode)
        {
            ItemKey = itemNode.Attributes["itemkey"];
            // Count is set before Max, so its clamp uses the Max held before this call.
            Count = itemNode.GetInteger("count", 0);
            Max = itemNode.GetInteger("max", 0);
            IsSeen = itemNode.GetBoolean("isSeen", false);
            MemberOnly = itemNode.GetBoolean("memberonly", false);

            _details = itemNode.GetFirstNodeOfType("details");
        }

        public XMLNode ToXML()
        {
            XMLNode itemNode = new XMLNode();
            itemNode.ElementName = "uitem";
            itemNode.SetAttribute("itemkey", ItemKey);
            itemNode.SetAttribute("count", Count.ToString());
            // max and isSeen are written only at non-zero or true values.
            if(Max > 0)
            {
                itemNode.SetAttribute("max", Max.ToString());
            }

            if(IsSeen)
            {
                itemNode.SetAttribute("isSeen", IsSeen.ToString());
            }

            if (_details != null)
            {
                itemNode.AddNode(_details);
            }

            return itemNode;
        }

        /// <summary>
        /// Clamps in order: definition limit, Max, then zero, each test comparing the incoming
        /// value. With maxAmount 10 and Max 12, setting 15 gives 10, then 12, since the Max test
        /// also sees 15; -3 gives 0. The definition limit applies only when itemDefn is already
        /// cached, as the setter reads the field rather than defn.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set {
                _count = value;
                if( itemDefn != null && value > itemDefn.maxAmount ) {
                    _count = itemDefn.maxAmount;
                }
                if( Max > 0 && value > Max ) {
                    _count = Max;
                }
                if( value < 0 ) {
                    _count = 0;
                }
            }
        }

        public ItemDefn defn {
            get {
                if( itemDefn == null && !string.IsNullOrEmpty(ItemKey) ) {
                    itemDefn = ItemManager.Instance.GetItemDefinition(ItemKey);
                }
                return itemDefn;
            }
        }

        /// <summary>
        /// Creates and keeps an empty details node on first read, so once Details has been read, as
        /// ToString does, ToXML includes a details child.
        /// </summary>
        public XMLNode Details
        {
            get
            {
                if (_details == null)
                {
                    _details = new XMLNode("details");
                }
                return _details;
            }
        }

        public void SetDetails(XMLNode n) {
            _details = n;
        }

        public bool HasTag(string tag) {
            return defn.HasTag( tag );
        }

        public UserItem() { }

        public UserItem( string key, int amount = 0 ) : this() {
            ItemKey = key;
            Count = amount;
        }
        public UserItem( ItemDefn item ) : this() {
            ItemKey = item.key;
            itemDefn = item;
        }
        public UserItem( UserItem ui ) : this() {
            ItemKey = ui.ItemKey;
            Max = ui.Max;
            IsSeen = ui.IsSeen;
            MemberOnly = ui.MemberOnly;
            // Copies the count field directly, bypassing the clamps, and shares the same details
            // node with the source.
            _count = ui._count;
            _details = ui._details;
            itemDefn = ui.itemDefn;
        }

        public static ISFSObject ToSFSItemChange(string itemKey, int count, bool? isSeen = null, XMLNode details = null)
        {
            // Returns null for an empty key; isSeen and details are added only when given, details
            // as its XML string.
            if(string.IsNullOrEmpty(itemKey))
            {
                return null;
            }

            ISFSObject itemObj = new SFSObject();

            itemObj.PutUtfString(ItemKeyVarName, itemKey);
            itemObj.PutInt(CountVarName, count);

            if(isSeen.HasValue)
            {
                itemObj.PutBool(IsSeenVarName, isSeen.Value);
            }

            if(details != null)
            {
                itemObj.PutUtfString(DetailsVarName, details.ToString());
            }

            return itemObj;
        }
		
		public void FromSFSObject(SFSObject sfsObject)
		{
			ItemKey = sfsObject.GetUtfString("ik");
			Count = sfsObject.GetInt("c");

            // max and is fall back to 0 and false when absent, while ik, c and mo are read without
            // a presence check.
            Max = sfsObject.ContainsKey("max") ? sfsObject.GetInt("max") : 0;
            IsSeen = sfsObject.ContainsKey("is") ? sfsObject.GetBool("is") : false;
            MemberOnly = sfsObject.GetBool("mo");
            _details = sfsObject.ContainsKey("d") ? Xml.XMLNodeHandler.convert(sfsObject.GetUtfString("d")) : null;
		}

        public override string ToString()
        {
            return string.Format("Key={0}, Count={1}, IsSeen={2}, Details={3}", ItemKey, Count, IsSeen, Details.ToString());
        }
    }
}
