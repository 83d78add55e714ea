/*
 * Opens the recipe board from the room's board object, switches to the dye tab, claims the level 5
 * widget's recipe and closes the board.
 */
using Item;
using UnityEngine;
using Xunit;

public class J31_RecipeBoardTests : EngineTest
{
    [Fact]
    public void J31_the_board_shows_the_recipes_of_the_coming_levels_and_claim_adds_the_recipe()
    {
        RoomHost.EnterDefaultRoom();
        UICamera.Notify(GameObject.Find("Level/RecipeBoard"), "OnClick", null);
        var board = Object.FindObjectOfType<UIRecipeBoardPanel>();

        UICamera.Notify(board.transform.Find("Tabs/Dyes").gameObject, "OnClick", null);
        Assert.Equal("DyePack BOARD", board.boardTitle.text);
        var widget = board.widgetHolder.GetComponentInChildren<UIRecipeBoardWidget>();
        Assert.Equal("LEVEL 5", widget.levelLabel.text);

        UICamera.Notify(widget.transform.Find("Claim").gameObject, "OnClick", null);
        // The count is checked straight after the claim, with no wait, and must be 1.
        Assert.Equal(1, ItemManager.Instance.GetUserItem("DYE_Crimson_Recipe").Count);

        UICamera.Notify(board.transform.Find("Close").gameObject, "OnClick", null);
        // One frame is ticked so that the close takes effect before the panel manager is asked.
        EngineStandIn.Tick(GameBoot.Frame);
        Assert.False(UIGamePanelManager.Instance.IsPanelShowing<UIRecipeBoardPanel>());
    }
}
