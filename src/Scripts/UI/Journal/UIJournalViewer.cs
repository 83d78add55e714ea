/*
 * Builds and drives the journal viewer panel. Show reads the user's journal-page items, sorts them
 * by key and turns each into a segment grouped by episode. Each segment's template bundle
 * downloads asynchronously and fills in the chapter book's title and icon when it arrives. Clicks
 * then move from episode books, to section entries, to page templates laid out in a grid.
 * UpdateFocus and the close methods walk that chain back, and Hide releases the player and unloads
 * every bundle loaded for the segments.
 */
using System;
using System.Collections.Generic;
using Bundles;
using Item;
using UnityEngine;

public class UIJournalViewer : UIGamePanel {
    public enum Section {
        None,
        S01,
        S02,
        S03,
        S04,
        S05,
        S06,
        S07,
        S08,
        S09,
        S10
    }

    public enum Episode {
        None,
        E00,
        E01,
        E02,
        E03
    }

    public enum Page {
        None,
        P01,
        P02,
        P03,
        P04,
        P05
    }

    /// <summary>
    /// When false, ClickEvent(Episode) skips the section list and shows every page of the episode,
    /// and Show hides the section and page sprites.
    /// </summary>
    public bool UseSections;
    public UISprite spriteSection;
    public UISprite spritePages;

    /// <summary>
    /// Segments grouped by the episode parsed from each item key. The first segment of an episode
    /// also creates that episode's chapter object in EpisodeObjects, so the two dictionaries share
    /// keys.
    /// </summary>
    private Dictionary<Episode, List<PostmansJournal.JournalSegment>> EpisodeDataSet =
        new Dictionary<Episode, List<PostmansJournal.JournalSegment>>();

    private Episode SelectedChapter;

    public UnityEngine.GameObject FXChapter;
    public UnityEngine.GameObject FXSection;

    private Dictionary<Episode, UnityEngine.GameObject> EpisodeObjects =
        new Dictionary<Episode, UnityEngine.GameObject>();

    public UITable uiTableChapter;
    public UITable uiTableSection;

    public UIGrid uiGridPages;
    public ScrollviewControl scrollViewControl;

    public List<UnityEngine.GameObject> FXPageTemplates = new List<UnityEngine.GameObject>();

    public UnityEngine.Animation openSection;
    public UnityEngine.Animation openEpisode;

    /// <summary>
    /// The camera is turned off while the panel is open, and Hide turns it back on.
    /// </summary>
    public override void Show() {
        base.Show();
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.QuestViewer;
        ExplorableRoomLogic.instance.SetPlayerLock(true);
        SetupJournal();
        
        spriteSection.enabled = UseSections;
        spritePages.enabled = UseSections;
        
        if (ExplorableRoomLogic.instance) {
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = false;
        }
    }

    public override void Hide() {
        if (ExplorableRoomLogic.instance) {
            ExplorableRoomLogic.instance.playerCamera.cam.enabled = true;
        }

        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
        ExplorableRoomLogic.instance.SetPlayerLock(false);
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);

        // Bundle Unloading
        foreach (KeyValuePair<Episode, List<PostmansJournal.JournalSegment>> element in EpisodeDataSet) {
            foreach (var journal in element.Value) {
                var bk = JournalViewerTemplateAsset.CreateBundleKey(journal.Item.ItemKey);
                BundleManager.Instance.UnloadBundle(bk);
            }
        }
        base.Hide();
    }

    /// <summary>
    /// Static, so the last clicked episode and section are shared by every viewer instance and kept
    /// after it closes.
    /// </summary>
    private static class Pointer {
        public static Episode Episode;
        public static Section Section;
        public static Page Page;
    }

    /// <summary>
    /// True when there are zero or one episodes.
    /// </summary>
    private bool oneQuestVein {
        get {
            if (EpisodeDataSet.Count > 1)
                return false;
            return true;
        }
    }

    private enum View {
        Quest,
        SubQuestBook,
        JournalPane
    }

    /// <summary>
    /// Sorting by ItemKey fixes the order in which episodes first appear, and so the order of the
    /// chapter books and of the segments inside each episode.
    /// </summary>
    public void SetupJournal() {
        var itemList = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.PostmansPage);
        itemList.Sort((x, y) => x.ItemKey.CompareTo(y.ItemKey));
        
        for (int i = 0; i < itemList.Count; i++) {
            Debug.Log("Initail order " + itemList[i].defn.key);
            ConstructPage(itemList[i]);
        }
    }

    /// <summary>
    /// Keys of 10 characters or fewer are logged and skipped. Longer keys go to the Build methods,
    /// which read fixed three-character fields from them.
    /// </summary>
    private void ConstructPage(UserItem item) {
        if (item.defn.key.Length <= 10) {
            Debug.LogError("The Journal entry " + item.defn.key + " is not in the correct format. Expected; Episode/Section/Page. Aborting construction for this page.");
            return;
        }
        
        var e = BuildEpisode(item.defn.key);
        var p = BuildPage(item.defn.key);
        var s = BuildSection(item.defn.key);

        // The segment is stored before its template arrives. Title, Texture and TemplateAsset stay
        // unset until the download callback runs.
        PostmansJournal.JournalSegment segment = new PostmansJournal.JournalSegment(e, p, s, item);

        // Load the Journal Template
        var bundleKey = JournalViewerTemplateAsset.CreateBundleKey(item.ItemKey);

        // ConstructEpisode runs only for an episode's first segment, so each episode gets exactly
        // one chapter object.
        if (!EpisodeDataSet.ContainsKey(e)) {
            List<PostmansJournal.JournalSegment> journals = new List<PostmansJournal.JournalSegment>();
            journals.Add(segment);
            
            EpisodeDataSet[e] = journals;
            ConstructEpisode(e);
        }
        else {
            EpisodeDataSet[e].Add(segment);
        }

        // If the asset comes back null, the segment keeps no TemplateAsset, and ConstructPages
        // later logs and skips it.
        StartCoroutine(BundleManager.Instance.DownloadAndDo<JournalViewerTemplateAsset>(bundleKey, (asset) => {
            if (asset == null) {
                Debug.LogError("Journal viewer asset is null " + bundleKey.InnerKey);
                return;
            }

            segment.TemplateAsset = asset;
            segment.Title = asset.ChapterTitle;
            segment.Texture = asset.ChapterIcon;
            
            Debug.Log("Updating chapter + " + item.ItemKey + asset.ChapterTitle);
            UpdateChapter(segment, e);
            
        }, Requests.RequestType.DefaultHighest, false));
        
        uiTableChapter.Reposition();
    }

    /// <summary>
    /// Callback target for each finished template download. With several segments in one episode,
    /// the chapter shows whichever segment's title arrived last.
    /// </summary>
    private void UpdateChapter(PostmansJournal.JournalSegment s, Episode e) {
        Debug.Log("Updating chapter " + s.Title + " " +  e.ToString());
        foreach (KeyValuePair<Episode, UnityEngine.GameObject> element in EpisodeObjects) {
            Debug.Log(" value of all;//" + element.Key.ToString());
        }
        
        var chapter = EpisodeObjects[e];

        chapter.GetComponentInChildren<ClickableUIItem>().Title.characterSize = 0.07f;
        // Titles of 19 or more characters use 0.04, and all others use 0.07. For example, a
        // 20-character title gets the smaller size.
        if (s.Title.Length > 18) {
            // Reduce the size of the font for the Chapter title text if the title extends beyond 18 characters
            chapter.GetComponentInChildren<ClickableUIItem>().Title.characterSize = 0.04f;
        }
        chapter.GetComponentInChildren<ClickableUIItem>().Title.text = s.Title;
        chapter.GetComponentInChildren<ClickableUIItem>().Icon.mainTexture = s.Texture;
    }

    /// <summary>
    /// Characters 3 to 5 must spell an Episode member. For example, a key "abcE01_S02_P03" yields
    /// E01, S02 and P03 from the three Build methods. A field that names no member makes Enum.Parse
    /// throw.
    /// </summary>
    private Episode BuildEpisode(string key) {
        return (Episode) Enum.Parse(typeof(Episode), key.Substring(3, 3));
    }

    private Section BuildSection(string key) {
        return (Section) Enum.Parse(typeof(Section), key.Substring(7, 3));
    }

    private Page BuildPage(string key) {
        return (Page) Enum.Parse(typeof(Page), key.Substring(11, 3));
    }

    private void ConstructChapters() {
        foreach (KeyValuePair<Episode, List<PostmansJournal.JournalSegment>> element in EpisodeDataSet) {
            ConstructEpisode(element.Key);
        }
    }

    /// <summary>
    /// Adds a chapter book under the chapter table and registers it by episode. Adding an episode
    /// twice would throw on the duplicate dictionary key.
    /// </summary>
    private void ConstructEpisode(Episode e) {
        var episode = NGUITools.AddChild(uiTableChapter.gameObject, FXChapter);
        episode.GetComponentInChildren<ClickableUIItem>().Build(e, this);
        episode.name = "EPISODE - " + e.ToString();
        EpisodeObjects.Add(e, episode);
    }
    
    private void ConstructSection(Episode e, Section s) {
        var section = NGUITools.AddChild(uiTableSection.gameObject, FXSection);
        section.GetComponentInChildren<ClickableUIItem>().Build(e, s, this);
        section.gameObject.name = "SECTION - " + s.ToString();
    }

    // Construct method needs to know where the template is going
    private void ConstructPages(PostmansJournal.JournalSegment j, int sectionNumber) {
        uiGridPages.keepWithinPanel = true;
        
        var data = j.TemplateAsset;
        if (data == null) {
            Debug.LogError("Journal viewer asset is not available for " + j.Item.ItemKey);
            return;
        }
        
        // Each page's TemplateID indexes FXPageTemplates, so it must be below that list's count.
        for (int i = 0; i < data.PageData.Count; i++) {
            Debug.Log("Available templates " + FXPageTemplates.Count +  "- Asking for template " + j.TemplateAsset.PageData[i].TemplateID);
            Debug.Log(FXPageTemplates[j.TemplateAsset.PageData[i].TemplateID]);
            var grid = NGUITools.AddChild(uiGridPages.gameObject, FXPageTemplates[j.TemplateAsset.PageData[i].TemplateID]);
            grid.name = "Section " + sectionNumber + " -  Page " + (i+1) + " / " + data.PageCount + " - Template : " + FXPageTemplates[j.TemplateAsset.PageData[i].TemplateID];
            List<ModuleData> list = data.PageData[i].TemplateModuleData;
            // We want to position these behind the visible scrollview
            grid.GetComponent<JournalViewerTemplate>().Fill(list);
            grid.transform.localPosition = new Vector3(transform.localPosition.x, -1000.0f);
            Debug.Log("Construction of " + i + " > " + grid.name);
        }
        uiGridPages.Reposition();
    }

    /// <summary>
    /// "Sections" steps back from pages to the section list. "Episodes" steps back to the chapter
    /// books, clearing both pages and sections.
    /// </summary>
    public void UpdateFocus(string s) {
        if (s == "Sections") {
            DestroyPages();
            CloseSections();
        }
        else if (s == "Episodes") {
            DestroyPages();
            DestroySections();
            CloseEpisodes();
        }
    }

    /// <summary>
    /// The clip starts at its end and plays at speed -2, so the book closes backwards at double
    /// speed. Clearing openSection makes a second call do nothing.
    /// </summary>
    private void CloseSections() {
        if (openSection == null) return;
        
        openSection.GetComponent<Animation>()["Book_Open_Blast_v02"].speed = -2f;
        openSection.GetComponent<Animation>()["Book_Open_Blast_v02"].time = openSection.GetComponent<Animation>()["Book_Open_Blast_v02"].length;
        openSection.Play("Book_Open_Blast_v02");
        openSection = null;
    }
    
    /// <summary>
    /// Same reverse-play as CloseSections but at normal speed. ReversePart then slides the
    /// neighbouring books back.
    /// </summary>
    private void CloseEpisodes() {
        if (openEpisode == null) return;
        
        openEpisode.GetComponent<Animation>()["Book_Open_Blast_v02"].speed = -1f;
        openEpisode.GetComponent<Animation>()["Book_Open_Blast_v02"].time = openEpisode.GetComponent<Animation>()["Book_Open_Blast_v02"].length;
        openEpisode.GetComponent<Animation>().Play("Book_Open_Blast_v02");
        AudioService.Instance.UI.PlayUIAudio("JournalClose", 0.4f);
        ReversePart();
        
    }

    private TweenPosition bookPartPreviousTween;
    private TweenPosition bookPartNextTween;

    /// <summary>
    /// Plays the neighbour tweens made by PartBooks in reverse. When each one finishes, its handler
    /// destroys the tween component and clears the open animations.
    /// </summary>
    private void ReversePart() {
        if (bookPartPreviousTween) {
            bookPartPreviousTween.PlayReverse();
            EventDelegate.Add(bookPartPreviousTween.onFinished, ReverseRemoveTweenComponent);
        }

        if (bookPartNextTween) {
            bookPartNextTween.PlayReverse();
            EventDelegate.Add(bookPartNextTween.onFinished, ForwardRemoveTweenComponent);
        }

        if (bookPartNextTween || bookPartPreviousTween == null) {
            openSection = null;
            openEpisode = null;
        }
    }

    private void ForwardRemoveTweenComponent() {
        if (bookPartNextTween) {
            Destroy(bookPartNextTween);
        }
        openSection = null;
        openEpisode = null;
    }
    
    private void ReverseRemoveTweenComponent() {
        if (bookPartPreviousTween) {
            Destroy(bookPartPreviousTween);
        }
        openSection = null;
        openEpisode = null;
    }

    /// <summary>
    /// Children are collected first so the loop does not run over a child list that destruction may
    /// change.
    /// </summary>
    private void DestroyPages() {
        var children = new List<UnityEngine.GameObject>();
        
        foreach(Transform child in uiGridPages.transform) {
            children.Add(child.gameObject);
        }
        
        children.ForEach(child => NGUITools.Destroy(child));
    }
    
    private void DestroySections() {
        var children = new List<UnityEngine.GameObject>();
        foreach(Transform child in uiTableSection.transform) {
            children.Add(child.gameObject);
        }
        children.ForEach(child => Destroy(child));
    }

    /// <summary>
    /// The HashSet builds one section entry for each distinct Section, in the order the sections
    /// first appear among the episode's segments.
    /// </summary>
    public void ClickEvent(Episode e) {
        List<PostmansJournal.JournalSegment> epSet = EpisodeDataSet[e];
        Pointer.Episode = e;
        if (UseSections) {
            var builtSections = new HashSet<Section>();
            foreach (var section in epSet) {
                if (builtSections.Add(section.Section)) {
                    ConstructSection(e, section.Section);
                }
            }

            uiTableSection.Reposition();
            scrollViewControl.FocusScrollView("Sections");
        } else {
            ClickEvent(e, Section.None, true);
        }
    }

    /// <summary>
    /// Finds the chapter objects just before and just after e, in the dictionary's enumeration
    /// order. Those two neighbours slide 750 units left and right over 0.5 seconds, and the tweens
    /// are kept for ReversePart.
    /// </summary>
    public void PartBooks(Episode e) {
        var passed = false;
        UnityEngine.GameObject epPrevious = null;
        UnityEngine.GameObject epForward = null;
        foreach (KeyValuePair<Episode, UnityEngine.GameObject> element in EpisodeObjects) {
            if (!passed) {
                if (element.Key == e) {
                    passed = true;
                }
                else {
                    epPrevious = element.Value;
                }
            } else {
                epForward = element.Value;
                break;
            }
        }
        
        if (epPrevious != null) {
            Debug.Log("Previous   " + epPrevious.gameObject.name);
            var tPos = epPrevious.gameObject.AddComponent<TweenPosition>();
            tPos.from = epPrevious.transform.localPosition;
            tPos.to = new Vector3(epPrevious.transform.localPosition.x - 750, epPrevious.transform.localPosition.y);
            tPos.duration = 0.5f;
            tPos.PlayForward();
            bookPartPreviousTween = tPos;
        }

        if (epForward != null) {
            Debug.Log("Forward   " + epForward.gameObject.name);
            var tPos = epForward.gameObject.AddComponent<TweenPosition>();
            tPos.from = epForward.transform.localPosition;
            tPos.to = new Vector3(epForward.transform.localPosition.x + 750, epForward.transform.localPosition.y);
            tPos.duration = 0.5f;
            tPos.PlayForward();
            bookPartNextTween = tPos;
        }
    }

    /// <summary>
    /// Builds pages for segments whose Section equals s, or for every segment when showAllSections
    /// is true. j counts the segments built, so the third matching segment is named "Section 2".
    /// </summary>
    public void ClickEvent(Episode e, Section s, bool showAllSections = false) {
        Pointer.Section = s;
        List<PostmansJournal.JournalSegment> epSet = EpisodeDataSet[e];
        int j = 0;
        Debug.Log("Construction of " + e + " " + s + " " + j);
        foreach (var section in epSet) {
            if (!showAllSections) {
                if (section.Section == s) {
                    ConstructPages(section, j++);
                }
            } else {
                ConstructPages(section, j++);
            }
        
        }
        scrollViewControl.FocusScrollView("Pages");
    }

    public void ClickEvent(Page p) {
    }
}
