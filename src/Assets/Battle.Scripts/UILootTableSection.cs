using Bundles;
using Item;
using UnityEngine;

// One section of the battle win panel's loot wheel: shows an item with its quantity; a loot spinner stops on the sections set as rewards.
public class UILootTableSection : MonoBehaviour
{
	public int index;
	public UITexture itemIcon;
	public UILabel quantityLabel;
	public TweenPosition itemTweenOut;
	public UITweener rewardTween;

	public bool ActivatedAsReward { get; private set; }

	public void SetItemIcon(string itemKey, int quantity)
	{
		if (quantityLabel != null)
		{
			quantityLabel.text = quantity > 1 ? "x" + quantity : "";
		}
		StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(itemIcon, ItemDefn.CreateIconBundleKey(itemKey)));
	}

	public void SetAsReward()
	{
		ActivatedAsReward = true;
		if (rewardTween != null)
		{
			rewardTween.PlayForward();
		}
	}

	public void FadeItemToGray()
	{
		itemIcon.color = Color.gray;
	}
}
