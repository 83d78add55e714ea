/*
 * Presents the result of a spinner stop. ShowOutcome takes the chosen wedge, parents the outcome
 * label under the spawn transform and resets its tweens. It then colours the label and particle
 * burst by the wedge's action type, plays a matching UI sound and raises one of two static events.
 * Start hooks Detach to the end of the label's position tween, so once the label has slid sideways
 * it is reparented under BattleUI. While the label is active, LateUpdate keeps only its yaw.
 */
using System;
using UnityEngine;

namespace Battle
{
    public class OverworldUISpinnerOutcomeListener : MonoBehaviour
    {
        public UILabel OutcomeLabel;
        public ParticleSystem particles;
        public TweenAlpha alphaTween;
        public Transform tweenDestination;
        public TweenPosition labelTween;
        public Spin spin;

        public Transform BattleUI;
        public Transform BattleResultantSpawn;

        /// <summary>
        /// Each Top colour also becomes the particle start colour for that outcome.
        /// </summary>
        public Color32 HitTop = new Color32(249, 138, 0, 255);
        public Color32 HitBottom = new Color32(238, 150, 40, 255);

        public Color32 CritTop = new Color32(192, 135, 241, 255);
        public Color32 CritBottom = new Color32(168, 86, 238, 255);

        public Color32 MissTop = new Color32(242, 74, 74, 255);
        public Color32 MissBottom = new Color32(82, 65, 65, 255);

        private const string hitSound = "BattleSpinnerHit";
        private const string missSound = "BattleSpinnerMiss";
        private const string critSound = "BattleSpinnerCrit";

        /// <summary>
        /// These events are static, so a subscriber hears outcomes from every listener instance.
        /// Both "N" and "S" raise the hit event.
        /// </summary>
        public static event EventHandler<EventArgs> SpinnerResultSelectedHit;
        public static event EventHandler<EventArgs> SpinnerResultSelectedMiss;


        void Start()
        {
            particles.GetComponent<Renderer>().sortingLayerName = "Foreground";
            // Ties the reparenting to the tween's finish, so the label leaves the spawn transform
            // only after it has moved.
            EventDelegate.Add(labelTween.onFinished, Detach);
        }

        public void ShowOutcome(WedgeController w)
        {
            // Passing false parents the label under BattleResultantSpawn for the duration of the
            // tween.
            DetachGameObjectFromParent(false);
            alphaTween.ResetToBeginning();
            labelTween.ResetToBeginning();
            OutcomeLabel.gameObject.SetActive(true);
            // Restores the scale in case a previous outcome left it changed.
            OutcomeLabel.transform.localScale = Vector3.one;

            if (!spin.enabled)
            {
                spin.enabled = true;
            }

            SetupTween();
            labelTween.PlayForward();

            // An action type other than N, M or S matches no case, so the label keeps its previous
            // text and colours and no sound plays. The particles and alpha tween still run, and no
            // event is raised.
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

            // Clearing first restarts the burst from empty instead of adding to particles left
            // from a previous outcome.
            particles.Clear();
            particles.Play();
            alphaTween.PlayForward();
            if (w.ActionType.Equals("N") || w.ActionType.Equals("S"))
            {
                OnHitResultSelected(EventArgs.Empty);
            }

            if (w.ActionType.Equals("M"))
            {
                OnMissResultSelected(EventArgs.Empty);
            }
        }

        public void OnHitResultSelected(EventArgs e)
        {
            // Copying the delegate into a local before the check means the invoked value is the
            // same one that was tested.
            EventHandler<EventArgs> handler = SpinnerResultSelectedHit;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnMissResultSelected(EventArgs e)
        {
            EventHandler<EventArgs> handler = SpinnerResultSelectedMiss;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void Detach()
        {
            DetachGameObjectFromParent();
        }

        private void DetachGameObjectFromParent(bool detach = true)
        {
            // With true the label goes under BattleUI and is made active. With false it goes under
            // BattleResultantSpawn and its active state is left unchanged.
            OutcomeLabel.transform.parent = detach ? BattleUI : BattleResultantSpawn;

            if (detach) {
                OutcomeLabel.gameObject.SetActive(true);
            }
        }

        private void SetupTween()
        {
            // For example, if this object sits at x = 10, the label tweens from x = 10 to x = 140,
            // with y and z unchanged.
            Vector3 pos = transform.position;
            pos.x = pos.x + 130;
            labelTween.from = transform.position;
            labelTween.to = pos;
        }

        private void LateUpdate()
        {
            if (OutcomeLabel.gameObject.activeSelf)
            {
                // Reads the label's current rotation and rebuilds it with X and Z set to zero, so
                // it only turns around the vertical axis.
                Vector3 spinnerRotation = OutcomeLabel.gameObject.transform.rotation.eulerAngles;
                OutcomeLabel.transform.rotation = Quaternion.Euler(0, spinnerRotation.y, 0);
            }
        }
        private void PlayBattleUISpinnerOutcomeSound(string soundName)
        {
            AudioService.Instance.UI.PlayUIAudio(soundName);
        }
    }
}
