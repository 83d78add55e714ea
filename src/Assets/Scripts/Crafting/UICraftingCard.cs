/*
 * Shows a chosen CraftingCard: Select stores the card and puts its item into the UIUserItem
 * widget.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICraftingCard : MonoBehaviour {

    public UIUserItem item;
    public UITable table;
    public List<UIUserItem> ingredients;

    public CraftingCard SelectedItem { get; private set; }

    public void Select(CraftingCard item)
    {
        SelectedItem = item;
        SetValues();
    }

    void SetValues()
    {
        this.item.SetItem(SelectedItem.item, false, false, global::Requests.RequestType.UITextureBundleCritical, false);
    }

    void CreateIngredients()
    {

    }

    void ClearIngredients()
    {
        // Destroys each ingredient widget's GameObject, then replaces the list with an empty one.
        foreach (var ingredient in ingredients)
        {
            Destroy(ingredient.gameObject);
        }
        ingredients = new List<UIUserItem>();
    }
}
