/*
 * Drives a radial inventory bar: a ring of 36 cog slots, 10 degrees apart, on a rotating scroll
 * view shows a sorted, category-filtered slice of the player's items. BuildInventoryItemsOnScreen
 * fills the eleven cogs around the middle cog. As the ring turns, DegreeShift turns the angle into
 * a middle cog index and refills cogs on the leading edge, and HideOffscreenCogs hides the others.
 * Item changes only set a flag, so Update rebuilds at most once per frame. The middle item key is
 * kept in ItemManager so a rebuild can recentre on it, and the ScrollTo methods push momentum
 * until a target item reaches the middle.
 */
using Item;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIInventoryBarController : UIHUDElement
{
    /// <summary>
    /// Set by OnItemChange and by the hide/reset methods; Update consumes it, so several item
    /// changes in one frame cause a single rebuild.
    /// </summary>
    private bool needToRefresh;

    /// <summary>
    /// Items that pass the category filters, sorted by SortMethod; each cog's itemListIndex points
    /// into this list, and RefreshFilteredItemsFromInventory reassigns it on every rebuild.
    /// </summary>
    public List<UserItem> FilteredItems;
    public List<ItemCategory> Filters;

    /// <summary>
    /// One cog segment is instantiated at, and parented to, each of these points; cog indices
    /// computed elsewhere run 0 to 35, so the ring follows this list's order.
    /// </summary>
    public List<Transform> CogsPoints;

    public InventoryCogSegment cogSegment;
    /// <summary>
    /// Created lazily by the CogsPool property, so code reads the pool through CogsPool.
    /// </summary>
    private List<InventoryCogSegment> cogsPool;

    public bool isLocked;

    public ScrollViewRadial scrollViewRadial;

    public InventoryPanelFilter inventoryPanelFilter;
    public Collider dragScrollViewCollider;

    public GameObject leftScroll;
    public GameObject rightScroll;

    /// <summary>
    /// Slot index taken from the scroll angle in DegreeShift, or from the recentred item in
    /// BuildInventoryItemsOnScreen.
    /// </summary>
    public int currentRotationCenterPoint;
    /// <summary>
    /// Pool index of the cog at the centre of the ring; the window, wrap and visibility math is
    /// relative to it.
    /// </summary>
    public int currentMiddleCogIndex;

    private bool CenterCoroutineRunning;

    private const int PointOfCreationRHS = 6;
    private const int PointOfCreationLHS = 33;

    /// <summary>
    /// Cogs kept filled on each side of the middle cog, so the filled window is 2 * 5 + 1 = 11
    /// cogs.
    /// </summary>
    private const int TRUSTED_OFFSET = 5;
    /// <summary>
    /// Cogs in the full ring; at 10 degrees per slot this covers 360 degrees, and cog indices wrap
    /// modulo this value.
    /// </summary>
    private const int TOTAL_SLOTS = 36;
    /// <summary>
    /// At or below this many items the bar is laid out statically and locked instead of scrolling.
    /// </summary>
    private const int ON_SCREEN_SLOTS = 5;

    /// <summary>
    /// When true, RefreshItems hides the bar whatever the item count or HUD state.
    /// </summary>
    public bool hideInventoryBarOverride;

    public float cogSpinRate = 7f;
    /// <summary>
    /// Momentum set on the scroll view per step in ScrollInDirection, signed by the direction.
    /// </summary>
    public float moveAmount = 0.28f;


    /// <summary>
    /// Builds the pool on first access, so any method that touches cogs, even before Start, finds
    /// it filled.
    /// </summary>
    private List<InventoryCogSegment> CogsPool
    {
        get
        {
            if (cogsPool == null)
            {
                InitialiseCogSegments();
            }

            return cogsPool;
        }
    }

    /// <summary>
    /// Items passed to HideUserItem; ResetHiddenUserItems walks this list to clear each
    /// definition's isHidden flag.
    /// </summary>
    public  List<UserItem> HiddenUserItems
    {
        get { return mHiddenUserItems; }
        protected set { mHiddenUserItems = value; } 
    }
    private List<UserItem> mHiddenUserItems = new List<UserItem>();

    public event EventHandler rotationChanged;

    // Use this for initialization
    void Awake()
    {
        // Item changes only flag a refresh; the rebuild happens in Update.
        ItemManager.Instance.ItemChangedEvent.Subscribe(OnItemChange);	
    }

    void Start()
    {
        isLocked = false;

        // Decides from the current filtered list whether the bar is shown.
        RefreshItems();
    }

    void Update()
    {
        if (needToRefresh)
        {
            // Rebuilds keeping the current middle item (established = true), then re-checks
            // whether the bar should be shown.
            BuildInventoryItemsOnScreen(true);
            RefreshItems();
            needToRefresh = false;
        }
    }

    void OnDestroy()
    {
        if (ItemManager.Exists)
        {
            // Only unsubscribes while ItemManager.Exists reports the manager is present.
            ItemManager.Instance.ItemChangedEvent.Unsubscribe(OnItemChange);
        }
    }


    //This is a horrible hack to hide an item which can't remove a quest requirement elegantly because
    //they currently don't decrement it. So the congrats screen pops up if they take the radio off
    //since it's out of their invenotyr.
    public void HideUserItem(UserItem i)
    {
        // The list is rebuilt at once and again on the next Update through needToRefresh.
        HiddenUserItems.Add(i);
        BuildInventoryItemsOnScreen(true);
        RefreshFilteredItemsFromInventory();
        needToRefresh = true;
    }

    public void ResetHiddenUserItems()
    {
        foreach(var i in HiddenUserItems)
        {
            // Clears the hidden flag on each definition, which RefreshFilteredItemsFromInventory
            // filters on, before the list is emptied.
            i.defn.isHidden = false;
        }
        HiddenUserItems.Clear();
        RefreshFilteredItemsFromInventory();
        needToRefresh = true;
    }

    private IEnumerator ForceRotation(UserItem ItemKey)
    {
        // Coroutine that spins the ring toward ItemKey by adding momentum each frame. With fewer
        // than five items the ring does not scroll, and a null key means no filtered item matched,
        // so both exit at once.
        if (CenterCoroutineRunning || ItemKey == null || FilteredItems.Count < ON_SCREEN_SLOTS)
        {
            yield break;
        }

        int target = FilteredItems.IndexOf(ItemKey);
        int current = FilteredItems.IndexOf(CogsPool[currentMiddleCogIndex].uiUserItem.UserItem);

        float forceBreak = 0;

        // If the target sorts before the current middle item the push is positive, otherwise
        // negative; it adds 0.08 to the momentum every frame, so it builds up.
        float foward = (target < current) ? 0.08f : -0.08f;

        // Stops when the middle cog's item key matches the target's definition key, or after about
        // 7 seconds of summed frame time, so an unreachable target stops spinning.
        while (!CogsPool[currentMiddleCogIndex].uiUserItem.UserItem.ItemKey.Equals(ItemKey.defn.key) && forceBreak <= 7f)
        {
            scrollViewRadial.currentMomentum = new Vector3(scrollViewRadial.currentMomentum.x + foward, scrollViewRadial.currentMomentum.y, scrollViewRadial.currentMomentum.z);
            forceBreak += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Returns the first item of the category in FilteredItems order, or null if none.
    /// </summary>
    private UserItem FindSwivelPoint(ItemCategory switchType)
    {
        for (int c = 0; c < FilteredItems.Count; c++)
        {
            if (FilteredItems[c].defn.category == switchType)
            {
                return FilteredItems[c];
            }
        }

        return null;
    }

    /// <summary>
    /// Matches by definition name and returns the filtered list's own instance, or null.
    /// </summary>
    private UserItem FindSwivelPoint(UserItem item)
    {
        for (int c = 0; c < FilteredItems.Count; c++)
        {
            if (FilteredItems[c].defn.name == item.defn.name)
            {
                return FilteredItems[c];
            }
        }

        return null;
    }

    /// <summary>
    /// With isCategory true, matches subCategory; otherwise matches the definition key. Null when
    /// nothing matches.
    /// </summary>
    private UserItem FindSwivelPoint(string s, bool isCategory = true)
    {
        if (isCategory)
        {
            for (int c = 0; c < FilteredItems.Count; c++)
            {
                if (FilteredItems[c].defn.subCategory == s)
                {
                    return FilteredItems[c];
                }
            }

            return null;
        }
        else
        {
            for (int c = 0; c < FilteredItems.Count; c++)
            {
                if (FilteredItems[c].defn.key == s)
                {
                    return FilteredItems[c];
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Locks the scrollview which prevents the user from rotating it
    /// </summary>
    public void LockScrollview(bool state = true)
    {
        isLocked = state;

        // Disabling the radial scroll view and each cog's drag handler stops both momentum and
        // drag input.
        scrollViewRadial.enabled = !isLocked;

        for (int c = 0; c < CogsPool.Count; c++)
        {
            if (CogsPool[c].DragScrollViewRadial != null)
            {
                CogsPool[c].DragScrollViewRadial.enabled = !isLocked;
            }
        }

        // The scroll arrows are optional and are hidden while locked.
        if (leftScroll)
        {
            leftScroll.SetActive(!isLocked);
        }

        if (rightScroll)
        {
            rightScroll.SetActive(!isLocked);
        }
    }

    /// <summary>
    /// Snaps the ring to a slot: position 2 gives 20 degrees on z. UpdateMiddleIndex runs first so
    /// the slot's item key is recorded as the middle item.
    /// </summary>
    public void MoveScrollviewToPosition(int position)
    {
        this.UpdateMiddleIndex(position);

        float newNormalAngle = (float)position * 10;

        scrollViewRadial.transform.eulerAngles = new Vector3(0, 0, newNormalAngle);
    }

    public void ScrollToType(ItemCategory type)
    {
        UserItem swivlePoint = FindSwivelPoint(type);

        this.StartCoroutine(ForceRotation(swivlePoint));
    }

    public void ScrollToItem(string UserItemKey)
    {
        UserItem swivlePoint = FindSwivelPoint(UserItemKey, false);

        StartCoroutine(ForceRotation(swivlePoint));
    }

    public void ScrollToItem(UserItem item)
    {
        UserItem swivlePoint = FindSwivelPoint(item);

        this.StartCoroutine(ForceRotation(swivlePoint));
    }

    public void ScrollToSubCat(string cat)
    {
        UserItem swivlePoint = FindSwivelPoint(cat, true);
        this.StartCoroutine(ForceRotation(swivlePoint));
    }

    /// <summary>
    /// Direction 1 runs 7 steps with stacked bounces when blocked; PageShiftScrollViewRight is the
    /// same with direction -1.
    /// </summary>
    public void PageShiftScrollViewLeft()
    {
        StartCoroutine(ScrollInDirection(1, 7, true));
    }

    public void PageShiftScrollViewRight()
    {
        StartCoroutine(ScrollInDirection(-1, 7, true));
    }

    public void PageShiftScrollViewRightMany()
    {
        // 20 steps with no bounce stacking.
        StartCoroutine(ScrollInDirection(-1, 20));
    }

    /// <summary>
    /// Each spawned segment is parented to its point and reset to unit scale, so pool order matches
    /// CogsPoints.
    /// </summary>
    private void InitialiseCogSegments()
    {
        cogsPool = new List<InventoryCogSegment>();

        for (int c = 0; c < CogsPoints.Count; c++)
        {
            InventoryCogSegment newSeg = Instantiate(cogSegment, CogsPoints[c].position, CogsPoints[c].rotation);
            newSeg.transform.parent = CogsPoints[c];
            newSeg.transform.localScale = Vector3.one;
            cogsPool.Add(newSeg);
        }
    }

    /// <summary>
    /// Takes the ring's angle in degrees, turns it into a middle cog at 10 degrees per slot, works
    /// out how many slots the middle moved and which way, and writes new items into that many cogs
    /// past the edge of the filled window on the leading side.
    /// </summary>
    public void DegreeShift(float f)
    {
        if (FilteredItems.Count < ON_SCREEN_SLOTS)
        {
            // Lists of fewer than five items never scroll, so their static layout is left alone.
            return;
        }

        // Find the cog that is shifting.
        int startIndex = currentMiddleCogIndex;

        // Get new center cog index.
        int newCenterCogIndex;
        if (f == 0 || f == 360)
        {
            newCenterCogIndex = 0;
        }
        else
        {
            // For example f = 127 gives slot 12, and 359.9 gives 35.
            newCenterCogIndex = Mathf.FloorToInt((f / 10));
        }

        // If it is 36, set it to 0.
        if (newCenterCogIndex == TOTAL_SLOTS)
        {
            newCenterCogIndex = 0;
        }
        currentRotationCenterPoint = newCenterCogIndex;

        // Tell the currentMiddleCogIndex that it should update to reflect the new center cog.
        UpdateMiddleIndex(newCenterCogIndex);

        // Based on the way it scrolled, get item key.
        int moveDir = 0;
        int moveDistance = 0;
        // getDirection takes the shorter way round the ring: moving the middle from 35 to 1 gives
        // direction 1 and distance 2.
        moveDir = getDirection(startIndex, currentMiddleCogIndex, out moveDistance);

        // First make sure rotation actually changed
        if (moveDir != 0)
        {
            // Get the item index of the new center cog
            int newItemIndexCenter = getNextCogIndex(startIndex, moveDir, TRUSTED_OFFSET);
            // Starts at the already filled cog five slots past the old middle and ends distance
            // slots beyond it; middle 10 to 12 gives edge cog 15 and end cog 17.
            int newScrollBufferIndex = getNextCogIndex(newItemIndexCenter, moveDir, moveDistance);

            // The edge cog's own item index is the anchor: in the example cog 15 is rewritten with
            // its item, then cogs 16 and 17 get the next two items in the move direction.
            int itemIndex = CogsPool[newItemIndexCenter].itemListIndex;
            UpdateCogSegment(newItemIndexCenter, itemIndex);

            // Steps one cog and one item at a time; item indices do not wrap, so past either end
            // of the list UpdateCogSegment empties and hides the cog.
            while (newScrollBufferIndex != newItemIndexCenter)
            {
                newItemIndexCenter = getNextCogIndex(newItemIndexCenter, moveDir);
                itemIndex = getNextItemIndex(itemIndex, moveDir);
                UpdateCogSegment(newItemIndexCenter, itemIndex);
            }

            HideOffscreenCogs();
        }
    }

    private int getDirection(int startIndex, int endIndex)
    {
        int d;
        return getDirection(startIndex, endIndex, out d);
    }

    /// <summary>
    /// Returns the sign of the shorter path from startIndex to endIndex on the 36-slot ring and
    /// puts the slot count in distance. A raw difference over 18 goes the other way: 34 to 2 is
    /// -32, giving direction 1 and distance 4. A difference of exactly 18 keeps its raw sign, and
    /// equal indices give 0.
    /// </summary>
    private int getDirection(int startIndex, int endIndex, out int distance)
    {
        int direction = 0;
        distance = 0;

        int diff = endIndex - startIndex;
        distance = Math.Abs(diff);

        if (diff > 0)
        {
            direction = 1;
        }
        else if (diff < 0)
        {
            direction = -1;
        }

        if (Math.Abs(diff) > TOTAL_SLOTS / 2)
        {
            direction *= -1;
            distance = Math.Abs(TOTAL_SLOTS - Math.Abs(diff));
        }

        return direction;
    }

    //-------------------------------------------------
    // This occurs after the list of items are filtered
    //-------------------------------------------------
    public void SetFilters(List<ItemCategory> filters)
    {
        // Stores the filters, rebuilds the list, and keeps the current middle item only when
        // ItemManager already holds a middle key.
        Filters = filters;
        FilteredItems = RefreshFilteredItemsFromInventory();

        if ((string.IsNullOrEmpty(ItemManager.Instance.middleInventoryItemKey)))
        {
            BuildInventoryItemsOnScreen(false);
        }
        else
        {
            BuildInventoryItemsOnScreen(true);
        }
        RefreshItems();
    }

    public void HideInventoryBarOverride(bool Hide = true)
    {
        hideInventoryBarOverride = Hide;
        RefreshItems();
    }

    public override void Show()
    {
        // The bar only shows with at least one item.
        if (FilteredItems.Count >= 1)
        {
            base.Show();
        }
    }

    //-------------------------------------------------
    // When the size of the inventory changes
    //-------------------------------------------------
    public void RefreshItems()
    {
        // The override hides the bar and skips the socket refresh.
        if (hideInventoryBarOverride)
        {
            UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar);
            return;
        }

        UIGamePanelManager.Instance.TheHUD.UIAetherMeter.socketController.RefreshSockets();

        bool heads_up_display_available = ((UIGamePanelManager.Instance.TheHUD) && (UIGamePanelManager.Instance.TheHUD.IsShowing));

        // Shown only with items, a UI camera, a showing HUD and a mode other than MissionBoard;
        // hidden otherwise.
        if (FilteredItems.Count >= 1 && UIGamePanelManager.Instance.theUICamera && (heads_up_display_available) && UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.MissionBoard)
        {
            UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);
        }
        else
        {
            UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar);
        }
    }

    private List<UserItem> RefreshFilteredItemsFromInventory()
    {
        if (Filters == null)
        {
            // Only logs; execution goes on into the filter, which reads Filters.
            Debug.LogError("You need filters setup before you call RefreshFilters");
        }

        // Keeps items that have a definition, are in a selected category, have a positive count
        // and are not flagged hidden; the result is also assigned to FilteredItems.
        FilteredItems =
            ItemManager.Instance.UserItemsToList()
            // Make sure it isn't null, etc.
            .Where(x => x.defn != null)
            // if the item is from one of the selected categories...
            .Where(x => Filters.Contains(x.defn.category) && x.Count > 0 && !x.defn.isHidden)
                .ToList();

        FilteredItems.Sort(new SortMethod());

        if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Battle)
        {
            // In battle only items with a BattleBehaviour stay, and the sorted order is reversed.
            FilteredItems.RemoveAll(x => (x.defn == null) || x.defn.BattleBehaviour == null);

            //accessory items last, aether shard first
            FilteredItems.Reverse();
        }

        if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Crafting)
        {
            // Remove all functional items, except the radio.
            FilteredItems.RemoveAll(x => x.defn.category == ItemCategory.Functional && x.defn.key != "ITM_ZepplinRadio");
        }

        return FilteredItems;
    }

    /// <summary>
    /// Checks the trusted cog indicies for a specific item name
    /// </summary>
    /// <param name="itemName">The item name of the item we are looking for in the cog pool</param>
    private int CheckTrustedCogs(string itemName)
    {
        // Scans ten cogs starting five before the middle, wrapping (middle 2 starts at 33), and
        // returns the matching cog's offset 0 to 9 within that run, or -1 if none there holds the
        // key.
        int offsetToCheck = currentMiddleCogIndex - TRUSTED_OFFSET;
        if (offsetToCheck < 0)
        {
            offsetToCheck = TOTAL_SLOTS + offsetToCheck;
        }

        int offsetToCheck2 = offsetToCheck + 9;
        if (offsetToCheck2 > TOTAL_SLOTS)
        {
            offsetToCheck2 -= TOTAL_SLOTS;
        }

        int curCog = 0;

        for (int maxCog = 10; curCog < maxCog; curCog++)
        {
            if (offsetToCheck == TOTAL_SLOTS)
            {
                offsetToCheck = 0;
            }

            if (FilteredItems.Count >= offsetToCheck && CogsPool[offsetToCheck].itemListIndex >= 0 &&
                CogsPool[offsetToCheck].itemListIndex < FilteredItems.Count &&
                FilteredItems[CogsPool[offsetToCheck].itemListIndex].defn.key == itemName)
            {
                return curCog;
            }

            offsetToCheck++;
        }

        return -1;
    }

    public GameObject CheckTrustedCogsForItem(string itemName)
    {
        // Searches the pool for a cog whose list index points at an item with this key and returns
        // that cog's GameObject, or null.
        for (int i = 0; i < CogsPool.Count - 1; i++)
        {
            // ElementAtOrDefault gives null for a negative index, so cogs left holding an
            // out-of-range index by UpdateCogSegment are skipped.
            if (CogsPool[i].itemListIndex < FilteredItems.Count && FilteredItems.ElementAtOrDefault(CogsPool[i].itemListIndex) != null && FilteredItems[CogsPool[i].itemListIndex].defn.key == itemName)
            {
                // found it
                return CogsPool[i].gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the ring. Small lists are laid out statically and locked; larger ones pick the item
    /// to centre and fill the 11 cogs around the middle cog. With ScrollviewPositionEstablished
    /// true the ring keeps its angle and middle cog and only the items are recentred; with false
    /// the middle cog becomes 2 and, unless the stored middle key is found, the ring snaps to slot
    /// 2.
    /// </summary>
    public void BuildInventoryItemsOnScreen(bool ScrollviewPositionEstablished = false)
    {
        RefreshFilteredItemsFromInventory();

        // Edge limits are cleared here; SetFrustum and the small-list lock set them again.
        scrollViewRadial.restrictClockwiseMovement = false;
        scrollViewRadial.restrictCounterClockwiseMovement = false;

        // Set all the cog segments active.
        for (int i = 0; i < CogsPool.Count; ++i)
        {
            CogsPool[i].CogLink.SetActive(true);
            // Every cog is activated and its status reset before the new items are written.
            CogsPool[i].ResetIndexStatus();
        }

        // Five or fewer items go on cogs from 0 up and the ring turns to the middle item: 3 items
        // sit on cogs 0 to 2 and the ring turns to slot 1, or 10 degrees.
        if (FilteredItems.Count <= ON_SCREEN_SLOTS)
        {
            int curCogSegIndex = 0;
            int curFilteredItemsIndex = 0;
            int midFilteredItemsIndex = FilteredItems.Count / 2;
            while (curFilteredItemsIndex < FilteredItems.Count)
            {
                UpdateCogSegment(curCogSegIndex, curFilteredItemsIndex);
                curFilteredItemsIndex++;
                curCogSegIndex = getNextCogIndex(curCogSegIndex, 1);
            }

            MoveScrollviewToPosition(midFilteredItemsIndex);

            // Disable the cog segments not used
            for (int i = FilteredItems.Count; i < CogsPool.Count; i++)
            {
                // Cogs past the item count stay hidden.
                CogsPool[i].CogLink.SetActive(false);
            }

            // Locking disables scrolling and the arrows, and the filter panel is hidden as well.
            LockScrollview(true);
            inventoryPanelFilter.gameObject.SetActive(false);

            return;
        }

        LockScrollview(false);

        int updatePosition = 0;
        if (ScrollviewPositionEstablished == true)
        {
            // Finds the stored middle item; a match in the last two places is pulled back so it
            // sits at least two from the end, so in 10 items both index 9 and index 8 become 7.
            if (!string.IsNullOrEmpty(ItemManager.Instance.middleInventoryItemKey))
            {
                for (int c = 0; c < FilteredItems.Count; c++)
                {
                    if (FilteredItems[c].ItemKey == ItemManager.Instance.middleInventoryItemKey)
                    {
                        if (c + 1 == FilteredItems.Count)
                        {
                            c -= 2;
                        }
                        else if (c + 2 == FilteredItems.Count)
                        {
                            c--;
                        }

                        updatePosition = c;
                        ScrollviewPositionEstablished = true;
                        currentRotationCenterPoint = updatePosition;
                        break;
                    }
                    else
                    {
                        // Each non-matching item before the match resets the centre to 2, so if
                        // the key is absent item 2 is centred.
                        currentRotationCenterPoint = 2;
                        updatePosition = 2;
                    }
                }
            }
        }
        else
        {
            // Not established: the middle cog becomes 2 and the centre item defaults to index 2,
            // unless the stored key is found, in which case that item is centred without the end
            // adjustment.
            currentMiddleCogIndex = 2;
            updatePosition = 2;

            if (!string.IsNullOrEmpty(ItemManager.Instance.middleInventoryItemKey))
            {
                for (int c = 0; c < FilteredItems.Count; c++)
                {
                    if (FilteredItems[c].ItemKey == ItemManager.Instance.middleInventoryItemKey)
                    {
                        updatePosition = c;
                        ScrollviewPositionEstablished = true;
                        break;
                    }
                }
            }
            else
            {
                ScrollviewPositionEstablished = false;
            }
        }

        // Fills items from five before the centre item to five after it across cogs middle - 5 to
        // middle + 5; with middle cog 2 and centre item 2, cogs 33 to 35 and 0 to 7 get items -3
        // to 7, and the negative ones are cleared.
        int itemIndex = getNextItemIndex(updatePosition, -1, TRUSTED_OFFSET);

        int initCogIndex = getNextCogIndex(currentMiddleCogIndex, -1, TRUSTED_OFFSET);
        int lastCogIndex = getNextCogIndex(currentMiddleCogIndex, 1, TRUSTED_OFFSET);
        // getDirection stays non-negative until the cursor passes lastCogIndex, so the loop writes
        // exactly 11 cogs, wrapping from 35 to 0 when needed.
        while (getDirection(initCogIndex, lastCogIndex) >= 0)
        {
            UpdateCogSegment(initCogIndex, itemIndex);
            initCogIndex = getNextCogIndex(initCogIndex, 1);
            itemIndex = getNextItemIndex(itemIndex, 1);
        }

        HideOffscreenCogs();

        // The ring only snaps when no stored middle item was found; otherwise the current angle is
        // kept.
        if (ScrollviewPositionEstablished == false)
        {
            MoveScrollviewToPosition(2);
        }

        // Whether the filter panel shows comes from InventoryPanelFilter.
        inventoryPanelFilter.gameObject.SetActive(inventoryPanelFilter.CheckWhatFiltersShouldBeAvailable());
    }

    private void HideOffscreenCogs()
    {
        for (int c = 0; c < CogsPool.Count; c++)
        {
            if (CogsPool[c].HasItem())
            {
                // A cog with an item shows within five slots of the middle. With the middle below
                // 5, every filled cog from 32 to 35 shows; with the middle at 32 or above, every
                // filled cog from 0 to 4 shows, covering the wrap at 35/0. Empty cogs are hidden.
                if ((((TOTAL_SLOTS - c) < TRUSTED_OFFSET) && (currentMiddleCogIndex < TRUSTED_OFFSET)) || (((TOTAL_SLOTS - currentMiddleCogIndex) < TRUSTED_OFFSET) && (c < TRUSTED_OFFSET)))
                {
                    CogsPool[c].CogLink.SetActive(true);
                }
                else if ((c - currentMiddleCogIndex > TRUSTED_OFFSET) || (currentMiddleCogIndex - c > TRUSTED_OFFSET))
                {
                    CogsPool[c].CogLink.SetActive(false);
                }
                else
                {
                    CogsPool[c].CogLink.SetActive(true);
                }
            }
            else
            {
                CogsPool[c].CogLink.SetActive(false);
            }
        }
    }

    public void UpdateCogSegment(int cogSegmentIndex, int itemsIndex)
    {
        // In range, the cog is shown, its list and pool indices are stored and its status reset,
        // and then the first/last flags are set; out of range, the cog is emptied and hidden but
        // still keeps the out-of-range index.
        if (itemsIndex >= 0 && itemsIndex < FilteredItems.Count)
        {
            CogsPool[cogSegmentIndex].CogLink.SetActive(true);
            CogsPool[cogSegmentIndex].uiUserItem.SetItem(FilteredItems[itemsIndex], false, false, Requests.RequestType.UITextureBundleCritical, false);
            CogsPool[cogSegmentIndex].itemListIndex = itemsIndex;
            CogsPool[cogSegmentIndex].cogSegmentIndex = cogSegmentIndex;
            CogsPool[cogSegmentIndex].ResetIndexStatus();

            if (itemsIndex == 0)
            {
                CogsPool[cogSegmentIndex].firstElement = true;
            }

            if (itemsIndex == FilteredItems.Count - 1)
            {
                CogsPool[cogSegmentIndex].lastElement = true;
            }
        }
        else
        {
            CogsPool[cogSegmentIndex].uiUserItem.SetItem(null, false, false, Requests.RequestType.UITextureBundleCritical, false);
            CogsPool[cogSegmentIndex].itemListIndex = itemsIndex;
            CogsPool[cogSegmentIndex].CogLink.SetActive(false);
        }
    }

    public void BounceLeft(bool stackBounces = false)
    {
        Bounce(-1, stackBounces);
    }

    public void BounceRight(bool stackBounces = false)
    {
        Bounce(1, stackBounces);
    }

    public TweenRotation InventoryPanelTweener;

    private float tweenerDuration = -1f;
    /// <summary>
    /// Plays a 10-degree overshoot tween on the scroll view at the end of the list; with stacking,
    /// repeat bounces during the first half of a tween push further and last longer.
    /// </summary>
    private void Bounce(int direction, bool stackBounces)
    {
        if (FilteredItems.Count <= ON_SCREEN_SLOTS)
        {
            return;
        }

        if (tweenerDuration < 0f)
        {
            tweenerDuration = InventoryPanelTweener.Duration; //cache original duration, it may extend if stacked
        }

        if (InventoryPanelTweener.enabled == false)
        {
            // Idle tweener: tween from the current angle to 10 degrees further in the given
            // direction, at the original duration.
            InventoryPanelTweener.from = scrollViewRadial.transform.rotation.eulerAngles;
            InventoryPanelTweener.to = InventoryPanelTweener.from;
            InventoryPanelTweener.to.z += 10 * direction;

            InventoryPanelTweener.Duration = tweenerDuration;
            InventoryPanelTweener.ResetToBeginning();
            InventoryPanelTweener.PlayForward();
        }
        else if (stackBounces)
        {
            // Stacking only in the first half: at tweenFactor 0.2 the modifier is 0.3, adding 3
            // degrees and 0.15 s, with the duration clamped between the original and three times
            // it.
            if (InventoryPanelTweener.tweenFactor < 0.5f)
            {
                float modifier = 0.5f - InventoryPanelTweener.tweenFactor; //reverse the actual factor to even the anim speed
                InventoryPanelTweener.to.z += modifier * 10f * direction;
                InventoryPanelTweener.Duration = Mathf.Clamp(InventoryPanelTweener.Duration + (modifier * 0.5f), tweenerDuration, tweenerDuration * 3);

                InventoryPanelTweener.PlayForward();
            }
        }
    }

    public bool isVisible;

    public bool disableFrustrum;

    public void SetFrustum(int cogSegmentIndex, int direction)
    {
        if (!disableFrustrum && FilteredItems.Count > ON_SCREEN_SLOTS)
        {
            // Checks the cog five slots from cogSegmentIndex in the given direction, wrapped: cog
            // 33 with direction 1 checks cog 2.
            int offSegmentIndex = (cogSegmentIndex + TRUSTED_OFFSET * direction + TOTAL_SLOTS) % TOTAL_SLOTS;

            if ((offSegmentIndex >= 0) && (offSegmentIndex < CogsPool.Count))
            {
                var visibility = CogsPool[offSegmentIndex].CheckVisibility();

                // If that cog is visible and direction is negative, only counter-clockwise is
                // blocked and the method returns; otherwise counter-clockwise is cleared, then
                // clockwise is blocked if the cog is visible and direction is positive, or cleared
                // if not.
                if (this.isVisible)
                {
                    if ((direction < 0) & visibility)
                    {
                        scrollViewRadial.restrictCounterClockwiseMovement = true;
                        return;
                    }

                    scrollViewRadial.restrictCounterClockwiseMovement = false;

                    if ((direction > 0) & visibility)
                    {
                        scrollViewRadial.restrictClockwiseMovement = true;
                        return;
                    }

                    scrollViewRadial.restrictClockwiseMovement = false;
                }
            }
            else
            {
                // An index outside the pool blocks both ways.
                scrollViewRadial.restrictClockwiseMovement = true;
                scrollViewRadial.restrictCounterClockwiseMovement = true;
            }
        }

        if (FilteredItems.Count <= ON_SCREEN_SLOTS)
        {
            // Small lists are blocked both ways.
            scrollViewRadial.restrictClockwiseMovement = true;
            scrollViewRadial.restrictCounterClockwiseMovement = true;
        }
    }

    private void UpdateMiddleIndex(int midIndex)
    {
        // Records the middle cog and copies its item key into ItemManager.middleInventoryItemKey,
        // which SetFilters and BuildInventoryItemsOnScreen use to recentre; an empty middle cog
        // leaves the stored key as it was.
        currentMiddleCogIndex = midIndex;

        if (CogsPool[midIndex].uiUserItem != null)
        {
            if (CogsPool[midIndex].uiUserItem.UserItem != null)
            {
                ItemManager.Instance.middleInventoryItemKey = CogsPool[midIndex].uiUserItem.UserItem.ItemKey;
            }
        }
    }

    /// <summary>
    /// Gets the next cog index based on the index passed in
    /// </summary>
    /// <param name="currentIndex">The current index we are starting from the cog pool</param>
    /// <param name="direction">The direction we are moving throughout the pool(1 or -1)</param>
    /// <param name="amount">The amount of indicies we are shifting in the cog pool</param>
    /// <returns>The next cog index based on the passed in parameters</returns>
    private int getNextCogIndex(int currentIndex, int direction, int amount = 1)
    {
        // Wraps round the 36-slot ring; C# % can return a negative result, so the loop adds 36: (2
        // - 5) % 36 = -3 becomes 33.
        int cogIndex = (currentIndex + (direction * amount)) % TOTAL_SLOTS;
        while(cogIndex < 0)
        {
            cogIndex += TOTAL_SLOTS;
        }

        return cogIndex;
    }

    private int getNextItemIndex(int currentIndex, int direction, int amount = 1)
    {
        // Item indices do not wrap and may fall outside FilteredItems; UpdateCogSegment treats
        // those as empty.
        int itemIndex = currentIndex + (direction * amount);

        return itemIndex;
    }

    private void OnItemChange(UserItem ui)
    {
        needToRefresh = true;
    }

    private class SortMethod : IComparer<UserItem>
    {
        public int Compare(UserItem a, UserItem b)
        {
            // Orders by the category enum's name as a string, then by subCategory when both items
            // have one, then by ascending orderValue, then by definition name.
            int catComp = String.Compare(a.defn.category.ToString(), b.defn.category.ToString());

            if (catComp == 0)
            {
                int subComp=0;
                if (!String.IsNullOrEmpty(a.defn.subCategory) && !String.IsNullOrEmpty(b.defn.subCategory))
                    subComp = String.Compare(a.defn.subCategory, b.defn.subCategory);
                if (subComp == 0)
                {
                    if (a.defn.orderValue < b.defn.orderValue)
                        return -1;
                    else if (a.defn.orderValue > b.defn.orderValue)
                        return 1;

                    return String.Compare(a.defn.name, b.defn.name);
                }
                else
                    return subComp;
            }
            else
                return catComp;
        }
    }

    /// <summary>
    /// Pushes the ring step by step, 0.01 s apart, each step setting momentum to moveAmount in the
    /// direction. When the ring is blocked that way it bounces and stops: direction 1 checks the
    /// clockwise limit and bounces left, -1 checks counter-clockwise and bounces right. The scroll
    /// sound plays on the first moving step; the end sound plays only if the scroll sound has not.
    /// </summary>
    private IEnumerator ScrollInDirection(int direction, int scrollAmount, bool stackBounces = false)
    {
        if (FilteredItems.Count <= ON_SCREEN_SLOTS)
        {
            yield break;
        }

        scrollViewRadial.mShouldMove = true;
        bool soundPlayed = false;

        while (scrollAmount > 0)
        {

            if (direction == 1 && scrollViewRadial.restrictClockwiseMovement)
            {
                BounceLeft(stackBounces);
                if (!soundPlayed)
                {

                    AudioService.Instance.UI.PlayUIAudio("InventoryScrollEnd");
                }
                yield break;
            }

            if (direction == -1 && scrollViewRadial.restrictCounterClockwiseMovement)
            {
                BounceRight(stackBounces);
                if (!soundPlayed)
                {

                    AudioService.Instance.UI.PlayUIAudio("InventoryScrollEnd");
                }
                yield break;
            }

            scrollViewRadial.mMomentum = new Vector3(moveAmount * direction, 0f, 0f);

            if (!soundPlayed)
            {
                AudioService.Instance.UI.PlayUIAudio("InventoryScroll");
                soundPlayed = true;
            }

            scrollAmount--;
            yield return new WaitForSeconds(0.01f);
        }
    }

    private IEnumerator StartSequence()
    {
        yield return new WaitForSeconds(0.1f);
    }
}
