/*
 * Handles a clickable book in the journal viewer that stands for an episode, a section or a page,
 * depending on which Build overload set it up. A click on an episode or section is refused while
 * the viewer already has one of that kind open. Otherwise the item registers its Animation as the
 * open one and starts OpenBook. OpenBook plays the opening animation and sounds, parts the books,
 * waits for the clip to end and then reports the click to the viewer.
 */
#region

using System.Collections;
using UnityEngine;

#endregion

public class ClickableUIItem : MonoBehaviour
{
    private enum UIItemType
    {
        Episode,
        Page,
        Section
    }

    private UIItemType ItemType;

    private UIJournalViewer JournalViewer;


    public Animation anim;
    public UIJournalViewer.Episode Episode;

    public UIJournalViewer.Section Section;

    public UIJournalViewer.Page Page;

    public TextMesh Title;
    public UITexture Icon;
    public ParticleSystem BookGlow;

    void Start()
    {
        anim.Play("Book_Idle0");
    }

    /// <summary>
    /// Episode items clear both Section and Page to None; the section overload clears only Page.
    /// </summary>
    public void Build(UIJournalViewer.Episode chapter, UIJournalViewer journalViewer)
    {
        ItemType = UIItemType.Episode;
        Episode = chapter;
        Section = UIJournalViewer.Section.None;
        Page = UIJournalViewer.Page.None;
        JournalViewer = journalViewer;
    }

    public void Build(UIJournalViewer.Episode episode, UIJournalViewer.Section shard, UIJournalViewer journalViewer)
    {
        ItemType = UIItemType.Section;
        Episode = episode;
        Section = shard;
        Page = UIJournalViewer.Page.None;
        JournalViewer = journalViewer;
    }


    public void Build(UIJournalViewer.Episode episode, UIJournalViewer.Section section, UIJournalViewer.Page page,
        UIJournalViewer journalViewer)
    {
        ItemType = UIItemType.Page;
        Episode = episode;
        Section = section;
        Page = page;
        JournalViewer = journalViewer;
    }

    public void OnHover(bool isOver)
    {
    }

    /// <summary>
    /// The click sound plays on press down only, not on release.
    /// </summary>
    public void OnPress(bool isMouseDown)
    {
        if (isMouseDown)
        {
            AudioService.Instance.UI.PlayUIAudio("QuestPanelClick");
        }
    }

    public void OnClick()
    {
        Debug.Log("Click event called");
        switch (ItemType)
        {
            // The viewer's openEpisode and openSection act as single slots; Page items skip this
            // check.
            case UIItemType.Episode:
             if(JournalViewer.openEpisode != null)
             {
                 Debug.Log("Click event open episode, abandoning");
                 return;
             }
                JournalViewer.openEpisode = anim;
                break;
            case UIItemType.Section:
                if(JournalViewer.openSection != null)
             {
                 Debug.Log("Click event open section, abandoning");
                 return;
             }
                JournalViewer.openSection = anim;
                break;
        }
        StartCoroutine(OpenBook());
    }

    private IEnumerator OpenBook()
    {
        Debug.Log("Open book method called");

        if (anim.IsPlaying("Book_Open_Blast_v02")) {
            Debug.Log("Animation is currently playing");

        }

        AudioService.Instance.UI.PlayUIAudio("JournalOpen");
        BookGlow.Play();
        // Forces the clip to normal forward speed before it plays.
        anim.GetComponent<Animation>()["Book_Open_Blast_v02"].speed = 1;
        anim.Play("Book_Open_Blast_v02");
        AudioService.Instance.UI.PlayUIAudio("CraftingBookOpen", .3f);

        // PartBooks is called as the animation starts, not after it ends.
        JournalViewer.PartBooks(Episode);

        // Polls once per frame until the clip stops, so the viewer's ClickEvent only comes after
        // the animation.
        while (anim.IsPlaying("Book_Open_Blast_v02")) {
            yield return new WaitForEndOfFrame();
        }

        // Dispatches to the ClickEvent overload that matches the item type: episode only, episode
        // plus section, or page only.
        switch (ItemType)
        {
            case UIItemType.Episode:
                JournalViewer.ClickEvent(Episode);
                break;
            case UIItemType.Section:
                JournalViewer.ClickEvent(Episode, Section);
                break;
            case UIItemType.Page:
                JournalViewer.ClickEvent(Page);
                break;
        }
    }
}
