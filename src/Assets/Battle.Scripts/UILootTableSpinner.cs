/*
 * Controls one arrow spinner on the victory loot wheel. Activate lights its sprites, plays its
 * tween, particles and a cog sound, and sets On. MoveToCenter then either slides an active spinner
 * in with its arrow set to an angle, or hides an inactive one. ExtendArrow grows the arrow and
 * then sets ReadyToSpin; the owner runs Spin as a coroutine and later calls StopSpin. The spin
 * then coasts onto the section given by SetTarget and marks that section as a reward, so SetTarget
 * must be called before StopSpin.
 */
using UnityEngine;
using System.Collections;

public class UILootTableSpinner : MonoBehaviour {

	private const string cogSound = "SND_UI_Battle_VictorySpinner-Cog";
	private const string stopSpinForLootSound = "SND_UI_Battle_VictorySpinner-WindingEnds";

	public UISprite[] sprites;
	public UISprite arrowSprite;
	public TweenScale activateTween;
	public TweenPosition tweenToCenter;
	public ParticleSystem particlesOnActivate;
	public bool ReadyToSpin { get; private set; }
	public bool On { get; private set; }

	// Arrow wiggling after stopped.
	public TweenRotation arrowWiggleTween;

	// Target to move the arrow to.
	private UILootTableSection targetSection;
	
	// While spinning loops.
	private bool spinning = false;

	public void Activate()
	{
		if(!On)
		{
			if(sprites != null)
			{
				for(int i = 0; i < sprites.Length; i++)
				{
					// Lit sprite names are the unlit names with "Off" removed, and the On check
					// stops this from running twice.
					sprites[i].spriteName = sprites[i].spriteName.Replace("Off", "");
				}
			}
			if(activateTween != null)
				activateTween.PlayForward();
			if (particlesOnActivate != null)
				particlesOnActivate.Play();
			AudioService.Instance.SFX.PlaySound(cogSound, this.transform, 1.0f, 0f, true);
			On = true;

		}
	}

	public void SetTarget(UILootTableSection section)
	{
		targetSection = section;
	}

	public void MoveToCenter(float arrowOffset)
	{
		if(On)
		{
			tweenToCenter.PlayForward();
			arrowSprite.transform.rotation = Quaternion.Euler(new Vector3(0,0,arrowOffset));
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void ExtendArrow()
	{
		StartCoroutine(ExtendArrowCoroutine());
	}

	private IEnumerator ExtendArrowCoroutine()
	{
		float start = arrowSprite.fillAmount;
		Transform arrow = arrowSprite.transform;
		Vector3 startPos = arrow.localPosition;

		while(arrowSprite.fillAmount < 1)
		{
			// The fill grows by 12 per second, so going from empty to full takes about a twelfth
			// of a second. The position factor doubles the fill gained, so the arrow reaches the
			// centre once 0.5 fill has been added.
			arrowSprite.fillAmount += Time.deltaTime * 12;
			arrow.localPosition = Vector3.Lerp(startPos, Vector3.zero, (arrowSprite.fillAmount - start) * 2);
			yield return 0;
		}

		ReadyToSpin = true;
	}

	public IEnumerator Spin()
	{
		spinning = true;

		bool left = Random.Range(0f, 1f) < 0.5f;
		// Direction is a coin flip, and the target speed is 750 to 1000 degrees per second,
		// negated for the other direction. spinAmount eases toward it at deltaTime*2 per frame.
		float spinTarget = left ? Random.Range(750, 1000f) : -Random.Range(750, 1000f);
		float spinAmount = 0;

		Transform arrow = arrowSprite.transform;

		while (spinning)
		{
			float normalize = Mathf.Repeat(arrow.eulerAngles.z + spinAmount * Time.deltaTime, 360);
			arrow.rotation = Quaternion.Euler(new Vector3(0,0,normalize));;
			spinAmount = Mathf.Lerp(spinAmount, spinTarget, Time.deltaTime * 2);
			yield return 0;
		}


		// do the rest of the spinning then stop

		float targetRotation = 360 - targetSection.index * 45;

		// Each section spans 45 degrees, so index 2 targets 270. diff is the angle still to
		// travel, wrapping past 360 when the arrow is already beyond the target: at 300 it is
		// 360-300+270 = 330. Because travel is subtracted as an absolute value, either direction
		// covers that distance.
		float diff = targetRotation - arrow.eulerAngles.z;
		if(arrow.eulerAngles.z > targetRotation)
		{
			diff = 360 - arrow.eulerAngles.z + targetRotation;
		}


		while(diff > 0)
		{
			
			float normalize = Mathf.Repeat(arrow.eulerAngles.z + spinAmount * Time.deltaTime, 360);
			arrow.rotation = Quaternion.Euler(new Vector3(0,0,normalize));
			diff -= Mathf.Abs(spinAmount * Time.deltaTime);
			spinAmount = Mathf.Lerp(spinAmount, spinTarget, Time.deltaTime * 2);
			yield return 0;
		}

		arrowSprite.transform.rotation = Quaternion.Euler(new Vector3(0,0,targetRotation));

		if(arrowWiggleTween != null)
		{
			arrowWiggleTween.from = arrowSprite.transform.eulerAngles;
			arrowWiggleTween.to = new Vector3(arrowWiggleTween.from.x, arrowWiggleTween.from.y, arrowWiggleTween.from.z  + (left ? 4 : -4));
			arrowWiggleTween.PlayForward();
		}

		AudioService.Instance.SFX.PlaySound(stopSpinForLootSound, this.transform, 1f, 0f, true);
		targetSection.SetAsReward();

	}

	public void StopSpin()
	{
		spinning = false;
	}
}
