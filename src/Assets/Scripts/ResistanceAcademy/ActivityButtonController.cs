/*
 * Binds one activity to a button. Initialize stores the activity and a selection callback and
 * fills in the title and icon. The press handler later passes that same activity back through the
 * callback.
 */
using System;

using UnityEngine;

namespace ResistanceAcademy
{
    public class ActivityButtonController : MonoBehaviour
    {
        [SerializeField]
        private UILabel titleLabel;

        [SerializeField]
        private UIButton button;

        [SerializeField]
        private UISprite iconSprite;

        private ActivityData activity;
        private Action<ActivityData> onSelect;
                
        public void Initialize(ActivityData activity, Action<ActivityData> onSelect, string spriteName)
        {
            // A null activity or definition leaves the button unbound, and later presses do
            // nothing because onSelect stays null.
            if(activity == null || activity.ActivityDefinition == null)
                return;

            this.activity = activity;
            this.onSelect = onSelect;

            if(titleLabel)
            {
                titleLabel.text = ActivityDefinition.ActivityTypeToDisplayableString(activity.ActivityDefinition.ActivityType);
            }

            if(iconSprite)
            {
                iconSprite.spriteName = spriteName;
            }
        }

        public void OnActivityButtonPress()
        {
            if(onSelect != null)
            {
                onSelect(activity);
            }
        }
    }
}
