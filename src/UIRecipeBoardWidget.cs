using Bundles;
using UnityEngine;
public class UIRecipeBoardWidget : MonoBehaviour
{
    public UITexture recipeImageTexture; // texture of the created item
    public GameObject claimButton; //buttons that change visibility depending on whether the recipe is claimable
    public GameObject levelTooLow; //buttons that change visibility depending on whether the recipe is claimable
    public UILabel levelLabel; //level at which the recipe unlocks
    Item.ItemDefn itemDefn;

    public bool claimable = false;
    
    /// <summary>
    /// The level is shown one-based through SetUnlockLevel. claimable is only read by the detail
    /// panel.
    /// </summary>
    public void PopulateWithRecipeData(Item.ItemDefn itemDefn, int level, bool claimable = false)
    {
        //assign the recipe name, description and other gameplay variables
        this.SetUnlockLevel(level);
        this.itemDefn = itemDefn;
        this.claimable = claimable;

        //create a bundlekey from the defn passed in
        BundleKey myKey = new BundleKey(BundleType.Item, itemDefn.key, "ICN");

        //Create a new bundlekey where keyname = baseitem defn and remove recipe suffix cleans up the key, so it accepts _R properly, which 
        //is a much less ambiguous solution.
        myKey = new BundleKey(BundleType.Item, Item.ItemDefn.RemoveRecipeSuffix(myKey.InnerKey), "ICN");

        // The icon is loaded under the crafted item's key, with the recipe suffix stripped, as an
        // ICN bundle.
        StartCoroutine(BundleManager.Instance.DownloadAndDo<Texture2D>(myKey,
             new System.Action<Texture2D>(r =>
             {
                 //We always create create a new instance, so that when we handle cacheversus usign previous spawjned versions.
                 var instance = new Material(this.recipeImageTexture.material);
                 // Each load writes to a fresh copy of the material, so widgets that share the
                 // original material keep their own icons.
                 instance.SetTexture("_ItemTexture", r); 
                this.recipeImageTexture.material = instance;
             }), Requests.RequestType.UITextureBundleDefault, false));
    }

    void SetUpClaimableWidget()
    {
        claimButton.SetActive(true);
    }

    void SetUnlockLevel(int level)
    {
        // Shown one-based: level 4 displays as "LEVEL 5".
        levelLabel.text = "LEVEL " + (level + 1);
    }

    void SetUpUnclaimableWidget()
    {
        levelTooLow.SetActive(true);
    }

    /// <summary>
    /// Opens the detail view through the nearest ancestor board panel, and does nothing when there
    /// is none.
    /// </summary>
    public void DisplayRecipePage()
    {
        UIRecipeBoardPanel panel;
        panel = NGUITools.FindInParents<UIRecipeBoardPanel>(transform);
        if(panel == null)
        {
            return;
        }
        panel.DisplayRecipeData(itemDefn, this);
    }

    /// <summary>
    /// Grants the recipe item and destroys this widget, without closing any panel.
    /// </summary>
    public void ClaimRecipe()
    {
        if (itemDefn == null)
        {
            return;
        }

        Item.ItemManager.Instance.AddItem(itemDefn.key, 1);

        UnityEngine.Object.Destroy(this.gameObject);
    }
}
