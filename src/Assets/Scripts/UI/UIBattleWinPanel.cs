/*
 * Runs the victory vault sequence. Populate starts SetUpVault, which clamps the rating to the band
 * for the star count and fills the points bar, turning spinners on as thresholds pass. It then
 * places reward and filler items into shuffled loot sections, opens the doors and wheel, and
 * starts the spinners. AdvanceState, called on a tap, runs either the stop-spin step or the
 * drop-and-hide step, depending on currentState; spinning also stops by itself after three
 * seconds. The rewards list decides what the stop step waits for and what drops out at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIBattleWinPanel : UIGamePanel {

	public UILabel				pointsLabel;
	public UISprite 			pointsFillBar;
	public UITweener 			pointsLabelTween;

	public UILootTableSpinner[] spinners;
	public UILootTableSection[]	lootSections;

	public UITweener 			tweenIn;
	public UITweener 			lootWheelTween;
	public UITweener 			doorTween;
	public ParticleSystem		spinningSparks;
	public ParticleSystem		doorSparks;


	public const float rating1 = 0.25f;
	public const float rating2 = 0.6f;
	public const float rating3 = 0.9f;
	public const float rating4 = 1.2f;	// this rating signifies 4 stars

	private const string setUpVaultSound = "SND_UI_Battle_VictorySpinner-In";
	private const string fillPointsSound = "SND_UI_Battle_VictorySpinner-PointsFilling";
	private const string doorSound = "SND_UI_Battle_VictorySpinner-OpenVault";
	private const string spinForLootSound = "SND_UI_Battle_VictorySpinner-Winding";
	private const string sparkleSound = "SND_UI_Sparkle";
	private const string hideSound = "SND_UI_Battle_VictorySpinner-Out";
	private const string itemDropSound = "SND_UI_Battle_VictorySpinner-ItemDrop";

	// Keep track of which 'page' the user is on so that they can tap anywhere on the screen and have it transition
	private UIState currentState;

	// Keep track of rewards so that they can move non rewards off to the side.
	private List<UILootTableSection> rewards = new List<UILootTableSection>();

	public void Populate(float rating, int stars, string[] rewardItemKeys, int[] rewardQuantities, string[] otherItemKeys, int[] otherItemQuantities)
	{
		StartCoroutine(SetUpVault(rating, stars, rewardItemKeys, rewardQuantities, otherItemKeys, otherItemQuantities));
	}

	public void AdvanceState()
	{
		switch (currentState)
		{
			case UIState.SpinningForLoot:
				StartCoroutine(StopSpinForLoot());
				break;
			case UIState.ReadyToHide:
				StartCoroutine(DropLootAndHide());
				break;
		}
	}

	private IEnumerator SetUpVault(float rating, int stars, string[] rewardItemKeys, int[] rewardQuantities, string[] otherItemKeys, int[] otherItemQuantities)
	{
		AudioService.Instance.SFX.PlaySound(setUpVaultSound, this.transform, 1f, 0f, true);

		// The clamp keeps the bar's final value inside the band for that star count, so the fill
		// stops within that tier's thresholds. For example, 2 stars with a rating of 0.95 becomes
		// 0.82, and 1 star with 0.1 becomes 0.25.
		switch (stars)
		{
			case 4:
				rating = Mathf.Clamp(rating, rating4, 1.3f);
				break;
			case 3:
				rating = Mathf.Clamp(rating, rating3, 1.0f);
				break;
			case 2:
				rating = Mathf.Clamp(rating, rating2, rating3 - 0.08f);
				break;
			case 1:
			default:
				rating = Mathf.Clamp(rating, rating1, rating2 - 0.15f);
				break;
		}

		yield return new WaitForSeconds(0.5f);

		yield return StartCoroutine(FillPoints(rating));

		// rating1 is reused here as a 0.25 second pause.
		yield return new WaitForSeconds(rating1);

		// Set up rewards:

		// Points clap and sparkle
		pointsLabelTween.PlayForward();

		ParticleSystem sparks = pointsLabel.GetComponentInChildren<ParticleSystem>();
		if (sparks != null)
		{
			sparks.Play();
		}

		ShuffleItems(lootSections);

		int k = 0;
		// Deal with rewards first - guaranteed
		for (int i = 0; i < rewardItemKeys.Length; i++)
		{
			if (k >= lootSections.Length)
			{
				break;
			}

			// Spinner i aims at reward i, so there must be at least as many spinners as rewards.
			// Items beyond the last loot section are dropped, and filler items take the shuffled
			// sections that remain.
			spinners[i].SetTarget(lootSections[k]);
			lootSections[k].SetItemIcon(rewardItemKeys[i], rewardQuantities[i]);
			rewards.Add(lootSections[k]);

			k++;
		}

		// Set up other potential items:
		for (int i = 0; i < otherItemKeys.Length; i++)
		{
			if (k >= lootSections.Length)
			{
				break;
			}

			lootSections[k].SetItemIcon(otherItemKeys[i], otherItemQuantities[i]);

			k++;
		}

		// Open the doors
		yield return new WaitForSeconds(0.5f);

		doorTween.PlayForward();
		AudioService.Instance.SFX.PlaySound(doorSound, this.transform, 1f, 0f, true);

		if (doorSparks != null)
		{
			doorSparks.Play();
		}

		yield return new WaitForSeconds(doorTween.Duration);

		lootWheelTween.PlayForward();

		yield return new WaitForSeconds(lootWheelTween.Duration);

		// Activate spinners

		float offset = 0f;
		for (int i = 0; i < spinners.Length; i++)
		{
			// Odd-indexed spinners get mirrored angles, so spinners 0 to 3 receive 0, 315, 45 and
			// 270 degrees.
			if (i % 2 == 1)
			{
				offset += 45;
			}
			spinners[i].MoveToCenter(i % 2 == 1 ? 360 - offset : offset);
		}
		for (int i = 0; i < spinners.Length; i++)
		{
			if (spinners[i].On)
			{
				// Only activated spinners are waited on; each sets ReadyToSpin when its
				// ExtendArrow coroutine finishes.
				while (!spinners[i].ReadyToSpin)
				{
					yield return 0;
				}
			}
		}

		// loot is now ready to spin

		currentState = UIState.ReadyToSpin;

		yield return new WaitForSeconds(0.2f);

		StartSpinForLoot();

		// Force the user to stop the spinning after 3 seconds.
		yield return new WaitForSeconds(3.0f);
		// If no tap has come within three seconds, the spin stops automatically. A tap in the
		// meantime has already moved the state on, so this is skipped.
		if (currentState == UIState.SpinningForLoot)
		{
			StartCoroutine(StopSpinForLoot());
		}
	}

	private void StartSpinForLoot()
	{
		currentState = UIState.SpinningForLoot;


		AudioService.Instance.SFX.PlaySound(spinForLootSound, this.transform, 1f, 0f, true);
		for (int i = 0; i < spinners.Length; i++)
		{
			if(spinners[i].On)
			{
				StartCoroutine(spinners[i].Spin());
			}
		}
		if(spinningSparks != null)
			spinningSparks.Play();
	}

	// when player taps...
	private IEnumerator StopSpinForLoot()
	{
		currentState = UIState.StoppingSpin;

		for (int i = 0; i < spinners.Length; i++)
		{
			if(spinners[i].On)
			{
				spinners[i].StopSpin();
			}
		}

		// Wait for them to all stop:
		for (int i = 0; i < rewards.Count; i++)
		{
			// Waits on each reward section in turn until its spinner marks it as the reward. The
			// icon is then moved under tweenIn's parent so it is no longer a child of the wheel.
			while(!rewards[i].ActivatedAsReward)
			{
				yield return 0;
			}

			// Reparent item icon
			rewards[i].itemIcon.transform.parent = tweenIn.transform.parent;
		}

		if(spinningSparks != null)
			spinningSparks.Stop();


		AudioService.Instance.SFX.StopSoundOnTransform(spinForLootSound, this.transform, 0f);
		AudioService.Instance.SFX.PlaySound(sparkleSound, this.transform, 1f, 0f, true);

		// Make rest 'off'
		for (int i = 0; i < lootSections.Length; i++)
		{
			if(!lootSections[i].ActivatedAsReward)
			{
				lootSections[i].FadeItemToGray();
				
			}
		}

		currentState = UIState.ReadyToHide;
	}

	private IEnumerator DropLootAndHide()
	{
		currentState = UIState.Hiding;

		tweenIn.PlayReverse();

		// rating2 is reused as a 0.6 second wait while the reverse tween plays.
		yield return new WaitForSeconds(rating2);

		AudioService.Instance.SFX.PlaySound(hideSound, this.transform, 1f, 0f, true);

		for (int i = 0; i < rewards.Count; i++)
		{
			// Each reward flies out from wherever its icon currently sits, 0.15 seconds apart.
			rewards[i].itemTweenOut.from = rewards[i].itemIcon.transform.localPosition;
			rewards[i].itemTweenOut.PlayForward();

			AudioService.Instance.SFX.PlaySound(itemDropSound, this.transform, 1f, 0f, true);

			yield return new WaitForSeconds(0.15f);
		}

		AudioService.Instance.SFX.StopSoundOnTransform(sparkleSound, this.transform, 0f);

		yield return new WaitForSeconds(0.35f);

		Hide();
	}

	private IEnumerator FillPoints(float target)
	{
		AudioService.Instance.SFX.PlaySound(fillPointsSound, this.transform, 1f, 0f, true);
		// NGUI clamps fillAmount to 0 to 1, so truBar tracks the unclamped progress needed to
		// reach the 1.2 four-star threshold. Both grow by 0.75 per second, so a 0.82 target takes
		// about 1.1 seconds.
		float truBar = pointsFillBar.fillAmount = 0;
		while (truBar < target)
		{
			pointsFillBar.fillAmount += Time.deltaTime * 0.75f;
			truBar += Time.deltaTime * 0.75f;

			if (truBar > rating1)
			{
				spinners[0].Activate();
			}

			if (truBar > rating2)
			{
				spinners[1].Activate();
			}

			if (truBar > rating3)
			{
				spinners[2].Activate();
			}

			if (truBar > rating4)
			{
				spinners[3].gameObject.SetActive(true);
				spinners[3].Activate();
			}

			yield return 0;
		}

		AudioService.Instance.SFX.StopSoundOnTransform(fillPointsSound, this.transform, 0f);
	}

	/// <summary>
	/// Swaps each slot with a random slot at or after it (Fisher-Yates), shuffling the serialized
	/// array in place.
	/// </summary>
	private void ShuffleItems(UILootTableSection[] sections)
	{
		for (int i = 0; i < sections.Length; i++)
		{
			UILootTableSection temp = sections[i];
			int next = Random.Range(i, sections.Length);
			sections[i] = sections[next];
			sections[next] = temp;
		}
	}

	private enum UIState
	{
		ShowingVault = 0,
		ReadyToSpin = 1,
		SpinningForLoot = 2,
		StoppingSpin = 3,
		ReadyToHide = 4,
		Hiding = 5
	}
}
