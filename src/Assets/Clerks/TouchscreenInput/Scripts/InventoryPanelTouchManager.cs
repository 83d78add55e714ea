/*
 * Turns pointer input on a radial inventory bar into item selection. A short press-and-release
 * selects the current bar item "by click", and dragging it far enough from the bar's centre
 * selects it locked to the pointer. A right press or a secondary action while held opens a
 * description panel. The next mouse-up usually drops the selection, except in the frame an item
 * was just selected. Each frame it also raycasts from the active camera and outlines interactive
 * props under the pointer through shader floats, brighter while an item is selected or aether is
 * being collected, and clears that outline when the pointer leaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryPanelTouchManager : UIHUDElement
{

    public static InventoryPanelTouchManager Instance;

    public GameObject ItemRenderer;
    public GameObject SelectedItemGameObject;
    public bool isShowingItemInfo = false;

    public ScrollViewRadial radialScrollView = null;

    private UIItemDescriptionPanel panel = null;

    public float PopupTime = 0.3f;

    public LayerMask interactiveObjectHighlighLayers;
    private GameObject lastHoverGO = null;
    private MonoBehaviour lastHoverObj = null;
    private List<Material> lastHoverMaterials = null;
    private LayerMask renderTextureLayer;

    public bool showingUIDescriptionPanel = false;

    public UIInventoryBarItem selectedBarItem;

    /// <summary>
    /// Callback from the description panel; it clears the flag that makes OnPressItem ignore
    /// presses.
    /// </summary>
    private void OnHide()
    {
        this.panel = null;
        this.showingUIDescriptionPanel = false;
    }


    protected override void Start()
    {
        Instance = this;
        this.controller = this.GetComponentInParent<UIInventoryBarController>();
        this.filter = this.GetComponentInChildren<InventoryPanelFilter>();
        this.radialScrollView = this.GetComponentInChildren<ScrollViewRadial>();
        // The drag test measures the pointer's distance from this centre point.
        this.radialOrigin = this.radialScrollView.transform.position;

        SphereCollider centerCollider = this.radialScrollView.GetComponentInChildren<SphereCollider>();

        if (centerCollider != null)
        { centerCollider.gameObject.AddComponent<InventoryBarScroller>(); }


        // Only Start subscribes to the aether meter, and OnDisable removes the handler. Removing
        // with a new delegate instance works because delegate equality compares target and method.
        if (UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null)
        { UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate += new UIAetherMeter.OnCollectAetherUpdate(this.PlayerCollectAetherUpdate); }

        this.renderTextureLayer = 1 << LayerMask.NameToLayer("RenderTexture");
    }

    void OnDisable()
    {
        if (UIGamePanelManager.Instance != null && UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null)
        {
            UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate -= new UIAetherMeter.OnCollectAetherUpdate(this.PlayerCollectAetherUpdate);
        }        
    }


    /// <summary>
    /// Changing the selection shows the old bar icon again and hides the new one, so only the
    /// floating copy is visible. Assigning the same item again does nothing.
    /// </summary>
    public UIInventoryBarItem SelectedItem
    {
        get
        {
            return this._selectedItem;
        }
        set
        {
            if (this._selectedItem != value)
            {
                if (this._selectedItem != null)
                {
                    this._selectedItem.UIUserItem.ShowIcon();
                }
                if (value != null)
                {
                    value.UIUserItem.HideIcon();
                }
                this._selectedItem = value;
            }
        }
    }
    public bool IsItemSelected
    {
        get
        {
            return this.SelectedItem != null;
        }
    }
    public bool Selected { get; private set; }
    public bool SelectedByClick { get; private set; }
    public bool IsScanningSceneWithItem {
        get {
            return Utils.IsTouch && this.SelectedByClick;
        }
    }

    /// <summary>
    /// Prefers the crafting camera when a crafting panel has one, then the explorable room's player
    /// camera, then Camera.main.
    /// </summary>
    private Camera playerCam
    {
        get
        {
            var craftingPanel = UIGamePanelManager.Instance.GetPanel<UICraftingPanel>();
            if (craftingPanel && craftingPanel.CraftingCamera.GetComponent<Camera>() != null)
            {
                return craftingPanel.CraftingCamera.GetComponent<Camera>();
            }
            else if (ExplorableRoomLogic.instance && ExplorableRoomLogic.instance.playerCamera != null)
            {
                return ExplorableRoomLogic.instance.playerCamera.cam;
            }
            else
            {
                return Camera.main;
            }
        }
    }

    /// <summary>
    /// While the crafting camera is in use, highlighting raycasts against the render-texture layer
    /// instead of the scene layers.
    /// </summary>
    private LayerMask highlightLayers
    {
        get
        {
            var craftingPanel = UIGamePanelManager.Instance.GetPanel<UICraftingPanel>();
            if (craftingPanel && craftingPanel.CraftingCamera.GetComponent<Camera>() != null)
            {
                return this.renderTextureLayer;
            }
            else
            {
                return this.interactiveObjectHighlighLayers;
            }
        }
    }

    void Update()
    {
        // Every left release clears the drag totals and re-enables bar scrolling before the
        // selection rules run.
        if (Input.GetMouseButtonUp(0))
        {
            ResetDistanceTravelled();
            ActivateRadialScrollingFaculty(true);
            if (this.Selected)
            {
                // Drops a drag selection or a click selection on release, unless itemJustSelected
                // shows the item was selected since the previous Update.
                if (this.IsItemSelected && !this.SelectedByClick && !this.itemJustSelected)
                {
                    this.Deselect();
                    return;
                }
                else if (this.SelectedByClick && !this.itemJustSelected)
                {
                    this.Deselect();
                    return;
                }
            }
            if (this.filter != null)
                this.filter.CloseTongue();
        }
        if (!this.Selected && _isDown && InputManager.Instance.HasSecondaryActionOccurred())
        {
            this.ShowDescription();
        }
        // Cleared every frame, so the guard lasts only until the next Update.
        this.itemJustSelected = false;

        this.CheckForObjectToHighlight();
    }

    /// <summary>
    /// With no camera, the outline state is left untouched.
    /// </summary>
    private void CheckForObjectToHighlight() {
        if (!playerCam)
        {
            return;
        }
        RaycastHit hitInfo = new RaycastHit();

        if (Physics.Raycast(playerCam.ScreenPointToRay(Input.mousePosition), out hitInfo, 100f, highlightLayers))
        {
            // Re-evaluates when the pointer hits a different collider, or when the highlighted
            // prop has been disabled.
            if (lastHoverGO != hitInfo.collider.gameObject || ((lastHoverObj != null)&&(!lastHoverObj.enabled )))
            {
                if (lastHoverGO != null)
                { this.ResetPreviousHoverObject(); }

                lastHoverGO = hitInfo.collider.gameObject;
                lastHoverObj = null;

                // Only an interactive Prop found on the hit object or its parents is highlighted.
                // Other hits are remembered in lastHoverGO, but their materials are left alone.
                Prop p = lastHoverGO.GetComponentInParent<Prop>();

                if (p == null)
                { if ((lastHoverObj != null)&&(!lastHoverObj.enabled )) {lastHoverObj = null;} }
                else
                {
                    if (p.IsInteractive)
                    { lastHoverObj = p; }
                }
                

                if (lastHoverObj != null)
                {
                    // Keeps every material touched so ResetPreviousHoverObject can set its outline
                    // back to 0.
                    lastHoverMaterials = new List<Material>();

                    Renderer[] rens = lastHoverObj.gameObject.GetComponentsInChildren<Renderer>();

                    if (rens != null)
                    {
                        for (int i = 0; i < rens.Length; i++)
                        {
                            foreach (Material m in rens[i].materials)
                            {
                                lastHoverMaterials.Add(m);

                                m.SetFloat("_Outline", 0.002f);


                                // With an item selected or aether being collected, the pulse goes
                                // from 0.5 to 0.9 at rate 1; otherwise it goes from 0.5 to 0.75 at
                                // rate 0.75.
                                if (this.Selected || collectingAether)
                                {
                                    m.SetFloat("_OutlineColorMin", 0.5f);
                                    m.SetFloat("_OutlineColorMax", 0.9f);
                                    m.SetFloat("_PulseRate", 1f);
                                }
                                else
                                {
                                    m.SetFloat("_OutlineColorMin", 0.5f);
                                    m.SetFloat("_OutlineColorMax", 0.75f);
                                    m.SetFloat("_PulseRate", 0.75f);
                                }
                            }

                        }
                        return;
                    }
                }
            }
        }
        else if (lastHoverGO != null)
        { this.ResetPreviousHoverObject(); }
    }

    /// <summary>
    /// Clears the outline only when a prop was actually highlighted; the hover references are
    /// cleared in every case.
    /// </summary>
    private void ResetPreviousHoverObject() {
        if (lastHoverObj != null && lastHoverMaterials != null)
        {
            for (int i = 0; i < lastHoverMaterials.Count; i++)
            {
                lastHoverMaterials[i].SetFloat("_Outline", 0f);
            }
        }
        lastHoverGO = null;
        lastHoverObj = null;
    }

    bool collectingAether = false;
    private void PlayerCollectAetherUpdate(bool isCollecting) {
        this.collectingAether = isCollecting;
    }

    /// <summary>
    /// Following NGUI's touch ids, -2 is the right mouse button, -1 the left and 0 the first touch.
    /// All presses are ignored while item info or the description panel is up.
    /// </summary>
    public void OnPressItem(bool down, int touchId)
    {
        this._isDown = down;
        if (this.isShowingItemInfo || this.showingUIDescriptionPanel) { return; }

        if (touchId == -2)
        {
            if (!this.Selected && down)
            {
                this.ShowDescription();
            }
        }
        else if (touchId == -1 || touchId == 0)
        {
            if (down)
            {
                this.ResetDistanceTravelled();
                this.ActivateRadialScrollingFaculty(true);
                if (this.Selected)
                {
                    // Pressing a different bar item drops the current selection; pressing the same
                    // one keeps it.
                    if (this.SelectedItem!= this.selectedBarItem)
                    { this.Deselect(); }
                    return;
                }
            }
            else
            {
                // Counts as a click only if total drag stays under 80 and the pointer is still
                // within 2.35 of the centre. For example, drags of 50 and 40 add up to 90, so no
                // click selection happens.
                if (!this.IsItemSelected && totalDistanceTravelled < 80f && !HasDraggedItemOffBar())
                {
                    bool STILL = true;
                    // On touch, the floating icon is snapped to the bar item instead of following
                    // the pointer.
                    if (Utils.IsTouch) STILL = false;
                    this.SelectedByClick = true;
                    this.SelectItem(STILL);
                    this.ResetDistanceTravelled();
                    this.ActivateRadialScrollingFaculty(true);
                    if (Utils.IsTouch)
                        return;
                }
            }
        }
    }

    private void ResetDistanceTravelled() {
        this.totalUpwardAmount = 0f;
        this.totalDistanceTravelled = 0f;
    }

    private Vector3 radialOrigin;
    private float totalUpwardAmount = 0f;
    private float totalDistanceTravelled = 0f;

    /// <summary>
    /// Compares world-space positions from the UI camera, dropping z through the Vector2
    /// conversion.
    /// </summary>
    private bool HasDraggedItemOffBar()
    {
        return Vector2.Distance(this.radialOrigin, UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition)) > 2.35f;
    }

    public void OnDragItem(Vector2 amount, int touchId)
    {
        // Once Selected is set, later drag events are ignored, so a drag selects the item only
        // once.
        if (this.Selected) return;
        if (touchId != -1 && touchId != 0) return;
        totalDistanceTravelled += amount.magnitude;
        this.totalUpwardAmount += amount.y;
        // Leaving the bar stops scrolling, selects the item locked to the pointer and closes any
        // open description panel.
        if (HasDraggedItemOffBar())
        {
            ActivateRadialScrollingFaculty(false);
            SelectItem(true);
            if (this.panel != null)
            {
                this.panel.Hide();
            }
        }
    }

    public void OnScroll(float delta)
    {
        this.radialScrollView.isAutoScrolling = false;
        // Clamping keeps momentum within ±0.5 per scroll event; for example, a delta of 2 becomes
        // 0.5. At a restricted end the controller plays a bounce instead, and a delta of 0 stops
        // the bar.
        delta = Mathf.Clamp(delta, -0.5f, 0.5f);
        if (delta > 0f)
        {
            if (this.radialScrollView.restrictClockwiseMovement)
            {
                this.controller.BounceLeft(false);
            }
            else
            {
                this.radialScrollView.currentMomentum = new Vector3(delta, 0f, 0f);
            }
            return;
        }
        if (delta < 0f)
        {
            if (this.radialScrollView.restrictCounterClockwiseMovement)
            {
                this.controller.BounceRight(false);
            }
            else
            {
                this.radialScrollView.currentMomentum = new Vector3(delta, 0f, 0f);
            }
            return;
        }
        this.radialScrollView.currentMomentum = Vector3.zero;
    }

    /// <summary>
    /// The flag is set before Select; the icon then either follows the pointer or sits on the bar
    /// item. Scrolling stays off while an item is held.
    /// </summary>
    private void SelectItem(bool shouldLockToMouse = true)
    {
        this.Selected = true;
        this.Select(this.selectedBarItem, true);
        if (shouldLockToMouse) LockSelectedItemToPointer();
        else UnlockSelectedItemFromPointer(true);
        this.SelectedItemGameObject.SetActive(true);
        this.ActivateRadialScrollingFaculty(false);
    }

    public void LockSelectedItemToPointer()
    {
        LockToMousePosition locker = this.SelectedItemGameObject.GetComponent<LockToMousePosition>();
        // Aligns at once so the icon doesn't show for a frame at its old position before the
        // component's own Update runs.
        locker.Align();
        locker.enabled = true;
    }
    public void UnlockSelectedItemFromPointer(bool alsoAlignToSelectedBarItem = false)
    {
        this.SelectedItemGameObject.GetComponent<LockToMousePosition>().enabled = false;
        if (alsoAlignToSelectedBarItem) this.SelectedItemGameObject.transform.position = this.selectedBarItem.transform.position;
    }

    /// <summary>
    /// Returns the floating icon's texture before hiding it, so a caller can keep showing the same
    /// image elsewhere.
    /// </summary>
    public Texture HideIcon()
    {
        UnlockSelectedItemFromPointer(false);
        Texture texture = this.SelectedItemGameObject.GetComponent<UITexture>().mainTexture;
        this.SelectedItemGameObject.SetActive(false);
        return texture;
    }

    /// <summary>
    /// Clears the selection flags but keeps SelectedItem; Deselect clears that too.
    /// </summary>
    private void DeselectItem()
    {
        Selected = false;
        SelectedByClick = false;
        UnlockSelectedItemFromPointer(false);
    }

    private void ActivateRadialScrollingFaculty(bool state)
    {
        // Disabling also zeroes momentum so the bar stops at once rather than coasting.
        this.radialScrollView.enabled = state;
        if (!state)
            this.radialScrollView.currentMomentum = Vector3.zero;
    }

    private void ShowDescription() {
        // A press that has dragged more than 20 is treated as a drag and opens no panel.
        if (!showingUIDescriptionPanel && totalDistanceTravelled <= 20f)
        {
            showingUIDescriptionPanel = true;
            ActivateRadialScrollingFaculty(false);
            this.panel = UIGamePanelManager.Instance.Show<UIItemDescriptionPanel>(false);
            // Describes selectedBarItem, the item under the press, which can differ from
            // SelectedItem.
            this.panel.Populate(this.selectedBarItem.UIUserItem.UserItem.defn);
            this.panel.OnHide = new Callback(this.OnHide);
            DeselectItem();
        }
    }

    public void Select(UIInventoryBarItem item, bool animate = true)
    {
        // Clears any existing selection first, which also resets Selected and SelectedByClick when
        // an item was held.
        this.Deselect();

        this.SelectedItem = item;
        UITexture selectedTextureWidget = this.SelectedItemGameObject.GetComponent<UITexture>();
        selectedTextureWidget.mainTexture = item.item.mainTexture;
        // Alpha is forced to 1 so the icon shows no matter where an earlier fade left it.
        selectedTextureWidget.GetComponent<AnimatedAlpha>().alpha = 1f;
        if (animate)
        {
            this.SelectedItemGameObject.GetComponent<Animation>().Play("Scale Up");
        }
        this.SelectedItemGameObject.SetActive(true);
        this.SelectedItem = item;
        this.itemJustSelected = true;
    }

    public void Deselect()
    {
        // With no item selected there is nothing to fade, so the animation is skipped.
        if (!IsItemSelected) return;
        DeselectItem();
        this.SelectedItem = null;
        this.SelectedItemGameObject.GetComponent<Animation>().Play("Scale Up And Fade");
    }

    public UIInventoryBarController controller;
    private InventoryPanelFilter filter;
    private bool itemJustSelected = false;
    private UIInventoryBarItem _selectedItem;
    private bool _isDown = false;

    /// <summary>
    /// Sets the static instance before Start has run, for callers that need it earlier.
    /// </summary>
    public void RemoteInit() {
        Instance = this;
    }
}
