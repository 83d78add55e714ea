/*
 * Drives the RP progress bar. Once the item and stats managers are ready, it sets the bar without
 * animation. After that, each RP change recomputes the fill within the current level's RP range
 * and animates the slider, with the background cog spinning in step with the slider's motion. A
 * level change fills the bar and leaves it shown; AnimateToLevelUp and AnimateFromlevelUp then
 * play the transition, empty the bar and fill it to the new level's fraction. IsSliderMoving and
 * isLevellingUp keep a running animation from being restarted or retargeted.
 */
using System;
using System.Collections;
using UnityEngine;
using Item;

public class UIRPBar : UIHUDElement
{
	[SerializeField]
	private UILabel labelPlayerLevel;
	[SerializeField]
	private UISlider currentLevelSlider;
	[SerializeField]
	private Spin FGCog;
	[SerializeField]
	private Spin BGCog;
	[SerializeField]
	private UISprite levelBadge;
	[SerializeField]
	private UITweener tweenToLevelUp;
	[SerializeField]
	private UITweener tweenFromLevelUp;
	[SerializeField]
	private float currentLevelAsPercentage;
	[SerializeField]
	private Animator anim;
	[SerializeField]
	private ParticleSystem levelUpParticles;
	
	public bool IsSliderMoving { get; private set; }
	
	private int cachedLevelId;
	private bool isLevellingUp;
	private float currTargetValue;
	
	/// <summary>
	/// The showing state lives in the Animator's ShowRPBar bool, so reads reflect whatever the
	/// animator currently holds.
	/// </summary>
	private bool IsShowing {
		get
		{
			return anim.GetBool("ShowRPBar");
		}
		set
		{
			anim.SetBool("ShowRPBar", value);
		}
	}
	
	private void Awake()
	{
		if(anim == null)
		{
			anim = GetComponent<Animator>();
		}
		
		// The handler is subscribed here and removed in OnDestroy, which checks Exists first so
		// that no Instance is requested when no manager exists.
		ItemManager.Instance.RPChangedEvent.Subscribe(OnRPChange);
	}
	
	protected override void Start()
	{
		StartCoroutine(InitValuesCouroutine());
	}
	
	void OnDestroy() 
	{
		if (ItemManager.Exists)
		{
			ItemManager.Instance.RPChangedEvent.Unsubscribe(OnRPChange);
		}
	}
	
	private IEnumerator InitValuesCouroutine()
	{
		// Wait for initialization to finish
		while (!ItemManager.Instance.IsUserItemsReady || !StatsManager.Instance.IsInitialized)
		{
			yield return null;
		}
		
		// Init values
		var currRP = ItemManager.Instance.RP.Count;
		cachedLevelId = StatsManager.Instance.CurrentLevel;
		// Passing true sets the slider directly; the level cannot differ here because
		// cachedLevelId was just read from the same source.
		UpdateValues(currRP, true);
		
		// The level label is left unchanged at level 0.
		if(cachedLevelId > 0)
		{
			labelPlayerLevel.text = cachedLevelId.ToString();
		}
	}
	
	/// <summary>
	/// Eases the slider back to 0, covering 5 × frame time of the remaining distance each frame,
	/// and stops once a frame moves it by 0.0005 or less.
	/// </summary>
	private IEnumerator ResetSliderCoroutine()
	{
		IsSliderMoving = true;
		
		float deltaPos;
		do
		{
			var currentBadgePos = levelBadge.transform.position;
			var lastValue = currentLevelSlider.value;
			currentLevelSlider.value = Mathf.Lerp(currentLevelSlider.value, 0.0f, Time.smoothDeltaTime * 5f);
			deltaPos = Mathf.Abs(currentLevelSlider.value - lastValue);
			
			var cogSpeed = 200f * deltaPos;
			
			BGCog.rotationsPerSecond.z = cogSpeed;
			// Restores the badge's world position captured before the value change, keeping it in
			// place if moving the slider shifted it.
			levelBadge.transform.position = currentBadgePos;
			
			yield return null;
		}
		while (deltaPos > 0.0005f);
		
		BGCog.rotationsPerSecond.z = 0.0f;
		IsSliderMoving = false;
	}
	
	private IEnumerator MoveSliderCoroutine()
	{
		IsSliderMoving = true;
		
		// Animate in if not showing
		if(!IsShowing)
		{
			// The bar slides in first; the 0.8 second wait lets that play before the fill moves.
			IsShowing = true;
			AudioService.Instance.UI.PlayUIAudio("RPBarIn", 0.5f);
			yield return new WaitForSeconds(0.8f);
		}
		
		AudioService.Instance.UI.PlayUIAudio("RPBarMove", 0f);
		
		float deltaPos;
		do
		{
			var lastValue = currentLevelSlider.value;
			// Each frame closes 3 × frame time of the gap to currTargetValue, which UpdateValues
			// may change mid-loop; the loop ends once a frame moves the slider by 0.001 or less,
			// and cog speed is 120 times that step.
			currentLevelSlider.value = Mathf.Lerp(currentLevelSlider.value, currTargetValue, Time.smoothDeltaTime * 3f);
			deltaPos = Mathf.Abs(currentLevelSlider.value - lastValue);
			
			var cogSpeed = 120f * deltaPos;
			
			BGCog.rotationsPerSecond.z = cogSpeed;
			
			yield return null;
		}
		while (deltaPos > 0.001f);
		
		BGCog.rotationsPerSecond.z = 0.0f;
		IsSliderMoving = false;
		AudioService.Instance.UI.StopUIAudio("RPBarMove", 0f);
		
		// After a level-up the bar stays shown at full, with the new level number and particles;
		// otherwise it hides 0.6 seconds after settling.
		if(isLevellingUp)
		{
			// Update level ID from stats manager
			if(StatsManager.Instance.CurrentLevel > 0)
			{
				labelPlayerLevel.text = StatsManager.Instance.CurrentLevel.ToString();
			}
			AudioService.Instance.UI.PlayUIAudio("RPBarLevelUp", 0f);
			if(levelUpParticles)
			{
				levelUpParticles.gameObject.SetActive(true);
				levelUpParticles.Play();
			}
		}
		else
		{
			yield return new WaitForSeconds(0.6f);
			IsShowing = false;
			AudioService.Instance.UI.PlayUIAudio("RPBarOut", 0.05f);
		}
	}
	
	private IEnumerator AnimToLevelUpCoroutine(Action showLevelUp) 
	{
		if(tweenToLevelUp)
		{
			tweenToLevelUp.ResetToBeginning();
			tweenToLevelUp.PlayForward();
		}
		
		AudioService.Instance.Music.DuckRoomMusic(4.5f);
		AudioService.Instance.UI.PlayUIAudio("StingerLevelUp", 0f);
		
		// showLevelUp fires 0.08 seconds before the tween ends, and the badge hides 0.08 seconds
		// after that.
		yield return new WaitForSeconds(tweenToLevelUp.Duration - 0.08f);
		
		if(showLevelUp != null)
		{
			showLevelUp();
		}
		
		yield return new WaitForSeconds(0.08f);
		
		if(levelBadge)
		{
			levelBadge.gameObject.SetActive(false);
		}
	}
	
	private IEnumerator AnimFromLevelUpCoroutine()
	{
		if(levelBadge)
		{
			levelBadge.gameObject.SetActive(true);
		}
		
		// The reset runs alongside. After 0.55 seconds, the return tween and a 0.3 second pause,
		// the level-up flag clears and the bar fills from wherever the reset has brought it to the
		// stored fraction.
		StartCoroutine(ResetSliderCoroutine());
		yield return new WaitForSeconds(0.55f);
		
		if(tweenFromLevelUp)
		{
			tweenFromLevelUp.ResetToBeginning();
			tweenFromLevelUp.PlayForward();
			yield return new WaitForSeconds(tweenFromLevelUp.Duration);
		}
		yield return new WaitForSeconds(0.3f);
		
		isLevellingUp = false;
		currTargetValue = currentLevelAsPercentage;
		StartCoroutine(MoveSliderCoroutine());
	}
	
	
	private void UpdateValues(int currRp, bool instantIfNotLevellingUp)
	{
		var levelId = StatsManager.Instance.CurrentLevel;
		// A level that differs from the one last seen counts as a level-up; cachedLevelId is
		// updated only once level data is found.
		var levelUp = cachedLevelId != levelId;
		
		// Get cur/nxt level data for bar range
		CharacterLevelData currData = StatsManager.Instance.GetCachedLevelData(levelId);
		if(currData == null)
		{
			Debug.LogError("RP bar not updated properly, can't find necessary level data");
			return;
		}
		// At level 0 the range starts from a freshly constructed CharacterLevelData's RequiredRP.
		CharacterLevelData prevData = levelId == 0 ? new CharacterLevelData() : StatsManager.Instance.GetCachedLevelData(levelId - 1);
		
		cachedLevelId = levelId;
		
		// Calculate slider value for animation
		var sliderValue = 0.0f;
		currentLevelAsPercentage = 0f;
		if(currData.RequiredRP > 0)
		{
			// The fill is progress within this level's range: previous RequiredRP 100, current 300
			// and 150 RP give 50 / 200 = 0.25. On a level-up the target is 1, and the fraction is
			// kept for AnimFromLevelUpCoroutine.
			var max = currData.RequiredRP - prevData.RequiredRP;
			var curr = currRp - prevData.RequiredRP;
			currentLevelAsPercentage = (float)curr / (float)max;
			sliderValue = levelUp ? 1.0f : currentLevelAsPercentage;
		}
		
		// Instant if not leveling up
		if(!levelUp && instantIfNotLevellingUp)
		{
			currentLevelSlider.value = currentLevelAsPercentage;
		}
		else
		{
			// Coroutines cannot start on an inactive object, so the bar is activated before
			// animating.
			if(!gameObject.activeInHierarchy)
			{
				gameObject.SetActive(true);
			}
			
			// Only set if it's not actively animating a level up
			if(!(IsSliderMoving && isLevellingUp))
			{
				isLevellingUp = levelUp;
				currTargetValue = sliderValue;
			}
			
			// A running MoveSliderCoroutine reads currTargetValue every frame, so only one is
			// started and it follows target changes.
			if(!IsSliderMoving)
			{
				StartCoroutine(MoveSliderCoroutine());
			}
		}
	}
	
	private void OnRPChange(int newAmount)
	{
		// Changes that arrive while the bar is inactive are not applied by this handler.
		if(gameObject.activeInHierarchy)
		{
			UpdateValues(newAmount, false);
		}
	}
	
	public void AnimateToLevelUp(Action showLevelUp)
	{
		StartCoroutine(AnimToLevelUpCoroutine(showLevelUp));
	}
	
	public void AnimateFromlevelUp()
	{
		StartCoroutine(AnimFromLevelUpCoroutine());
	}
}
