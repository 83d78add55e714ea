/*
 * Cutscene NPC action that shows an intro splash through the NpcSplashScreen component on the
 * NPC's character model. PreAction dismisses dialogue bubbles, turns chat off, collects the
 * Animators of extra NPCs to pause and applies the chosen alignments. DoActionImpl hands all of
 * this to the splash and then either fires an animation trigger or shows the splash straight away.
 * IsFinished turns chat back on once the splash has cleared doSplash and has no panel.
 */
using CinemaDirector;
using InteractionSystem;
using UnityEngine;

[CutsceneItem("NPC", "IntroSplashScreen", CutsceneItemGenre.ActionClip)]
public class ActionNpcSplashScreen : ActionNpcBase
{
	public NpcSplashScreen.TextPlacement npcName;
	public NGUIText.Alignment nameAlignment;
	public NpcSplashScreen.TextPlacement npcTagline;
	public NGUIText.Alignment taglineAlignment;
	public string animationTrigger = "";
	public string[] extraNpcsToPause;
	public Animator[] extraAnimatorsToPause;
	public GameObject backgroundPlane;
	public SepiaToneEffect sepiaTone;

	public string soundEffect = "MUS_CharacterStinger";

	private Animator[] extraNpcAnims;

	private NpcSplashScreen splash;

	/// <summary>
	/// Adds the stinger sound to the effects pool at start, so it is loaded before the splash plays
	/// it.
	/// </summary>
	void Start()
	{
		if (Application.isPlaying && !string.IsNullOrEmpty(soundEffect))
		{
			AudioService.Instance.SFX.AddListToSoundEffectsPool(new System.Collections.Generic.List<string>(){soundEffect}, Requests.RequestType.SoundEffectBundleDefault);
		}

	}

	protected override void PreAction ()
	{
		base.PreAction();

		UIGamePanelManager.Instance.DismissAllDialogueBubbles();
		GameCore.Instance.ChatEnabled = false;

		// Matches extraNpcsToPause by index; a name with no prop leaves a null entry.
		extraNpcAnims = new Animator[extraNpcsToPause.Length];
		for(int i = 0; i < extraNpcsToPause.Length; ++i)
		{
			var prop = ExplorableRoomLogic.instance.FindProp(extraNpcsToPause[i]);
			if(prop != null)
			{
				var p = prop.gameObject.GetComponent<AIPlayer>();

				extraNpcAnims[i] = p.GetComponentInChildren<Animator>();
			}
		}

		npcName.alignment = nameAlignment;
		npcTagline.alignment = taglineAlignment;
	}

	protected override void DoActionImpl (InteractionContext context)
	{
		splash = npc.avatar.characterAnim.GetComponent<NpcSplashScreen>();
		// Set before Setup; IsFinished waits until the splash clears this flag again.
		splash.doSplash = true;

		splash.Setup(npcName, npcTagline,
			backgroundPlane,
			extraNpcAnims,
			extraAnimatorsToPause,
			sepiaTone,
			soundEffect);


		// Uses either the trigger or ShowSplashScreen, never both.
		if (!string.IsNullOrEmpty(animationTrigger))
		{
			npc.avatar.PlayAnimation(animationTrigger);
		}
		else
		{
			splash.ShowSplashScreen();
		}
	}

	public override bool IsFinished
	{
		get {
			if ((splash != null && !splash.doSplash && splash.Panel == null)) {
				// Chat is turned back on inside the getter, on the first poll that sees the splash
				// done.
				GameCore.Instance.ChatEnabled = true;
				return true;
			}
			else
				return false;
		}
	}


	public override string ValidityErrors
	{
		get
		{
			string errors = "";
			errors += base.ValidityErrors;


			// Apart from the NPC key, only the background plane is checked.
			if(backgroundPlane == null)
				errors += "\n[Background Plane] is not assigned.";

			return errors;
		}
	}
}
