/*
 * Shows the reward attached to a question piece and greys it out once it is claimed. Populate
 * turns on the icon for the reward type and either fills in the RP or Aether amount or loads the
 * item icon from a bundle. DisableClaimButton tints the icons, disables the button and shows the
 * tick.
 */
namespace ResistanceAcademy
{
	using Bundles;
	using Item;
	using UnityEngine;

	public class ThemeMachineRewardController : MonoBehaviour
	{
		[SerializeField]
		private GameObject tick = null;

		[SerializeField]
		private GameObject rpIcon = null;

		[SerializeField]
		private GameObject aetherIcon = null;

		[SerializeField]
		private UILabel rpAmount = null;

		[SerializeField]
		private UILabel aetherAmount = null;

		[SerializeField]
		private UITexture itemIcon = null;

		[SerializeField]
		private UIButton claimButton = null;

		[SerializeField]
		private UISprite claimSprite = null;

		public void Populate(ThemeMachineQuestion question, bool rewardClaimed)
		{
			// A None reward type changes no icons.
			switch(question.rewardType)
			{
				case ThemeMachineQuestion.RewardType.RP:
					{
						rpAmount.text = question.rewardRpOrAetherAmount.ToString();
						rpIcon.SetActive(true);
						aetherIcon.SetActive(false);
						itemIcon.gameObject.SetActive(false);
						break;
					}
				case ThemeMachineQuestion.RewardType.Aether:
					{
						aetherAmount.text = question.rewardRpOrAetherAmount.ToString();
						rpIcon.SetActive(false);
						aetherIcon.SetActive(true);
						itemIcon.gameObject.SetActive(false);
						break;
					}
				case ThemeMachineQuestion.RewardType.Item:
					{
						BundleKey itemKey = ItemDefn.CreateIconBundleKey(question.rewardItemKey);
						StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(itemIcon, itemKey));
						rpIcon.SetActive(false);
						aetherIcon.SetActive(false);
						itemIcon.gameObject.SetActive(true);
						break;
					}
			}

			// Rewards that are already claimed start greyed out.
			if(rewardClaimed) DisableClaimButton();
		}

		public Transform GetIconTransform()
		{
			// Returns the item icon's transform for every reward type; TryClaimReward uses it as
			// the place for particles or the item panel.
			return itemIcon.transform;
		}

		public void DisableClaimButton()
		{
			// Moving 60% of the way from white to grey (0.5) gives a light grey of 0.7 in each
			// channel.
			Color greyColor = Color.Lerp(Color.white, Color.grey, 0.6f);
			itemIcon.color = greyColor;
			rpIcon.GetComponent<UITexture>().color = greyColor;
			aetherIcon.GetComponent<UITexture>().color = greyColor;
			claimButton.isEnabled = false;
			claimSprite.spriteName = "UI_MM_RewardCLAIMED";
			tick.SetActive(true);
		}
	}
}
