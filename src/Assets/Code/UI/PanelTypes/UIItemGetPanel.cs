/*
 * Shows the item-received popup. Populate picks the popup layout for items whose definition has a
 * popup, and otherwise the default layout with name and icon. It also switches between the new and
 * repaired captions and plays the receive sounds. Only the default layout schedules Hide after 1.5
 * seconds, and only when AutoHide is set. Hide goes through FinishHide, which hides the base panel
 * and then fires OnHide.
 */
#region

using Item;
using UnityEngine;

#endregion

public class UIItemGetPanel : UIGamePanel
{
    public delegate void Callback();

    public GameObject DefaultType;
    public UILabel ItemName;
    public UIUserItem Item;
    public GameObject PopupType;
    public UIUserItem PopupItem;

    public bool AutoHide = true;

    public bool AnimateHide = true;

    private Transform toItem;
    private UserItem theItem;

    public Callback OnHide { get; set; }

    public GameObject newItemText;
    public GameObject repairedText;

    public void Populate(UserItem item, bool autoHide, bool animateHide, bool repaired = false, bool bonus = false)
    {
        AutoHide = autoHide;
        AnimateHide = animateHide;
        
        if (bonus) {
            Debug.Log("BONUSSSSSSSSSSS");
        }

        if (repaired) {
            Debug.Log("REPAIRED!!!");
            if (newItemText != null)
                newItemText.SetActive(false);

            if (repairedText != null)
                repairedText.SetActive(true);
        } else {
            if (newItemText != null)
                newItemText.SetActive(true);

            if (repairedText != null)
                repairedText.SetActive(false);
        }

        // Popup items show a new UserItem built from the definition alone, and no automatic Hide
        // is scheduled on this branch.
        if (item.defn.HasPopup) {
            PopupType.SetActive(true);
            DefaultType.SetActive(false);

            // Create dummy item
            PopupItem.SetItem(new UserItem(item.defn), true, false, Requests.RequestType.UITextureBundleCritical);
        } else {
            PopupType.SetActive(false);
            DefaultType.SetActive(true);

            ItemName.text = item.defn.name;
            Item.SetItem(item, false, false);

            // Invoke calls the overridden Hide by name, so the ReceiveItem sound and the OnHide
            // callback still follow.
            if (AutoHide)
                Invoke("Hide", 1.5f);
        }

        AudioService.Instance.UI.PlayUIAudio("ReceiveItemPopup");
        AudioService.Instance.SFX.RequestAndPlaySound(item.defn.soundKey, transform);
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        FinishHide();
        AudioService.Instance.UI.PlayUIAudio("ReceiveItem");
    }

    private void Tween()
    {
        iTween.MoveTo(Item.gameObject, toItem.position + new Vector3(0f, -0.25f, 0f), 0.5f);
        Invoke("FinishHide", 0.5f);
    }

    private void FinishHide()
    {
        Debug.Log("finish hide function");
        // OnHide is optional and is invoked only after base.Hide returns.
        base.Hide();

        if (OnHide != null)
        {
            OnHide();
        }
    }
}
