/*
 * Runs the overworld spinner. Show(data, onHide) resets the spinner and builds one wedge per wedge
 * entry with non-zero width, then starts it running. While it is running, Update turns the hand
 * and refreshes the wedges. On a click or touch, Update finds the wedge under the hand, passes it
 * to the outcome listener and starts the stop coroutine. The coroutine halts the spinner, tells
 * each wedge it finished, waits 0.65 seconds, hides and calls onHide with the wedge's action type.
 * The private Show(bool) switches glow, sparks, smoke, panel visibility, spin audio and isRunning
 * together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
	public class OverworldSpinnerController : MonoBehaviour
	{
		#region Variables
		[SerializeField]
		private GameObject parentObj;
		[SerializeField]
		private UITweener tweener;
		[SerializeField]
		private GameObject blocker;
		[SerializeField]
		private WedgeController wedgePrefab;
		[SerializeField]
		private GameObject wedgeEdge;
		[SerializeField]
		private HandController handController;
		[SerializeField]
		private OverworldUISpinnerOutcomeListener spinnerListener;
		[SerializeField]
		private TweenAlpha MainSpinnerPanelAlphaTween;
		[SerializeField]
		public GameObject SmokeParticleSystem;
		public Transform SmokeParticleSystemPosition1;
		public Transform SmokeParticleSystemPosition2;
		
		private CreateSparkEffect[] sparks;
		private GameObject smokeSystemOne;
		private GameObject smokeSystemTwo;

		/// <summary>
		/// Set once the two smoke objects have been instantiated, so they are created only on the
		/// first StartSmoke call.
		/// </summary>
		private bool particleSystemGenerated;
		

		const string spinSound = "BattleSpinnerSpin";
		const float stopSpinDelayTime = 0.1f;

		const string inSound = "BattleSpinnerIn";
		#endregion Variables

		#region Fields
		public List<ParticleSystem> BackgroundGlow;
		private SpinnerData data;
		private bool isRunning = false;
		private Action<string> onHide;
		private float currentSpeed = 0f;
		private List<WedgeController> wedges;
		/// <summary>
		/// This list runs parallel to wedges: entry i is the index into data.Wedges for wedges[i].
		/// Entries with no width get no wedge, so for data [A 0–90, B 90–90, C 90–360] wedges holds
		/// two items and the indices are [0, 2].
		/// </summary>
		private List<int> wedgeDataIndices = new List<int>();
		private float currentWedgeAngle = 0f;
		private string lastActionType;
		#endregion Fields

		#region Unity Methods
		// Initialization & Reset
		void Awake()
		{
			// Without an assigned parent, this object itself is shown and hidden.
			if (parentObj == null)
				parentObj = gameObject;

			wedges = new List<WedgeController>();
			sparks = GetComponentsInChildren<CreateSparkEffect>();

			// wedges and sparks must be assigned before this, because Reset hides the spinner,
			// which iterates the sparks, and clears the wedges.
			Reset();
		}
		// Check Components
		bool CheckComponents()
		{
			if (wedgePrefab && handController)
				return true;

			Debug.LogError("[BATTLE.SPINNER] Spinner won't work because wedge prefab and/or hand controller are not set in inspector");
			return false;
		}

		// Actions to Take Based On isRunning...
		void Update()
		{
			if(!isRunning)
            {
				return;
            }

			// The edge object is visible only in Normal wedge mode.
			wedgeEdge.SetActive(data.WedgeMode == SpinnerData.WedgeModeType.Normal);
			handController.UpdateHand(currentSpeed, data.HandMode);

			for (int i = 0; i < wedges.Count; i++)
			{
				WedgeController wedgeController = wedges[i];

				if (wedgeController == null) 
					continue;
				// Uses the index map so each controller reads its own data entry even when earlier
				// entries were skipped.
				SpinnerWedgeData wedgeData = data.GetWedge(wedgeDataIndices[i]);

				wedgeController.UpdateWedge(wedgeData.StartAngle, wedgeData.EndAngle, data.WedgeMode);
			}

			// This is true on the frame the mouse button goes down, or on any frame where at least
			// one touch is present.
			bool clickOccurred = Input.GetMouseButtonDown(0) || Input.touches.Length >= 1;
			if (!clickOccurred)
			{
				return;
			}
			for (int i = 0; i < wedges.Count; i++)
			{
				WedgeController wedgeController = wedges[i];

				if (wedgeController == null)
					continue;

				// The first wedge containing the hand angle wins. If no wedge contains it, the
				// click is ignored and spinning continues.
				if (wedgeController.IsInWedge(handController.CurrentAngle))
				{
					spinnerListener.ShowOutcome(wedgeController);
					// The coroutine clears isRunning before its first yield, so Update stops
					// handling clicks from the next frame.
					StartCoroutine(StopAndHideCoroutine(wedgeController.ActionType));
					return;
				}
			}
		}
		#endregion Unity Methods

		#region Public Methods
		// Show Spinner - Set up wedges. etc.
		public void Show(SpinnerData data, Action<string> onHide)
		{
			// Reset destroys wedges from any earlier Show. With null data the spinner stays hidden
			// and the new onHide is not stored.
			Reset();

			if (data == null)
				return;

			this.data = data;
			this.onHide = onHide;
			currentSpeed = data.Speed;

			if (data.Wedges != null)
			{
				int dataIndex = 0;
				foreach (SpinnerWedgeData wedgeData in data.Wedges)
				{
					// AddWedge may skip an entry, so an index is recorded only when the wedge
					// count actually grew.
					int countBefore = wedges.Count;
					AddWedge(wedgeData);
					if (wedges.Count > countBefore)
						wedgeDataIndices.Add(dataIndex);
					dataIndex++;
				}
			}

			Show(true);
		}

		// Hide
		public void Hide()
		{
			Show(false);
		}
		#endregion Public Methods
		#region Private Methods
		// Reset
		/// <summary>
		/// Reset the spinner
		/// </summary>
		private void Reset()
		{
			Show(false);
			ClearWedges();

			if (handController)
			{
				handController.ResetRotation();
			}
			StartSmoke(false);
			// Leaves the main panel fade at its start and disabled until it is played again.
			MainSpinnerPanelAlphaTween.ResetToBeginning();
			MainSpinnerPanelAlphaTween.enabled = false;
		}

		
		private void StartSmoke(bool start)
        {
			// This first runs from Reset during Awake, so the smoke objects exist before any Show.
			if (!particleSystemGenerated)
			{
				smokeSystemOne = Instantiate(SmokeParticleSystem);

				smokeSystemOne.transform.position = SmokeParticleSystemPosition1.transform.position;
				smokeSystemOne.transform.rotation = SmokeParticleSystemPosition1.rotation;
				// Parenting to the marker transforms makes the smoke follow those positions.
				smokeSystemOne.transform.parent = SmokeParticleSystemPosition1.transform;

				smokeSystemTwo = Instantiate(SmokeParticleSystem);

				smokeSystemTwo.transform.position = SmokeParticleSystemPosition2.transform.position;
				smokeSystemTwo.transform.rotation = SmokeParticleSystemPosition2.rotation;
				smokeSystemTwo.transform.parent = SmokeParticleSystemPosition2.transform;

				particleSystemGenerated = true;
			}

			if (smokeSystemOne != null && smokeSystemTwo != null)
            {
				if (start)
				{
					ParticleSystem[] particles = smokeSystemOne.GetComponents<ParticleSystem>(); 

					for (int i = 0; i < particles.Length; i++)
                    {
						particles[i].Play();
						particles[i].enableEmission = true;
                    }

					ParticleSystem[] particles2 = smokeSystemTwo.GetComponents<ParticleSystem>();

					for (int i = 0; i < particles2.Length; i++)
					{
						particles2[i].Play();
						particles2[i].enableEmission = true;
					}
				}
				else
				{
					ParticleSystem[] particles = smokeSystemOne.GetComponents<ParticleSystem>();

					for (int i = 0; i < particles.Length; i++)
					{
						particles[i].Stop();
						particles[i].enableEmission = false;
					}

					ParticleSystem[] particles2 = smokeSystemTwo.GetComponents<ParticleSystem>();

					for (int i = 0; i < particles2.Length; i++)
					{
						particles2[i].Stop();
						particles2[i].enableEmission = false;
					}
				}

			}
		}



		// Show
		private void Show(bool show)
		{
			foreach(ParticleSystem glow in BackgroundGlow)
            {
				if(show)
					glow.Play();
				else
					glow.Stop();
            }

			for (int i = 0; i < sparks.Length; i++)
			{
				sparks[i].gameObject.SetActive(show);
			}
			StartSmoke(show);

			// When a tweener is present, showing plays it forward and hiding plays it in reverse,
			// and the blocker follows the same state. Otherwise the parent object is simply
			// toggled.
			if (tweener != null)
			{
				if (show)
					tweener.PlayForward();
				else
					tweener.PlayReverse();

				if (blocker != null)
				{
					blocker.SetActive(show);
				}
			}
			else if (parentObj != null)
			{
				parentObj.SetActive(show);
			}
			if (show)
			{
				AudioService.Instance.UI.PlayUIAudio(spinSound);
				AudioService.Instance.UI.PlayUIAudio(inSound);
			}
			else
			{
				AudioService.Instance.UI.StopUIAudio(spinSound);
			}
			// Setting this last means Update only runs the spinner after every visual has been
			// switched on.
			isRunning = show;
		}

		// Clear wedges
		private void ClearWedges()
		{
			foreach (WedgeController wedge in wedges)
			{
				Destroy(wedge.gameObject);
			}

			wedges.Clear();
			// The index list is cleared together with wedges to keep the two lists parallel.
			wedgeDataIndices.Clear();
		}

		// Add wedges
		private void AddWedge(SpinnerWedgeData w)
		{
			if (!wedgePrefab)
				return;

			WedgeController wedge = Instantiate(wedgePrefab);

			if (!wedge)
				return;
			
			// A wedge whose start and end angles are approximately equal is not parented,
			// initialised or added to wedges.
			if (Mathf.Approximately(w.StartAngle, w.EndAngle))
				return;

			// Parenting under the tweener makes the wedges move and fade with the tweened panel.
			wedge.transform.parent = tweener != null ? tweener.transform : parentObj.transform;
			wedge.transform.Reset();

			wedge.Initialise(w.ActionType, w.Name, w.Color); 
			// A new wedge starts in Normal mode; Update applies the data's wedge mode afterwards.
			wedge.UpdateWedge(w.StartAngle, w.EndAngle, SpinnerData.WedgeModeType.Normal);

			wedges.Add(wedge);
		}

		// Fade out the background spinner /wedges
		private void FadeOutSprites()
		{
            MainSpinnerPanelAlphaTween.PlayForward();
			foreach (ParticleSystem glow in BackgroundGlow)
			{
				glow.gameObject.SetActive(false);
			}
			foreach (WedgeController wedgeController in wedges)
			{
				wedgeController.FadeOutWedge(true);
			}
		}
		IEnumerator StopAndHideCoroutine(string actionType)
		{
			isRunning = false;
			// The spin sound is stopped with a short delay rather than cut off at once.
			AudioService.Instance.UI.StopUIAudio(spinSound, stopSpinDelayTime);

			for (int i = 0; i < wedges.Count; i++)
			{
				wedges[i].OnFinishedSpinning();
			}

			// The wait gives the outcome display and the wedge finish effects time to play before
			// the spinner hides.
			yield return new WaitForSeconds(0.65f);

			Show(false);
			onHide(actionType); //< notify the delegate that the spinner has finished running
		}
		#endregion Private Methods
	}
}
