/*
 * Draws one entry in the side column of reward counters: a question mark until its question's
 * reward is claimed, and that reward's icon afterwards. The controller stacks the entries top to
 * bottom and calls SetFirst and SetLast to cap the pipe at each end. It calls SetReward when a
 * claim succeeds, which also spawns a particle effect as a child.
 */
namespace ResistanceAcademy
{
	using Bundles;
	using Item;
	using UnityEngine;

	public class ThemeMachineRewardCounterController : MonoBehaviour
	{
		[SerializeField]
		private GameObject pipeTop = null;

		[SerializeField]
		private GameObject pipeBottom = null;

		[SerializeField]
		private GameObject pipeConnector = null;

		[SerializeField]
		private GameObject questionMark = null;

		[SerializeField]
		private GameObject rpIcon = null;

		[SerializeField]
		private GameObject aetherIcon = null;

		[SerializeField]
		private UITexture itemIcon = null;

		private ParticleSystem claimedParticle;

		public void Initialise(ThemeMachineQuestion question, bool isClaimed, ParticleSystem particle)
		{
			claimedParticle = particle;
			if(isClaimed)
			{
				// Rewards claimed in earlier sessions show their icon without the particle.
				SetReward(question, false);
			}
		}

		public void SetFirst()
		{
			pipeTop.SetActive(true);
		}

		public void SetLast()
		{
			// On the last entry, the bottom pipe cap replaces the connector to a following entry.
			pipeConnector.SetActive(false);
			pipeBottom.SetActive(true);
		}

		public void SetReward(ThemeMachineQuestion question, bool showParticle = true)
		{
			questionMark.SetActive(false);
			switch(question.rewardType)
			{
				case ThemeMachineQuestion.RewardType.RP:
					rpIcon.SetActive(true);
					break;
				case ThemeMachineQuestion.RewardType.Aether:
					aetherIcon.SetActive(true);
					break;
				case ThemeMachineQuestion.RewardType.Item:
					itemIcon.gameObject.SetActive(true);
					BundleKey itemKey = ItemDefn.CreateIconBundleKey(question.rewardItemKey);
					StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(itemIcon, itemKey));
					break;
			}

			if(claimedParticle != null & showParticle)
			{
				GameObject particle = Instantiate(claimedParticle).gameObject;
				// Parenting the particle to the counter means it is destroyed with the counter on
				// reset.
				particle.transform.SetParent(transform);
			}
		}
	}
}
