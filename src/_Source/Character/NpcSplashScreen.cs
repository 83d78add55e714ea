using UnityEngine;

// The NPC intro splash on a character's animator (ActionNpcSplashScreen): pauses the other animators,
// shows the NPC's name and tagline on the splash panel, and lets everything go on when the panel closes.
public class NpcSplashScreen : MonoBehaviour
{
	[System.Serializable]
	public class TextPlacement
	{
		public string text;
		public NGUIText.Alignment alignment;
	}

	public bool doSplash;
	public UINpcSplashPanel Panel { get; private set; }

	private TextPlacement npcName, npcTagline;
	private GameObject backgroundPlane;
	private Animator[] pausedAnimators = new Animator[0];
	private SepiaToneEffect sepiaTone;
	private string soundEffect;

	public void Setup(TextPlacement name, TextPlacement tagline, GameObject background, Animator[] extraNpcAnims,
		Animator[] extraAnimators, SepiaToneEffect sepia, string sound)
	{
		npcName = name;
		npcTagline = tagline;
		backgroundPlane = background;
		pausedAnimators = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(extraNpcAnims ?? new Animator[0], extraAnimators ?? new Animator[0]));
		sepiaTone = sepia;
		soundEffect = sound;
	}

	// Called by the action, or by the intro animation when it reaches its pose.
	public void ShowSplashScreen()
	{
		if (!doSplash || Panel != null)
			return;

		SetPaused(true);
		if (!string.IsNullOrEmpty(soundEffect))
			AudioService.Instance.SFX.PlaySound(soundEffect, transform, 1f, 0, true);

		Panel = UIGamePanelManager.Instance.Show<UINpcSplashPanel>();
		Panel.SetTexts(npcName, npcTagline);
		Panel.OnHide = OnSplashHidden;
	}

	private void OnSplashHidden()
	{
		SetPaused(false);
		Panel = null;
		doSplash = false;
	}

	private void SetPaused(bool paused)
	{
		if (backgroundPlane) backgroundPlane.SetActive(paused);
		if (sepiaTone) sepiaTone.enabled = paused;
		foreach (var animator in pausedAnimators)
			if (animator) animator.speed = paused ? 0f : 1f;
	}
}
