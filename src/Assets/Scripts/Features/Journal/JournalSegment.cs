/*
 * Plain data holder tying a journal chapter, section and page to a user item; the other fields are
 * left for callers to fill in.
 */
using UnityEngine;

namespace PostmansJournal
{
    public class JournalSegment
    {
        public UIJournalViewer.Episode Chapter;
        public UIJournalViewer.Section Section;
        public UIJournalViewer.Page Page;
        public Item.UserItem Item;
        public JournalViewerTemplateAsset TemplateAsset;
        public Texture2D Texture;
        public string Title;
        

        /// <summary>
        /// part is stored as Page and shard as Section.
        /// </summary>
        public JournalSegment(UIJournalViewer.Episode chapter, UIJournalViewer.Page part, UIJournalViewer.Section shard, Item.UserItem item)
        {
            Chapter = chapter;
            Section = shard;
            Page = part;
            Item = item;
        }
    }
}
