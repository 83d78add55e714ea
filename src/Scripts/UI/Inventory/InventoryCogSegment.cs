/*
 * Drives one segment of the radial inventory cog. It shows or hides the segment's backing by
 * height and spins its teeth with the scroll momentum or, when idle, with the panel's rotation
 * tween. When this segment is flagged as the first or last element, it reports its camera
 * visibility and frustum edge to the bar controller. Start caches the parent bar controller and
 * the ScrollViewRadial that Update relies on.
 */
using Item;
using UnityEngine;

public class InventoryCogSegment : MonoBehaviour
{
    /// <summary>
    /// Both indexes default to -1 until assigned.
    /// </summary>
    public int itemListIndex = -1;
    public int cogSegmentIndex = -1;
    public Spin cogTeethSpin;
    public GameObject CogLink;
    public UIUserItem uiUserItem;
    [SerializeField] private GameObject[] backingObjs;

    public bool lastElement;
    public bool firstElement;
    public bool isBlocker;

    /// <summary>
    /// Starts true, so the first ShowBacking(false) call does hide the backing objects.
    /// </summary>
    private bool isBackingShowing = true;

    private UIInventoryBarController uiInventoryBarController;
    private ScrollViewRadial scrollViewRadial;

    private UIDragScrollViewRadial _dragScrollViewRadial;

    public UIDragScrollViewRadial DragScrollViewRadial
    {
        get
        {
            if (_dragScrollViewRadial == null)
            {
                _dragScrollViewRadial = GetComponentInChildren<UIDragScrollViewRadial>();
            }

            return _dragScrollViewRadial;
        }
    }

    private Transform cachedTransform;

    private Camera _cam;

    /// <summary>
    /// Lazily takes the first Camera under the UI panel manager and caches it.
    /// </summary>
    private Camera Cam
    {
        get
        {
            if (_cam == null)
            {
                _cam = UIGamePanelManager.Instance.GetComponentInChildren<Camera>();
            }

            return _cam;
        }
    }

    public string name;

    /// <summary>
    /// Update depends on these cached references, so they must exist in the parents.
    /// </summary>
    void Start()
    {
        cachedTransform = transform;

        uiInventoryBarController = GetComponentInParent<UIInventoryBarController>();

        scrollViewRadial = GetComponentInParent<ScrollViewRadial>();
    }

    public void ResetIndexStatus()
    {
        lastElement = firstElement = false;
    }

    /// <summary>
    /// Sets isBlocker true and returns false when the renderer is visible to the UI camera.
    /// Otherwise it sets isBlocker false and returns true.
    /// </summary>
    public bool CheckVisibility()
    {
        if (GetComponent<Renderer>().IsVisibleFrom(Cam))
        {
            isBlocker = true;
            return false;
        }
        else
        {
            isBlocker = false;
            return true;
        }
    }

    /// <summary>
    /// Touches the backing objects only when the requested state differs from the current one.
    /// </summary>
    private void ShowBacking(bool show)
    {
        if (isBackingShowing == show)
        {
            return;
        }

        foreach (var go in backingObjs)
        {
            go.SetActive(show);
        }

        isBackingShowing = show;
    }

    /// <summary>
    /// True only when both the user item and its definition are present.
    /// </summary>
    public bool HasItem()
    {
        return uiUserItem.UserItem != null && uiUserItem.UserItem.defn != null;
    }

    // Update is called once per frame
    void Update()
    {
        // Backing shows while the segment's world y is above -1.2.
        ShowBacking(cachedTransform.position.y > -1.2f);
        // Segments whose link is inactive skip spinning and edge reporting.
        if (!CogLink.activeSelf) return;

        if (scrollViewRadial != null)
        {
            // The teeth spin in proportion to the horizontal scroll momentum, scaled by the
            // controller's spin rate.
            cogTeethSpin.rotationsPerSecond = new Vector3(0,0,scrollViewRadial.currentMomentum.x * uiInventoryBarController.cogSpinRate);

            // When there is no scroll momentum but the panel tween is running, a fixed spin is
            // used instead.
            if (scrollViewRadial.currentMomentum.x == 0 && uiInventoryBarController.InventoryPanelTweener.enabled)
            {
                float spinRate = 0.03f;

                // The sign depends on tween direction and on which half of the tween is playing.
                // For example, with from.z 90, to.z 0 and a tweenFactor of 0.7, the rate is -0.03
                // times cogSpinRate.
                if (uiInventoryBarController.InventoryPanelTweener.from.z > uiInventoryBarController.InventoryPanelTweener.to.z)
                {
                    if (uiInventoryBarController.InventoryPanelTweener.tweenFactor > 0.5f)
                    {
                        spinRate *= -1; //going around clockwise
                    }
                }
                else
                {
                    if (uiInventoryBarController.InventoryPanelTweener.tweenFactor < 0.5f)
                    {
                        spinRate *= -1; //going around counter clockwise
                    }
                }

                //Apply the same bonus rotation as the tweener
                cogTeethSpin.rotationsPerSecond = new Vector3(0, 0, spinRate * uiInventoryBarController.cogSpinRate);
            }
        }
        // If both flags are set, the last-element block runs after this one and its visibility
        // result wins.
        if (firstElement)
        {
            if (GetComponent<Renderer>().IsVisibleFrom(Cam))
            {
                uiInventoryBarController.isVisible = true; //guaranteed a visible position if manually colliding with camera
            }
            else
            {
                uiInventoryBarController.isVisible = false;
            }

            // Passes +1 for the first element and -1 for the last, marking which edge this index
            // bounds.
            uiInventoryBarController.SetFrustum(cogSegmentIndex, 1);
        }

        if (lastElement)
        {
            if (GetComponent<Renderer>().IsVisibleFrom(Cam))
            {
                uiInventoryBarController.isVisible = true; //guaranteed a visible position if manually colliding with camera
            }
            else
            {
                uiInventoryBarController.isVisible = false;
            }

            uiInventoryBarController.SetFrustum(cogSegmentIndex, -1);
        }
    }
}
