/*
 * Runs the battle spinner, a wheel of wedges with a moving hand that the player stops by tapping.
 * Show(data, onHide) resets the spinner, builds one WedgeController per data wedge, and turns on
 * the glow, sparks, smoke, tween and sounds. Update then moves the hand, re-lays the wedges from
 * the data and, on a click or touch, finds the wedge under the hand. StopAndHideCoroutine halts,
 * waits, hides and passes that wedge's action type to onHide. The wedges list stays index-aligned
 * with the data's wedges, and isRunning gates all per-frame work.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Angles and display data for one wedge; the constructor writes the start and end angles to
    /// the debug log each time one is built.
    /// </summary>
    public struct SpinnerWedgeData
    {
        public readonly string ActionType;

        public readonly string Name;

        public readonly float StartAngle;

        public readonly float EndAngle;

        public readonly float Ratio;

        public readonly Color32 Color;

        public SpinnerWedgeData(string actionType, string name, float startAngle, float endAngle, float ratio, Color32 color)
        {
            this.ActionType = actionType;
            this.Name = name;
            this.StartAngle = startAngle;
            this.EndAngle = endAngle;
            this.Ratio = ratio;
            this.Color = color;

            Debug.Log(@"Constructing wedge ; " + startAngle + @" " + endAngle);
        }
    }

    public class SpinnerController : MonoBehaviour
    {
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
        private BattleUISpinnerOutcomeListener spinnerListener;

        [SerializeField]
        private TweenAlpha MainSpinnerPanelAlphaTween;

        [SerializeField]
        public GameObject SmokeParticleSystem;
        public Transform SmokeParticleSystemPosition1;
        public Transform SmokeParticleSystemPosition2;

        /// <summary>
        /// Collected once in Awake from child objects, then shown or hidden along with the spinner.
        /// </summary>
        private CreateSparkEffect[] sparks;

        private GameObject smokeSystemOne;
        private GameObject smokeSystemTwo;
        /// <summary>
        /// Set once the two smoke copies exist, so StartSmoke instantiates them only on its first
        /// call.
        /// </summary>
        private bool particleSystemGenerated;

        public List<ParticleSystem> BackgroundGlow;

        private SpinnerData data;

        private bool isRunning;

        private System.Action<string> onHide;

        /// <summary>
        /// Copied from the data's Speed when shown and passed to the hand every frame.
        /// </summary>
        private float currentSpeed;

        /// <summary>
        /// Holds null entries for zero-width wedges, so entry i always matches data wedge i.
        /// </summary>
        private List<WedgeController> wedges;

        private float currentWedgeAngle;

        private string lastActionType;

        private const string spinSound = "BattleSpinnerSpin";

        private const float stopSpinDelayTime = 0.1f;

        private const string inSound = "BattleSpinnerIn";

        /// <summary>
        /// wedges and sparks must be assigned before Reset runs, because Reset clears the wedges
        /// and hides the spinner, which touches both.
        /// </summary>
        private void Awake()
        {
            // Want wedge prefab parent to be a child of spinner parent i.e the content.
            if (!parentObj)
            {
                parentObj = this.gameObject;
            }
            wedges = new List<WedgeController>();
            sparks = GetComponentsInChildren<CreateSparkEffect>();
            Reset();
        }

        /// <summary>
        /// Returns true only when both the wedge prefab and the hand controller are assigned;
        /// otherwise it logs an error.
        /// </summary>
        private bool CheckComponents()
        {
            if (wedgePrefab && handController)
            {
                return true;
            }
            Debug.LogError(@"[BATTLE.SPINNER] Spinner won't work because wedge prefab and/or hand controller are not set in inspector");
            return false;
        }

        private void Update()
        {
            if (!isRunning)
            {
                return;
            }

            // The edge object is visible only in the Normal wedge mode.
            wedgeEdge.SetActive(data.WedgeMode == SpinnerData.WedgeModeType.Normal);

            // Update the hand first.
            handController.UpdateHand(currentSpeed, this.data.HandMode);

            // Update wedge angles in UI.
            for (int i = 0; i < this.wedges.Count; i++)
            {
                WedgeController wedgeController = this.wedges[i];
                if (wedgeController == null)
                {
                    // May have wedges that aren't enabled or active. Ignore.
                    continue;
                }
                // Wedge angles are re-read every frame, so the data can change them while the
                // spinner runs.
                SpinnerWedgeData wedgeData = this.data.GetWedge(i);
                wedgeController.UpdateWedge(wedgeData.StartAngle, wedgeData.EndAngle, this.data.WedgeMode);
            }

            // Check if we have got an input press. Only way to bring back a spinner at the moment.
            if (!UnityEngine.Input.GetMouseButtonDown(0) && UnityEngine.Input.touches.Length < 1)
            {
                return;
            }

            for (int i = 0; i < this.wedges.Count; i++)
            {
                WedgeController wedgeController = this.wedges[i];
                if (wedgeController == null)
                {
                    // May have wedges that aren't enabled or active. Ignore.
                    continue;
                }
                // The hand moves before this test, so the hit uses this frame's angle, and the
                // first wedge containing it wins.
                if (wedgeController.IsInWedge(this.handController.CurrentAngle))
                {
                    spinnerListener.ShowOutcome(wedgeController);
                    StartCoroutine(StopAndHideCoroutine(wedgeController.ActionType));
                    break; // Need break as stop and hide is a coroutine.
                }
            }
        }

        /// <summary>
        /// Reset runs first so wedges left from a previous spin are destroyed. Null data leaves the
        /// spinner hidden, and data with no wedges still shows an empty wheel. onHide must not be
        /// null, because the stop coroutine calls it directly.
        /// </summary>
        public void Show(SpinnerData data, System.Action<string> onHide)
        {
            Reset();
            if (data == null)
            {
                return;
            }
            this.data = data;
            this.onHide = onHide;
            this.currentSpeed = data.Speed;
            if (data.Wedges != null)
            {
                foreach (SpinnerWedgeData w in data.Wedges)
                {
                    AddWedge(w);
                }
            }
            Show(true);
        }

        /// <summary>
        /// Hides without clearing the wedges or calling onHide.
        /// </summary>
        public void Hide()
        {
            Show(false);
        }

        /// <summary>
        /// Besides hiding and clearing, this puts the hand at a random angle and rewinds and
        /// disables the panel alpha tween, so the tween stays at its start until played again.
        /// </summary>
        private void Reset()
        {
            // Hide
            Show(false);
            ClearWedges();
            if (handController)
            {
                handController.ResetRotation();
            }
            StartSmoke(false);
            this.MainSpinnerPanelAlphaTween.ResetToBeginning();
            this.MainSpinnerPanelAlphaTween.enabled = false;
        }

        /// <summary>
        /// The first call creates one copy of the smoke prefab at each anchor, parented to it.
        /// Every call then plays or stops each ParticleSystem on the root of both copies.
        /// </summary>
        private void StartSmoke(bool start)
        {

            if (!particleSystemGenerated)
            {
                smokeSystemOne = Instantiate(SmokeParticleSystem);
                smokeSystemOne.transform.position = SmokeParticleSystemPosition1.transform.position;
                smokeSystemOne.transform.rotation = SmokeParticleSystemPosition1.rotation;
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
                    foreach (var a in smokeSystemOne.GetComponents<ParticleSystem>())
                    {
                        a.Play();
                        a.enableEmission = true;
                    }

                    foreach (var a in smokeSystemTwo.GetComponents<ParticleSystem>())
                    {
                        a.Play();
                        a.enableEmission = true;
                    }
                }
                else
                {
                    foreach (var a in smokeSystemOne.GetComponents<ParticleSystem>())
                    {
                        a.Stop();
                        a.enableEmission = false;
                    }
                    foreach (var a in smokeSystemTwo.GetComponents<ParticleSystem>())
                    {
                        a.Stop();
                        a.enableEmission = false;
                    }
                }
            }


        }

        /// <summary>
        /// With a tweener, the panel tweens in or out and the blocker is toggled; without one,
        /// parentObj is activated or deactivated instead. Showing starts the spin and intro sounds,
        /// hiding stops only the spin sound, and isRunning is set last to match.
        /// </summary>
        private void Show(bool show)
        {
            foreach (ParticleSystem ps in BackgroundGlow)
            {
                if (show)
                {

                    ps.Play();
                }
                else
                {
                    ps.Stop();
                }
            }

            for (int i = 0; i < sparks.Length; i++)
            {
                sparks[i].gameObject.SetActive(show);
            }

            StartSmoke(show);
            if (tweener != null)
            {
                if (show)
                {
                    tweener.PlayForward();
                }
                else
                {
                    tweener.PlayReverse();
                }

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
                AudioService.Instance.UI.PlayUIAudio(spinSound, 0f);
                AudioService.Instance.UI.PlayUIAudio(inSound, 0f);
            }
            else
            {
                AudioService.Instance.UI.StopUIAudio(spinSound, 0f);
            }


            isRunning = show;


        }

        /// <summary>
        /// Destroys every live wedge object and empties the list, placeholders included.
        /// </summary>
        private void ClearWedges()
        {
            foreach (WedgeController wedge in wedges)
            {
                if (wedge != null)
                {
                    Destroy(wedge.gameObject);
                }
            }
            wedges.Clear();
        }

        /// <summary>
        /// Wedges are parented under the tweener when there is one, otherwise under parentObj, and
        /// laid out once in Normal mode; Update then applies the data's wedge mode.
        /// </summary>
        private void AddWedge(SpinnerWedgeData w)
        {
            if (!wedgePrefab)
            {
                return;
            }

            WedgeController wedge = Instantiate(wedgePrefab);
            if (!wedge)
            {
                return;
            }

            // Start and end angles that Mathf.Approximately treats as equal leave the wedge with
            // no width.
            if (Mathf.Approximately(w.StartAngle, w.EndAngle))
            {
                // Keep a null placeholder so wedge indices stay aligned with data indices.
                Destroy(wedge.gameObject);
                wedges.Add(null);
                return;
            }

            wedge.transform.parent = tweener != null ? tweener.transform : parentObj.transform;
            wedge.transform.Reset();
            wedge.Initialise(w.ActionType, w.Name, w.Color);
            wedge.UpdateWedge(w.StartAngle, w.EndAngle, SpinnerData.WedgeModeType.Normal);
            wedges.Add(wedge);
        }

        /// <summary>
        /// Plays the panel alpha tween forward, turns off the glow objects and fades each live
        /// wedge.
        /// </summary>
        void FadeOutSprites()
        {
            this.MainSpinnerPanelAlphaTween.PlayForward();

            foreach (ParticleSystem ps in BackgroundGlow)
            {
                ps.gameObject.SetActive(false);
            }

            foreach (WedgeController wc in this.wedges)
            {
                if (wc != null)
                {
                    wc.FadeOutWedge(true);
                }
            }
        }

        /// <summary>
        /// Clearing isRunning first stops the hand and blocks further taps during the wait. The
        /// spin sound stops after a 0.1 s delay and each wedge is told that spinning has ended.
        /// After 0.65 s the spinner hides and onHide receives the action type.
        /// </summary>
        private IEnumerator StopAndHideCoroutine(string actionType)
        {
            isRunning = false;

            AudioService.Instance.UI.StopUIAudio(spinSound, stopSpinDelayTime);

            for (int i = 0; i < wedges.Count; ++i)
            {
                if (wedges[i] != null)
                {
                    wedges[i].OnFinishedSpinning();
                }
            }
            yield return new WaitForSeconds(0.65f);
            Show(false);
            this.onHide(actionType);
        }
    }
}
