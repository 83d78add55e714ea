/*
 * Shows a crafting cog that carries a user item and replays its position and scale tweens, then
 * hides itself when ArrivedAtDestination is called. Start must run before SetTweenActive, because
 * it fetches both tweens from the same object.
 */
using UnityEngine;

public class MasterCraftingAutomaticCog : MonoBehaviour
{
    public UIUserItem useritem;
    private TweenPosition tweenPosition;
    private TweenScale tweenScale;

    private void Start()
    {
        if (this.useritem == null)
        {
            this.useritem = this.GetComponentInChildren<UIUserItem>();
        }
        this.tweenScale = this.GetComponent<TweenScale>();
        this.tweenPosition = this.GetComponent<TweenPosition>();
    }

    private void Update()
    {
    }

    public void BuildCog(Item.UserItem u)
    {
        this.useritem.SetItem(u, false, false, Requests.RequestType.UITextureBundleCritical, false);
    }

    public void ArrivedAtDestination()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A tween that is still enabled is left to finish; otherwise both tweens rewind and restart
    /// together after the object is reactivated.
    /// </summary>
    public void SetTweenActive() {
        if (!tweenPosition.enabled)
        {
            this.tweenPosition.ResetToBeginning();
            this.tweenScale.ResetToBeginning();
            gameObject.SetActive(true);
            this.tweenPosition.Play();
            this.tweenScale.Play();
        }
    }
}
