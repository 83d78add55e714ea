/*
 * Holds one journal chapter: a title, an icon and an ordered list of pages, each a template ID
 * with module data. PageCount and Chapter give indexed read access. CreateBundleKey builds an Item
 * bundle key with the PostmansJournal asset type.
 */
#region

using System.Collections.Generic;
using ResistanceAcademy;
using UnityEngine;

#endregion

[System.Serializable]
public class JournalViewerTemplateAsset : ScriptableObject
{
    #region Collection Key

    public const string AssetTypeName = "PostmansJournal";

    public static Bundles.BundleKey CreateBundleKey(string itemKey)
    {
        return new Bundles.BundleKey(Bundles.BundleType.Item, itemKey, AssetTypeName);
    }

    #endregion

    public List<ViewerPageAsset> PageData = new List<ViewerPageAsset>();
    public Texture2D ChapterIcon;
    public string ChapterTitle;

    public int PageCount
    {
        get { return PageData.Count; }
    }

    public ViewerPageAsset Chapter(int i)
    {
        // Any out-of-range index, including every index on an empty list, logs a message and
        // returns null instead of throwing.
        if (PageData.Count <= i || i < 0 || PageData.Count <= 0)
        {
            Debug.Log("No page being returned. ChapterDataCount: " + PageData.Count + " i = " + i);
            return null;
        }

        Debug.Log("returning " + i + " of " + PageData.Count);
        return PageData[i];
    }

    public void AddPage()
    {
        // New pages start with TemplateID 0 and no module data.
        var newChapter = new ViewerPageAsset();
        PageData.Add(newChapter);
    }

    public void RemovePage()
    {
        Debug.Log("Chapter contains pages: " + PageData.Count);

        if (PageData.Count < 1)
        {
            Debug.Log("no page to remove");
            return;
        }
        // Removes the last page; an empty list is left unchanged.
        PageData.RemoveAt(PageData.Count - 1);
    }
}

[System.Serializable]
public class ViewerPageAsset
{
    public int TemplateID;
    public List<ModuleData> TemplateModuleData = new List<ModuleData>();
}

[System.Serializable]
public class ModuleData
{
    public bool Tip;
    public string Header = "";
    public string Copy = "";
    public string TipHeader = "";
    public string TipCopy = "";
    public Color ColorTintBackground = Color.white;
    public Texture2D PictureTexture;
}
