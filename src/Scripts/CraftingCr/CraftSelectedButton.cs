/*
 * Recipe entry in a crafting list that, on release, selects its recipe on the crafting panel and
 * centres the list on itself. Setup stores the recipe, panel and craftability and reads the
 * recipe's level. The box collider, cached in Awake, is switched off for uncraftable recipes, so
 * the entry receives no NGUI presses.
 */
using UnityEngine;

public class CraftSelectedButton : MonoBehaviour {
    public CraftingCard recipe;
    public UICraftingPanel uiCPanel;
    public UILabel craftButtonText;
    public int craftLevel;
    public BoxCollider boxCollider;
    private bool isCraftable;

    private UICenterOnChild center;

    void Awake() {
        boxCollider = GetComponent<BoxCollider>();
    }

    public void Setup(CraftingCard c, UICraftingPanel uiCraftingPanel, bool craftable) {
        // craftLevel becomes 0 when the actualLevel attribute is not a valid integer.
        int.TryParse(c.recipeItem.Details.GetAttribute("actualLevel"), out craftLevel);

        // Grab necessary data
        recipe = c;

        uiCPanel = uiCraftingPanel;

        isCraftable = craftable;

        if (boxCollider != null) {
            if (craftable) {
                boxCollider.enabled = true;
            } else {
                boxCollider.enabled = false;
                // Only Setup greys the label; SetCraftable switches the collider alone.
                craftButtonText.color = new Color(0.6823f, 0.6823f, 0.6823f);
            }
        }
    }
    
    public void SetCraftable(bool craftable) {

        if (boxCollider != null) {
            if (craftable) {
                boxCollider.enabled = true;
            }
            else {
                boxCollider.enabled = false;
            }
        }
    }

    void OnPress(bool isPressed) {
        if (center == null) {
            center = this.GetComponentInParent<UICenterOnChild>();
        }
        
        // Acts on release, not on press, and uses the UICenterOnChild found among the parents on
        // the first press.
        if (!isPressed) {
            uiCPanel.SelectRecipe(recipe, craftLevel);

            center.CenterOn(transform);
        }
    }
}
