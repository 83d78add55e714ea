/*
 * Shows a "received engineer item" panel and animates the item docking into the HUD's aether meter
 * before the panel closes. Populate records the crafting panel and the flags, then picks the popup
 * or default layout. In the default layout it can schedule Hide after 1.5 s. Hide is overridden:
 * it closes the crafting panel and starts a chain of Invoke calls: DockWithAetherMeter after 0.32
 * s, FadeOut after dockingTime + 0.3 s, then FinishHide after 2 s. FinishHide runs the base Hide
 * and then OnHide, so the panel really closes about 3.3 s after Hide with the default timings.
 */
using System.Collections.Generic;
using Item;
using Requests;
using UnityEngine;

public class UIItemGetEngineerPanel : UIGamePanel
{
	public delegate void Callback();
	public Callback OnHide { get; set; }

	public bool AnimateHide = true;
    public GameObject DefaultType;
    public UILabel ItemName;
    public UIUserItem Item;
    
    public GameObject PopupType;
    public UIUserItem PopupItem;

    public Animator anim;
    
    public bool AutoHide;

    public UICraftingPanel craftingPanel;
	/// <summary>
	/// Object produced by the aether meter and parented under Item; its position is the docking
	/// target.
	/// </summary>
	GameObject local;

    Transform toItem;

    public TweenPosition tweenToAethermeter;
    public TweenScale itemScaleDown;

    public List<TweenColor> fadeoutItems = new List<TweenColor>();
    /// <summary>
    /// dockingTime sets both the move tween's duration and the delay before FadeOut starts.
    /// </summary>
    float dockingTime = 0.7f;
    float fadeoutTime = 0.7f;

 	Item.UserItem theItem;

    void LateUpdate()
    {
        // Marks the base panel dirty every frame, so the tweened position, scale and colour
        // changes keep being redrawn.
        panel.SetDirty();
    }

    public void DockWithAetherMeter()
    {
		local = UIGamePanelManager.Instance.TheHUD.UIAetherMeter.ProduceGameObject();
		// SetParent keeps the world position by default, so the localPosition read below is the
		// meter object's offset in Item's space. That offset becomes the tween's destination.
		local.transform.SetParent(Item.transform);
       
		local.transform.localScale = Vector3.one;
        anim.SetTrigger("hide");

        tweenToAethermeter.to = local.transform.localPosition;
        itemScaleDown.PlayForward();

        tweenToAethermeter.duration = dockingTime;
        tweenToAethermeter.PlayForward();

        // FadeOut starts 0.3 s after the docking tween should finish; with the defaults that is
        // 0.7 + 0.3 = 1.0 s.
        Invoke("FadeOut", dockingTime + 0.3f);
    
    }

    void FadeOut()
    {
        Debug.LogError("Fadeout Called");
        foreach(var item in fadeoutItems)
        {
            item.duration = fadeoutTime;
            item.PlayForward();
        }

        Item.FadeTexture();
        // FinishHide runs 2 s after the fades begin, which ends the hide chain.
        Invoke("FinishHide", 2.0f);
    }


    public void Populate(Item.UserItem item, UICraftingPanel panel, bool autoHide, bool animateHide)
    {
        AutoHide = autoHide;
        AnimateHide = animateHide;
        craftingPanel = panel;

        // Popup items use the full-size PopupItem view, and this branch never schedules an
        // auto-hide.
        if(item.defn.HasPopup)
        {
            PopupType.SetActive(true);
            DefaultType.SetActive(false);

            PopupItem.SetItem(new UserItem(item.defn), true, false, RequestType.UITextureBundleCritical,false);
        }
        else
        {
            if (PopupType)
                PopupType.SetActive(false);
            if (DefaultType)
                DefaultType.SetActive(true);

            this.ItemName.text = item.defn.name;
            this.ItemName.MarkAsChanged();
            // Refreshes and dirties the panel after the label text changes, so the new name is
            // drawn.
            base.panel.Refresh();

            base.panel.SetDirty();
            this.Item.SetItem(item, false, false, RequestType.UITextureBundleCritical,false);

            if (this.AutoHide)
                base.Invoke("Hide", 1.5f);
        }
        AudioService.Instance.UI.PlayUIAudio("ReceiveEngineerTechPopup");
        AudioService.Instance.SFX.RequestAndPlaySound(item.defn.soundKey, transform, 1f, 0.2f);
    }

    public override void Show()
    {
        base.Show();
    }

    /// <summary>
    /// Does not call base.Hide; the panel stays visible until FinishHide runs at the end of the
    /// Invoke chain.
    /// </summary>
    public override void Hide()
    {
        if (craftingPanel)
            craftingPanel.Hide();
        
        Invoke("DockWithAetherMeter", .320f);

        AudioService.Instance.UI.PlayUIAudio("ReceiveItem");
    }

    void Tween()
    {
        iTween.MoveTo(Item.gameObject, toItem.position + new Vector3(0, -.25f, 0), 0.5f);
        Invoke("FinishHide", 1.5f);
    }

    /// <summary>
    /// Runs the real hide first and then the optional callback.
    /// </summary>
    void FinishHide()
    {
        base.Hide();
        if(OnHide != null)
        {
            OnHide();
        }
    }
}
