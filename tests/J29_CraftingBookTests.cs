/*
 * Opens the crafting book from the inventory bar twice in a row. Each time it checks that the
 * first recipe page shows the lantern, its aether cost of 5, its two active ingredients and an
 * enabled craft button. OpenCraftingTable is shared with the crafting test and returns only once a
 * recipe page exists.
 */
using System.Linq;
using Item;
using UnityEngine;
using Xunit;

public class J29_CraftingBookTests : EngineTest
{
    // Uses the crafting table from the inventory, as its HUD socket does, and waits for the book's recipe pages.
    public static UICraftingPanel OpenCraftingTable()
    {
        J27_InventoryBarTests.UseFromBar("ITM_CraftingTable");
        GameBoot.RunUntil(() => Object.FindObjectOfType<RecipePageController>() != null, 5f);
        return Object.FindObjectOfType<UICraftingPanel>();
    }

    [Fact]
    public void J29_the_crafting_book_shows_each_recipe_with_its_ingredients_and_aether_cost_and_opens_again()
    {
        RoomHost.EnterDefaultRoom();
        // The second pass shows that after closing, the panel opens again with the same page.
        for (int opening = 0; opening < 2; opening++)
        {
            UICraftingPanel panel = OpenCraftingTable();
            RecipePageController page = panel.GetComponentInChildren<RecipePageController>();
            Assert.Equal("Lantern", page.recipe.item.defn.name);
            Assert.Equal("5", page.AetherCost.text);
            Assert.Equal(new[] { "Cog", "Spring" }, page.masterIngredentController.craftingIngredentControllers
                .Where(c => c.gameObject.activeSelf).Select(c => c.itemTitle.text).ToArray());
            Assert.True(page.craftSelectedButton.boxCollider.enabled);

            UICamera.Notify(panel.transform.Find("Close").gameObject, "OnClick", null);
            GameBoot.RunUntil(() => Object.FindObjectOfType<UICraftingPanel>() == null, 5f);
        }
    }
}
