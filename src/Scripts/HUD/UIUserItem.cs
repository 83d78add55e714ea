/*
 * Shows one inventory item as an icon with a count label. SetItem records the item, puts a loading
 * image on the child UITexture, turns on the child auto-rotation and starts a bundle download. The
 * download's callback is UpdateTexture, or UpdateTextureRecipe when isRecipe is set; it swaps in
 * the downloaded icon, stops the rotation and resets it. The shown count is reduced by any
 * matching entry in the inventory's hidden-item list. A press with the secondary action opens an
 * item description panel and disables the drag scroll view until that panel's hide callback runs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Item;

using Bundles;
using Requests;

public class UIUserItem : MonoBehaviour {

    private UserItem mUserItem;

    private UITexture _texture;
    private UILabel label;

    private AutoMoveAndRotate autoRotate;
    private bool usePopupIfExists;
    private BundleKey bundleKey;

    public Material recipeMat;

    /// <summary>
    /// Read through the UI singletons on every access, so it always reflects the inventory's
    /// current list.
    /// </summary>
    private List<UserItem> HiddenUserItems { get { return UIGamePanelManager.Instance.TheHUD.UIInventory.HiddenUserItems; } }

    public UserItem UserItem {
        get { return mUserItem; }
        set { mUserItem = value; }
    }

    /// <summary>
    /// Finds the first UITexture on this object or its children on first use and caches it.
    /// </summary>
    private UITexture texture {
        get {
            if (_texture == null) {
                _texture = GetComponentInChildren<UITexture>();
            }
            return _texture;
        }
    }

    /// <summary>
    /// If nothing assigned an item before the first frame, SetItem(null) blanks the icon, the
    /// rotation and the label.
    /// </summary>
    private void Start() {
        if (UserItem == null || UserItem.defn == null) {
            SetItem(null);
        }
    }

    /// <summary>
    /// Wraps a bare definition in a new UserItem so it goes through the same path as inventory
    /// items.
    /// </summary>
    public void SetItemFromItemDefn(ItemDefn itemDefn, bool usePopupIfExists = false, bool useSwirleyLoadingSymbol = false, Requests.RequestType type = RequestType.UITextureBundleCritical) {
        UserItem userItem = new UserItem(itemDefn);
        SetItem(userItem, usePopupIfExists, useSwirleyLoadingSymbol, type);
    }

    public void SetItem(UserItem item, bool usePopupIfExists = false, bool useSwirleyLoadingSymbol = false, Requests.RequestType type = RequestType.UITextureBundleCritical, bool isRecipe = false) {

        if (label == null)
        {
            label = GetComponentInChildren<UILabel>();
        }
        if (autoRotate == null)
        {
            autoRotate = GetComponentInChildren<AutoMoveAndRotate>();
        }

        if (useSwirleyLoadingSymbol) {
            LoadingImageResource = "GUI/UI_HUD_ItemLoadingSwirley";
        }
        else
        {
            LoadingImageResource = "GUI/UI_HUD_ItemLoading";
        }

        UserItem = item;

        if (!base.gameObject.activeInHierarchy){//task #25384 - UIUserItem's setItem can be called inbetween scene transitions leading to crashes.
            return;
        }

        // A null item or definition clears the visuals and stops before any download starts.
        if (item == null || item.defn == null) {
            texture.mainTexture = null;
            if (autoRotate != null) autoRotate.enabled = false;
            if (label != null) {
                label.text = "";
            }

            return;
        }

        if (usePopupIfExists) {
            bundleKey = ItemDefn.CreatePopupBundleKey(UserItem.ItemKey);
        }
        else {
        ItemDefn itemDef;
            // For a recipe key the definition is looked up with the recipe suffix removed, so the
            // gender flag comes from the base item, while the bundle key is still built from the
            // full key.
            if (ItemDefn.CheckIfRecipe(UserItem.ItemKey)) {
            itemDef = ItemManager.Instance.GetItemDefinition (ItemDefn.RemoveRecipeSuffix (UserItem.ItemKey));
            }
            else {
                itemDef = UserItem.defn;
            }

            bundleKey = ItemDefn.CreateIconBundleKey(UserItem.ItemKey, itemDef.IsGendered, GameCore.Instance.PlayerAvatarConfig.gender);
        }

        if (autoRotate != null) autoRotate.enabled = true;

        // Set the texture to the loading icon until the mod is done downloading
        Texture loadingTexture = Resources.Load<Texture2D>(LoadingImageResource);
        texture.mainTexture = loadingTexture;

		// Stops every coroutine on this component, including downloads started by earlier SetItem
		// calls, so only this request's callback runs afterwards.
		StopAllCoroutines ();
		//When isRecipe is true, the UpdateTexture function will need to composite textures. So we call a different callback instead of UpdateTexture.
		if (isRecipe)
			StartCoroutine (BundleManager.Instance.DownloadAndDo<Texture2D> (bundleKey, UpdateTextureRecipe, type, true));
        else
			StartCoroutine (BundleManager.Instance.DownloadAndDo<Texture2D> (bundleKey, UpdateTexture, type, true));

        // A count of 0 or less shows an empty label.
        if (label) {
            label.text = item.Count > 0 ? item.Count.ToString() : "";
            // With no hidden items the label keeps the plain count.
            if (HiddenUserItems.Count <= 0) {
                return;
            }
            for (int i = 0; i < HiddenUserItems.Count; i++) {
                UserItem hiddenUserItem = HiddenUserItems[i];
                if (hiddenUserItem != null && item.ItemKey != null && mUserItem != null && mUserItem.ItemKey != null && hiddenUserItem.ItemKey == mUserItem.ItemKey) {
                    // Example: holding 5 with 3 hidden shows "2"; holding 3 with 3 hidden gives 0,
                    // marks the definition hidden and shows "0".
                    int adjustedCount = item.Count - hiddenUserItem.Count;
                    if (adjustedCount <= 0) {
                        item.defn.isHidden = true;
                    }
                    label.text = adjustedCount.ToString();
                    return;
                }
            }
        }

        this.usePopupIfExists = usePopupIfExists;
    }

    public void ShowIcon() {
        if (this.texture) {
            this.texture.alpha = 1;
        }
    }

    public void HideIcon() {
        if (this.texture) {
            this.texture.alpha = 0;
        }
    }

    /// <summary>
    /// Lowers alpha by 0.01 per call and reschedules itself after 0.01 s until alpha reaches 0.
    /// Invoke fires at most once per frame, so a fade from 1 takes at least about one second.
    /// </summary>
    public void FadeTexture() {
        if (this.texture) {
            texture.alpha = this.texture.alpha -= .01f;
            if (this.texture.alpha > 0f) {
                Invoke("FadeTexture", .01f);
            }
            else {
                this.texture.alpha = 0f;
            }
        }
    }

    /// <summary>
    /// A null texture is ignored, so the loading image stays. For a recipe key the icon is
    /// composited in a copy of recipeMat with the shared recipe image; otherwise it is used
    /// directly.
    /// </summary>
    private void UpdateTexture(Texture2D tex) {
        if (tex == null) {
            return;
        }
        //If we're a recipe, we need to check if we have multiple textures to update/stitch together
        if (ItemDefn.CheckIfRecipe(UserItem.ItemKey)) {
            Texture2D recipeTexture = Resources.Load<Texture2D>("GUI/RecipeIcon");

			Material newMaterial = new Material(recipeMat);
            newMaterial.SetTexture("_ItemTexture", tex);
            newMaterial.SetTexture("_RecipeTexture", recipeTexture);
            if (autoRotate != null) autoRotate.enabled = false;
			this.texture.material = newMaterial;

			if (newMaterial == null && this.autoRotate != null) {
				this.autoRotate.enabled = true;
			}
        }
        else {
            texture.mainTexture = tex;
        }

        // Stops the spin and zeroes the rotation that the loading phase left behind.
        if (autoRotate != null) {
            autoRotate.enabled = false;
            // Reset the rotation back to 0 to ensure correct icon orientation
            autoRotate.transform.eulerAngles = Vector3.zero;
        }
        texture.transform.localRotation = Quaternion.identity;
    }

	/// <summary>
	/// Callback used when SetItem gets isRecipe; it shows the downloaded texture as is, with no
	/// compositing.
	/// </summary>
	public void UpdateTextureRecipe(Texture2D tex) {
        if (tex == null) {
            return;
        }

		texture.mainTexture = tex;
        if (autoRotate != null) {
            autoRotate.enabled = false;
            // Reset the rotation back to 0 to ensure correct icon orientation
            autoRotate.transform.eulerAngles = Vector3.zero;
        }
        texture.transform.localRotation = Quaternion.identity;
       
    }

    /// <summary>
    /// Reruns SetItem from the editor context menu with default options only.
    /// </summary>
    [ContextMenu("Reload Item")]
    public void ReloadItem() {
        SetItem(UserItem);
    }

    #region item description panel display

    public UIDragScrollView dragScrollview;
    private UIItemDescriptionPanel panel;

    /// <summary>
    /// Resources path of the placeholder icon; SetItem sets it on every call.
    /// </summary>
    private string LoadingImageResource = "GUI/UI_HUD_ItemLoading";



	/// <summary>
	/// Gets the drag scroll view on first press. The panel opens only on press-down with the
	/// secondary action, when the scroll view has no horizontal momentum and no panel from this
	/// item is already open.
	/// </summary>
	private void OnPress(bool down) {
		if (dragScrollview == null) {
            dragScrollview = GetComponent<UIDragScrollView>();
		}

        if (InputManager.Instance.HasSecondaryActionOccurred() && dragScrollview != null && dragScrollview.scrollView.currentMomentum.x == 0f && panel == null && down) {
            ShowItemDescription();
        }
	}

    /// <summary>
    /// The panel gets depth 5000 and this item's OnHide. The drag scroll view stays disabled while
    /// the panel is shown.
    /// </summary>
    public void ShowItemDescription() {
        if (InputManager.Instance.HasSecondaryActionOccurred() && UserItem != null && !string.IsNullOrEmpty(UserItem.ItemKey)) {
            panel = UIGamePanelManager.Instance.Show<UIItemDescriptionPanel>(false);
            panel.panel.depth = 5000;
            panel.OnHide = OnHide;
            panel.Populate(UserItem.defn);

            dragScrollview.enabled = false;
        }
    }

    /// <summary>
    /// Clearing the panel reference lets the next press open a new panel.
    /// </summary>
    private void OnHide() {
        this.panel = null;
        dragScrollview.enabled = true;
    }

    #endregion
}
