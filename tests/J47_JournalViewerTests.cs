/*
 * Gives the player the journal plus two pages from two sections of episode one, then uses the
 * journal from the inventory bar. It walks the journal's three levels: the episode cover, the
 * section covers and the page grid. Each level fills only after a click, so every step waits up to
 * two seconds for its children before names and text are checked.
 */
using System.Linq;
using Item;
using UnityEngine;
using Xunit;

public class J47_JournalViewerTests : EngineTest
{
    /// <summary>
    /// Clicks the child at a path under the given transform; Find returns null for a missing path,
    /// so a wrong path throws.
    /// </summary>
    static void Click(Transform parent, string path) => UICamera.Notify(parent.Find(path).gameObject, "OnClick", null);

    [Fact]
    public void J47_Journal_opens_the_episode_book_then_a_section_and_lays_out_its_page()
    {
        RoomHost.EnterDefaultRoom();
        ItemManager items = ItemManager.Instance;
        items.AddItem("ITM_PostmansJournal", 1);
        items.AddItem("PJ_E01_S01_P01", 1);
        items.AddItem("PJ_E01_S02_P01", 1);

        EngineStandIn.Tick(GameBoot.Frame); // the bar shows the new items
        J27_InventoryBarTests.UseFromBar("ITM_PostmansJournal");
        var journal = UIGamePanelManager.Instance.GetPanel<UIJournalViewer>();
        Assert.Equal(HUDMode.QuestViewer, UIGamePanelManager.Instance.TheHUD.Mode);
        Transform episodes = journal.uiTableChapter.transform;
        GameBoot.RunUntil(() => episodes.Find("EPISODE - E01/Cover/Title").GetComponent<TextMesh>().text == "The Workshop", 2f);
        // Both pages belong to episode one, so only one episode cover appears.
        Assert.Equal(1, episodes.childCount);

        Click(episodes, "EPISODE - E01/Cover");
        Transform sections = journal.uiTableSection.transform;
        GameBoot.RunUntil(() => sections.childCount == 2, 2f);
        Assert.Equal(new[] { "SECTION - S01", "SECTION - S02" }, sections.Cast<Transform>().Select(t => t.name));

        Click(sections, "SECTION - S02/Cover");
        Transform pages = journal.uiGridPages.transform;
        GameBoot.RunUntil(() => pages.childCount == 1, 2f);
        Assert.Equal("The Beach Engine", pages.GetChild(0).Find("Module 1/Headline").GetComponent<UILabel>().text);
        Assert.Equal("Its pistons sing with the tide.", pages.GetChild(0).Find("Module 1/Copy").GetComponent<UILabel>().text);
    }
}
