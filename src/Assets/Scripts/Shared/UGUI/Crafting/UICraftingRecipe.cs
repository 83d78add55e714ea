/*
 * Builds a CraftingCard from the sibling UIUserItem's item in Start, and shows a highlight when
 * clicked, which Deselect hides again.
 */
using UnityEngine;
using Item;

public class UICraftingRecipe : MonoBehaviour
{
    public float SafeDrag = 2.0f;

    public CraftingCard recipe;

    public bool Selected{ get; set; }
    public UITexture item;
    public UISprite frame;
    public UISprite highlight;
    public UILabel itemCount;


    public UIUserItem UIUserItem
    {
        get
        {
            // Calls GetComponent on each access.
            return GetComponent<UIUserItem>();
        }
    }

    void Start()
    {
        recipe = new CraftingCard( UIUserItem.UserItem );
        UIUserItem.SetItem( recipe.item );
    }

    void OnClick()
    {
        Select();
    }

    void Select()
    {
        highlight.gameObject.SetActive( true );
    }

    public void Deselect()
    {
        highlight.gameObject.SetActive( false );
    }
}
