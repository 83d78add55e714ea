using UnityEngine;

namespace Battle
{
	public class BattleUISpinnerOutcomeListener : MonoBehaviour
	{
		public UILabel OutcomeLabel;										// reference to _LabelTextMesh_
		public ParticleSystem particles;                                    // reference to fireworks or fire cracker type particle
		public TweenAlpha alphaTween;                                       // reference to Tween Alpha which is used to control FadeIn, FadeOut of _BattleUIIgnerOutcome
		public Transform tweenDestination;                                  // reference to tween destination which is child of _BattleUIBattleSpinnerOutcome
		public TweenPosition labelTween;                                    // reference to the Tween Position attached to this prefab
		public Spin spin;                                                   // reference to Spin script
		public Color32 HitTop = new Color32(0xF9, 0x8A, 0x00, 0xFF);        // color instance for the top color of text gradient
		public Color32 HitBottom = new Color32(0xEE, 0x96, 0x28, 0xFF);     // color instance for the bottom color of text gradient
		public Color32 CritTop = new Color32(0xC0, 0x87, 0xF1, 0xFF);       // color instance for the top color of text gradient
		public Color32 CritBottom = new Color32(0xA8, 0x56, 0xEE, 0xFF);    // color instance for the bottom color of text gradient
		public Color32 MissTop = new Color32(0xF2, 0x4A, 0x4A, 0xFF);       // color instance for the top color of text gradient
		public Color32 MissBottom = new Color32(0x52, 0x41, 0x41, 0xFF);    // color instance for the bottom color of text gradient
		public Transform BattleUI;                                          // reference to _BattleUI_ GameObject
		public Transform BattleResultantSpawn;                                         // reference to _BattleResultantUI_ GameObject

		private const string hitSound = "BattleSpinnerHit";
		private const string missSound = "BattleSpinnerMiss";
		private const string critSound = "BattleSpinnerCrit";

		private void Start()
		{
			// Puts the outcome particles on the "Foreground" sorting layer.
			particles.GetComponent<Renderer>().sortingLayerName = "Foreground";
			// Detach runs each time the label's position tween finishes. It is registered once
			// here, so it fires for every later outcome too.
			EventDelegate.Add(labelTween.onFinished, Detach);
		}

		/// <summary>
		/// Calbacks for the WedgeControllers' Outcome. 
		/// This method moves resultant label under gameObject hierarchy in HUD, 
		/// plays Tween Position, fires the particles and plays TweenAlpha to fade in/out.
		/// 
		/// _THIS METHOD CALLED IN SpinnerContoller.InitialiseWedges()_
		/// </summary>
		/// <param name="w">The WedgeController , outcome of which is being passed</param>
		public void ShowOutcome(WedgeController w)
		{
			// false parents the label under BattleResultantSpawn while it animates. Detach later
			// passes true, which moves it under BattleUI.
			DetachGameObjectFromParent(false);
			// Both tweens are rewound so that a second outcome replays from the start instead of
			// from where the last one stopped.
			alphaTween.ResetToBeginning();
			labelTween.ResetToBeginning();
			OutcomeLabel.gameObject.SetActive(true);
			OutcomeLabel.transform.localScale = Vector3.one;

			if (!spin.enabled)
			{
				spin.enabled = true;
			}
			// This must run before PlayForward so that from and to use this object's current
			// position.
			SetupTween();
			labelTween.PlayForward();
			// An ActionType other than N, M or S leaves the previous text and colours and plays no
			// sound. The particles and the fade below still run.
			switch (w.ActionType)
			{
				case "N":
					particles.startColor = HitTop;
					OutcomeLabel.text = "HIT";
					OutcomeLabel.gradientTop = HitTop;
					OutcomeLabel.gradientBottom = HitBottom;
					PlayBattleUISpinnerOutcomeSound(hitSound);
					break;
				case "M":
					particles.startColor = MissTop;
					OutcomeLabel.text = "MISS";
					OutcomeLabel.gradientTop = MissTop;
					OutcomeLabel.gradientBottom = MissBottom;
					PlayBattleUISpinnerOutcomeSound(missSound);
					break;
				case "S":
					particles.startColor = CritTop;
					OutcomeLabel.gradientTop = CritTop;
					OutcomeLabel.gradientBottom = CritBottom;
					OutcomeLabel.text = "SPECIAL";
					PlayBattleUISpinnerOutcomeSound(critSound);
					break;
			}
			particles.Clear();
			particles.Play();
			alphaTween.PlayForward();
		}

		/// <summary>
		/// This method detaches hte _resultant label from the _BattleUI_ hierarchy 
		/// and moves them to part of _BattleResultantUI_ hierarchy as callback on TweenPosition event on finished
		/// 
		/// ATTACHED IN START METHOD
		/// attachment of the is Callback @ EventDelegate.Add(labelTween.onFinished, Detach); which belongs to _BattleUISpinnerOutcome_ Prefab
		/// </summary>
		public void Detach()
		{
			DetachGameObjectFromParent();
		}

		/// <summary>
		/// This method is handling the game object hierarchy to keep the resultant label isolated 
		/// from the _BattleUI_ and _BattleResultantUI_. Once detaches from _BattleUI_, it gets 
		/// moved to _BattleResultantUI_
		/// </summary>
		/// <param name="detach">detach if set tp true, otherwise attachment is handled carefully</param>
		private void DetachGameObjectFromParent(bool detach = true)
		{
			// true moves the label under BattleUI and false under BattleResultantSpawn. Only the
			// true path forces it active; ShowOutcome activates it itself.
			OutcomeLabel.transform.parent = (detach) ? BattleUI : BattleResultantSpawn;

			if (detach)
			{
				OutcomeLabel.gameObject.SetActive(true);
			}
  
		}

		/// <summary>
		/// This method sets the TweenPosition for the label to a position 130 units right to the _parent_
		/// </summary>
		private void SetupTween()
		{
			Vector3 finalPosition = this.transform.position;
			// The offset is 130 world units on x, since transform.position is in world space.
			finalPosition.x = finalPosition.x + 130;

			labelTween.from = this.transform.position;
			labelTween.to = finalPosition;
		}

		/// <summary>
		/// This method is set to keep the rotation of label opposite to parent in x and z axis
		/// </summary>
		private void LateUpdate()
		{
			if (OutcomeLabel.gameObject.activeSelf)
			{
				var eulerAngles = OutcomeLabel.gameObject.transform.rotation.eulerAngles;
				// This keeps only the yaw and zeroes x and z every frame. Running in LateUpdate
				// means it overrides any rotation set during Update.
				OutcomeLabel.transform.rotation = Quaternion.Euler(0, eulerAngles.y, 0);
			}
		}

		/// <summary>
		/// Plays the passed Sound on UI Audio Channel
		/// </summary>
		/// <param name="soundName">Sound name</param>
		private void PlayBattleUISpinnerOutcomeSound(string soundName)
		{
			AudioService.Instance.UI.PlayUIAudio(soundName);
		}
	}
}
