using Bundles;
using Requests;
using UnityEngine;

/// <summary>
/// Detail view for one recipe, opened from a board widget. Claiming here also destroys that widget.
/// </summary>
public class UIRecipeBoardDetail : UIGamePanel
{
    Item.ItemDefn item;
    UIRecipeBoardWidget widget;

    //There are a lot of references to items in this panel, because we have two discrete items to concern a crates iteself - the recipe item, and the actual
    // item that the recipe spawns
    public UILabel itemNameLabel; //name of the actual item the recipe is for
    public UIUserItem itemUserItem; 
    public UILabel itemDescriptionLabel; //description of the actual item

    public CraftingIngredentMasterController ingredientController; //THis displays the items you need to make the item.

    public GameObject aetherGameObject;//these two display the costs of making an item
    public UILabel aetherCostLabel;//these two display the costs of making an item

    public GameObject claimButton; //buttons that change visibility depending on whether the recipe is claimable
    public GameObject levelTooLow; //buttons that change visibility depending on whether the recipe is claimable

    public void PopulateWithRecipeData(Item.ItemDefn item, UIRecipeBoardWidget widget)
    {
        this.widget = widget;
        this.item = item;
        itemNameLabel.text = item.name;

        //this rips off the '_R' suffix and gets you the actual item that this recipe makes
        var itemKey = Item.ItemDefn.RemoveRecipeSuffix(item.key);
        // Linear search over all definitions. The result is null when no definition matches the
        // stripped key.
        var definition = Item.ItemManager.Instance.ItemDefinitionsToList().Find(k => k.key == itemKey);
        itemUserItem.SetItemFromItemDefn(definition, false, false, RequestType.UITextureBundleCritical);
        // This text comes from the recipe definition passed in, not from the crafted item's
        // definition.
        itemDescriptionLabel.text = item.description;
        
        // Exactly one of the two objects is switched on and neither is switched off here, so both
        // are expected to start hidden in the prefab.
        if (this.widget.claimable)
        {
            this.claimButton.SetActive(true);
        }
        else
        {
            this.levelTooLow.SetActive(true);
        }
        SetUpIngredients(this.item);
    }

    private void SetUpIngredients(Item.ItemDefn item)
    {
        var card = new CraftingCard(new Item.UserItem(item));

        var count = 0;
        // Only item and item-type ingredients get a slot, filled in order from index 0. The
        // controller array needs at least that many entries.
        foreach (var myIngredient in card.ingredients)
        {
            if (myIngredient is IngredientItem || myIngredient is IngredientItemType)
            {
                this.ingredientController.craftingIngredentControllers[count].gameObject.SetActive(true);
                this.ingredientController.craftingIngredentControllers[count].SetIngredient(myIngredient, false);
                count++;
            }
        }
        // Passes the count of all ingredients, including those that got no slot above.
        this.ingredientController.PositionIngredents(card.ingredients.Count);

        if (card.AetherCost > 0)
        {
            this.aetherGameObject.SetActive(true);
            this.aetherCostLabel.text = card.AetherCost.ToString();
            // The cost is shown in red when the player lacks the aether, and in black otherwise.
            if (!card.PlayerHasAether)
            {
                this.aetherCostLabel.color = new Color32(146, 22, 22, 255);
            }
            else
                this.aetherCostLabel.color = Color.black;
        }
        else
        {
            this.aetherGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Grants the recipe's own key, not the stripped crafted-item key, then removes the board
    /// widget and closes this panel.
    /// </summary>
    public void ClaimRecipe()
    {
        if(item == null)
        {
            return;
        }

        Item.ItemManager.Instance.AddItem(item.key, 1);

        UnityEngine.Object.Destroy(widget.gameObject);
        Hide();
    }
}
