/*
 * Shows one activity's RP reward and completion state on a book page. Show stores the activity and
 * sets its state. The callback given to the redeem code button in Awake calls
 * Overwatch.instance.CompleteActivity for the stored activity, and the completion callback marks
 * the entry complete.
 */
using UnityEngine;

namespace ResistanceAcademy
{
    public class BookPageActivityController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private UILabel rpRewardLabel;

        [SerializeField]
        private GameObject completeParentObj;

        [SerializeField]
        private UIButton[] startActivityButtons;

        [SerializeField]
        private RedeemCodeButton redeemCode;

        private ActivityData data;

        private void Awake()
        {
            if(redeemCode)
            {
                redeemCode.OnInitialise(
                    () =>
                {
                    Overwatch.instance.CompleteActivity(data, 
                        () => 
                    {
                        SetComplete(true);
                    } );
                } );
            }
        }

        public void Show(ActivityData d)
        {
            if(d == null || d.ActivityDefinition == null)
                return;

            data = d;

            if(rpRewardLabel)
            {
                rpRewardLabel.text = data.ActivityDefinition.Rewards.RP + " RP";
            }

            if(parentObj)
                parentObj.SetActive(true);

            // An activity with no user record counts as complete, as does one whose record says it
            // is complete.
            SetComplete(d.UserActivity == null || d.UserActivity.IsComplete);
        }

        private void SetComplete(bool complete)
        {
            // Complete disables every start button and shows the complete marker; incomplete does
            // the reverse.
            if(startActivityButtons != null)
            {
                foreach(var butt in startActivityButtons)
                {
                    butt.isEnabled = !complete;
                }
            }

            if(completeParentObj)
            {
                completeParentObj.SetActive(complete);
            }
        }

        public void ChangeActivity()
        {
            Overwatch.instance.ChangeActivity(data);
        }
    }
}
