/*
 * Base class for the game's panels, used through UIGamePanelManager. Show activates the object,
 * plays its Animation if there is one, and turns on audioParent. Hide runs once per showing: it
 * unloads the listed assets, reverses the animation and replays hideTween, invokes OnHide, and
 * destroys the object after the longer of the animation and the tween unless destroyOnHide is
 * cleared. It then notifies the manager.
 */
using UnityEngine;
using System.Linq;

public class UIGamePanel : MonoBehaviour
{
    /// <summary>
    /// Searches the children each time it is read, with no caching.
    /// </summary>
    public UIPanel panel
    {
        get { return this.GetComponentInChildren<UIPanel>(); }
    }
    
	protected bool destroyOnHide = true;

	[SerializeField]
	protected UITweener hideTween;
	
    [SerializeField]
    private Object[] assetsToUnloadOnHide;

    [SerializeField]
    private GameObject audioParent;

	public bool IsNonModal = false;

    protected Animation UIAnimation { get; set; }
	/// <summary>
	/// Set by Hide so that repeat calls return at once. Show clears it again.
	/// </summary>
	protected bool IsHiding { get; private set; }
    public Callback OnHide { get; set; }
	
	void Awake()
	{
		IsHiding = false;
	}
	
	public virtual void Show()
    {
		this.gameObject.SetActive (true);
		IsHiding = false;

		UIAnimation = GetComponent<Animation>();

        if(UIAnimation != null)
        {
            StartCoroutine(UIDialog.waitABitanimate(UIAnimation));
        }

        if(audioParent)
        {
            audioParent.SetActive(true);
        }
    }

    public virtual void Hide()
    {
	    // A second Hide during the same showing does nothing, so assets are not unloaded twice and
	    // OnHide does not run twice.
	    if (IsHiding)
	    {
		    return;
	    }

	    IsHiding = true;
	    
        foreach(Object o in assetsToUnloadOnHide)
        {
            Resources.UnloadAsset(o);
        }

	    Debug.Log("[UI] Hiding panel of type " + GetType().Name + " modal=" + !IsNonModal );
	    
	    //clear chat selector out if doing closing player info panel
	    if ( GetType().Name == "UIPlayerInfoPanel" )
	    {
	        UIChatBox.selectedPlayerName = null;
	    }
	    
        // Measured before the animation is reset and reversed, using the clip length and the
        // tween's delay plus duration.
        var timeToHide = CalculateTimeToHide();
        if (this.UIAnimation)
        {
			this.UIAnimation.Reset ();
			this.UIAnimation.Reverse ();
        }
        
        if ( hideTween != null ) {
            hideTween.ResetToBeginning();
            hideTween.enabled = true;
        }

        if (OnHide != null )
        {
            OnHide();
        }

        if (destroyOnHide)
        {
            if (timeToHide > 0)
            {
                // The delay lets the reverse animation or tween finish before the object is
                // destroyed.
                Destroy(this.gameObject, timeToHide);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
	    
        if ( UIGamePanelManager.Instance != null )
            UIGamePanelManager.Instance.OnPanelHide( this );
    }

    public virtual float CalculateTimeToHide()
    {
        float time = 0;
        if(this.UIAnimation)
        {
            // For example, a 0.5 s clip and a tween with 0.2 s delay and 0.4 s duration give
            // max(0.5, 0.6) = 0.6. With neither, the result is 0 and Hide destroys the object
            // without delay.
            time = UIAnimation.clip.length;
        }
        if ( hideTween != null ) {
            time = Mathf.Max(
				time, 
				hideTween.AccumulatedDelay + hideTween.Duration);
        }
        return time;
    }

    /// <summary>
    /// Populate any panel specific data.
    /// </summary>
    public virtual void Populate()
    {
    }
}
