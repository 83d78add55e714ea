/*
 * Builds a vertical list of activity buttons from a prefab. Awake turns the serialized
 * type-to-sprite array into a dictionary. ShowActivities destroys the existing buttons and adds
 * one per activity, keyed by definition key. A button press comes back to OnActivitySelect, which
 * forwards to Overwatch.instance.ChangeActivity only the activities this list holds.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ResistanceAcademy
{
    public class ActivitySelectionController : MonoBehaviour
    {
        [SerializeField]
        private GameObject activityParent;

        [SerializeField]
        private ActivityButtonController activitySelectorPrefab;

        /// <summary>
        /// Vertical offset per button; with the default -200, the third button sits at y = -400.
        /// </summary>
        [SerializeField]
        private float gapBetweenSelectors = -200f;

        [Serializable]
        private class ActivityTypeSpriteMapping
        {
            public ActivityType Type;
            public string SpriteName = string.Empty;
        }

        [SerializeField]
        private ActivityTypeSpriteMapping[] typeToIconMapping;

        private Dictionary<string, ActivityButtonController> activityButtons;
        private Dictionary<ActivityType, string> activityTypeToIconSpriteName;
        /// <summary>
        /// Counts the buttons already added, so it also serves as the slot index of the next
        /// button.
        /// </summary>
        private int NumChapters { get { return activityButtons.Count; } }

        private void Awake()
        {
            activityButtons = new Dictionary<string, ActivityButtonController>();
            
            activityTypeToIconSpriteName = new Dictionary<ActivityType, string>();
            foreach(var mapping in typeToIconMapping)
            {
                // A type listed twice keeps the sprite name of its later entry.
                if(activityTypeToIconSpriteName.ContainsKey(mapping.Type))
                {
                    activityTypeToIconSpriteName[mapping.Type] = mapping.SpriteName;
                }
                else
                {
                    activityTypeToIconSpriteName.Add(mapping.Type, mapping.SpriteName);
                }
            }
        }

        public void ShowActivities(IEnumerable<ActivityData> activities)
        {
            // Old buttons are destroyed and forgotten before any new ones are added, so a null
            // activities argument leaves the list empty.
            foreach(var button in activityButtons.Values)
            {
                Destroy(button.gameObject);
            }

            activityButtons.Clear();

            if(activities == null)
                return;

            foreach(var activity in activities)
            {
                AddActivityButton(activity);
            }
        }

        private void OnActivitySelect(ActivityData activity)
        {
            if(activity == null || activity.ActivityDefinition == null)
                return;

            if(!activityButtons.ContainsKey(activity.ActivityDefinition.Key))
            {
                Debug.LogError("[RES.BRIDGE] Could not switch to activity " + activity.ActivityDefinition.Key + ", not being controlled by this controller");
                return;
            }

            Overwatch.instance.ChangeActivity(activity);
        }

        private void AddActivityButton(ActivityData activity)
        {
            if(activity == null || activity.ActivityDefinition == null || !activitySelectorPrefab)
                return;

            // Duplicate keys are skipped, so only the first activity with a given key gets a
            // button.
            if(activityButtons.ContainsKey(activity.ActivityDefinition.Key))
                return;

            ActivityButtonController selector = GameObject.Instantiate(activitySelectorPrefab);
            if(!selector)
                return;

            string spriteName;
            // A type missing from the mapping yields a null sprite name, which Initialize still
            // assigns to the icon.
            activityTypeToIconSpriteName.TryGetValue(activity.ActivityDefinition.ActivityType, out spriteName);
            selector.Initialize(activity, OnActivitySelect, spriteName);

            // Scale is saved and restored around reparenting, because assigning transform.parent
            // keeps the world scale and would otherwise change the local scale.
            Vector3 defaultScale = selector.transform.localScale;

            selector.transform.parent = activityParent.transform;
            selector.transform.localPosition = new Vector3(0, NumChapters * gapBetweenSelectors, 0);
            selector.transform.localRotation = Quaternion.identity;
            selector.transform.localScale = defaultScale;

            activityButtons.Add(activity.ActivityDefinition.Key, selector);
        }
    }

    
}
