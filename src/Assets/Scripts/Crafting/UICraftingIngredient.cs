/*
 * Shows one ingredient slot and switches between two frames depending on whether the player owns
 * enough of the item. The frame is recomputed on Start and after each SetItem.
 */
using System.Linq;
using Item;
using UnityEngine;

public class UICraftingIngredient : MonoBehaviour {

    public UITexture item;
    public float SafeDrag = 2f;
    public UISprite frame;
    public UISprite frameHasEnough;
    public UILabel itemCount;

    public bool Selected { get; set; }
    public UISprite tick;
    /// <summary>
    /// Calls GetComponent on every access.
    /// </summary>
    public UIUserItem UIUserItem { get { return GetComponent<UIUserItem>(); } }

    void Start()
    {
        SetFrame();
    }

    public void SetItem(Item.UserItem item)
    {
        this.UIUserItem.SetItem(item, false, false, global::Requests.RequestType.UITextureBundleCritical, false);
        SetFrame();
    }

    private void SetFrame()
    {
        var item = this.UIUserItem.UserItem;

        if(PlayerHas(item))
        {
            frameHasEnough.gameObject.SetActive(true);
            frame.gameObject.SetActive(false);
        }
        else
        {
            frameHasEnough.gameObject.SetActive(false);
            frame.gameObject.SetActive(true);
        }
    }


    bool PlayerHas(Item.UserItem item) {
        // Enough means a single owned entry with the same definition key whose Count is at least
        // the required Count. SingleOrDefault throws if several owned entries share the key.
        Item.UserItem playerItem = ItemManager.Instance.UserItemsToList ().SingleOrDefault (x => x.defn != null && x.defn.key == item.defn.key);

		if(playerItem != null && playerItem.Count >= item.Count) {
			return true;
		}
        return false;
    }
}
