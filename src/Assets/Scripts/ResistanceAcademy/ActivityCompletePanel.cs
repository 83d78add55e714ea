/*
 * Shows a reward popup for a finished activity. Populate fills the RP and aether labels and the
 * first non-null package item, and stores a close callback. Start keeps the hide collider disabled
 * until a delay passes and begins a loop that replays a tween until the panel is hiding. Pressing
 * close runs the stored callback first and then Hide, which destroys the panel's GameObject.
 */
using UnityEngine;
using System.Collections;

namespace ResistanceAcademy
{
    public class ActivityCompletePanel : UIGamePanel
    {
        [SerializeField]
        private float delayUntilHideColliderActivates = 2f;

        [SerializeField]
        private float delayBetweenLoopingTween = 5f;
            
        private const string RpLabelSuffix = "";
        private const string AetherLabelSuffix = "";

        [SerializeField]
        private UITweener loopingTween;
        [SerializeField]
        private UILabel rpLabel;
        [SerializeField]
        private UILabel aetherLabel;
        [SerializeField]
        private UIUserItem userItem;
        [SerializeField]
        private Collider hideCollider;

        private System.Action onClose;

        public override void Show()
        {
            base.Show();
            AudioService.Instance.UI.PlayUIAudio("LevelUp");
        }

        public override void Hide()
        {
            NGUITools.Destroy(this.gameObject);
            AudioService.Instance.UI.PlayUIAudio("LevelUpOut");
            base.Hide();
        }

        private void Start()
        {
            // The collider stays off until ActivateHideColliderCoroutine turns it back on; with no
            // collider assigned, only the tween loop starts.
            if(hideCollider)
            {
                hideCollider.enabled = false;
                StartCoroutine(ActivateHideColliderCoroutine());
            }
            
            StartCoroutine(AnimateLoopCoroutine(loopingTween, delayBetweenLoopingTween));
        }

        public void Populate(Item.Package package, System.Action onClose)
        {
            if(package != null)
            {
                // Takes the first non-null entry of package.Items; if every entry is null, i ends
                // up null and the item view is left untouched.
                Item.PackageItem i = null;
                foreach(var check in package.Items)
                {
                    i = check;
                    if(i != null)
                        break;
                }

                UpdateRpLabel(package.RP);
                UpdateAetherLabel(package.Aether);
                if(i != null)
                    UpdateItem(i.ToUserItem());
            }

            this.onClose = onClose;
        }

        private IEnumerator ActivateHideColliderCoroutine()
        {
            if(delayUntilHideColliderActivates > 0)
                yield return new WaitForSeconds(delayUntilHideColliderActivates);
            
            if(hideCollider)
            {
                hideCollider.enabled = true;
            }
        }

        private IEnumerator AnimateLoopCoroutine(UITweener loopingTween, float delayBetweenCycles)
        {
            yield return new WaitForSeconds(delayBetweenCycles);
            Debug.Log("Animate loop coroutine running");

            // Each pass restarts the tween from its beginning and then waits its Duration plus the
            // gap, so a 1 s tween with the 5 s gap replays every 6 s. The loop ends at the first
            // check after IsHiding turns true.
            while(!IsHiding)
            {
                loopingTween.ResetToBeginning();
                loopingTween.PlayForward();
                Debug.Log("Calling play forward on looping tween");
                yield return new WaitForSeconds(loopingTween.Duration + delayBetweenCycles);
            }
        }

        private void UpdateRpLabel(int rpValue)
        {
            if(rpLabel == null)
                return;
            rpLabel.text = string.Format("{0} {1}", rpValue, RpLabelSuffix);
        }

        private void UpdateAetherLabel(int aetherValue)
        {
            if(aetherLabel == null)
                return;
            aetherLabel.text = string.Format("{0} {1}", aetherValue, AetherLabelSuffix);
        }

        private void UpdateItem(Item.UserItem ui)
        {
            if(userItem == null)
                return;
            userItem.SetItem(ui, false, false, Requests.RequestType.UITextureBundleCritical, false);
        }

        public void OnCloseButtonPress()
        {
            Debug.Log("Activity Complete panel close");
            if(onClose != null)
            {
                onClose();
            }

            this.Hide();
        }
    }
}
