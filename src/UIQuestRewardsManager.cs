/*
 * Fills a quest reward display from a package. Aether and RP widgets are activated only for
 * positive amounts, and item slots are activated and filled in order. The grid is then
 * repositioned and centred. A null package leaves everything untouched, and this class never
 * switches widgets off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIQuestRewardsManager : MonoBehaviour
{
    public UIGrid grid;

    /// <summary>
    /// Stored so each Populate step reads the same package.
    /// </summary>
    private Item.Package rewards;

    public UIAetherReward aetherReward;

    public UIRPReward rpReward;

    public List<UIUserItem> itemRewards;

    public void Populate(Item.Package rewards)
    {
        if (rewards == null)
            return;

        this.rewards = rewards;

        this.PopulateWithAether();
        this.PopulateWithRP();
        this.PopulateWithItems();
        this.CenterRewards();
    }

    private void PopulateWithAether()
    {
        if (this.rewards.Aether <= 0)
        {
            return;
        }

        this.aetherReward.gameObject.SetActive(true);
        this.aetherReward.Populate(this.rewards.Aether);
    }

    private void PopulateWithRP()
    {
        if (this.rewards.RP <= 0)
        {
            return;
        }

        this.rpReward.gameObject.SetActive(true);
        this.rpReward.Populate(this.rewards.RP);
    }

    private void PopulateWithItems()
    {
        var items = this.rewards.Items.ToList();

        // Stops at whichever runs out first: with 3 slots and 5 items, only the first 3 items
        // appear.
        for (var i = 0; i < this.itemRewards.Count && i < items.Count; i++)
        {
            this.itemRewards[i].gameObject.SetActive(true);
            this.itemRewards[i].SetItem(items[i].ToUserItem(), false, false, Requests.RequestType.UITextureBundleCritical, false);
        }
    }

    public void RefreshItemRewards()
    {
        foreach (var item in this.itemRewards)
        {
            item.ReloadItem();
        }
    }

    public void CenterRewards()
    {
        grid.Reposition();
        // Shifts the grid left by half the span between the first and last child. For example, 3
        // children with cellWidth 100 give x = -100, centring them on the parent.
        var gridXPos = -((grid.GetChildren().Count - 1) * grid.cellWidth * .5f);
        grid.transform.SetXPosLocal(gridXPos);
    }
}
