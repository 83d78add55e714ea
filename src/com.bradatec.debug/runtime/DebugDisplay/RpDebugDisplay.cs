/*
 * Shows the player's level and RP against the amount that level requires, and refreshes on
 * level-up and RP-change events. Start waits until items and stats are ready before its own
 * refresh. OnEnable and OnDisable subscribe and unsubscribe the two handlers.
 */
using System.Collections;
using Item;
using UnityEngine;

namespace com.bradatec.debug
{
    [RequireComponent( typeof(UILabel) )]
    public class RpDebugDisplay : MonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------
        #region Private

        private UILabel label;

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region MonoBehaviourMessages

        void Awake()
        {
            label = GetComponent<UILabel>();
        }

        /// <summary>
        /// Unity runs OnEnable before Start, so this repeats the display once both managers report
        /// ready.
        /// </summary>
        IEnumerator Start()
        {
            while(!ItemManager.Instance.IsUserItemsReady ||
                  !StatsManager.Instance.IsInitialized)
            {
                yield return null;
            }

            UpdateDisplay( StatsManager.Instance.CurrentLevel, ItemManager.Instance.RP.Count );
        }

        private void OnEnable()
        {
            UpdateDisplay( StatsManager.Instance.CurrentLevel, ItemManager.Instance.RP.Count );

            StatsManager.Instance.LevelUpEventLevel.Subscribe( OnLevelUp );
            ItemManager.Instance.RPChangedEvent.Subscribe( OnRpChange );
        }

        private void OnDisable()
        {
            // Unsubscribes only while both managers still exist.
            if(StatsManager.Exists &&
               ItemManager.Exists)
            {
                StatsManager.Instance.LevelUpEventLevel.Unsubscribe( OnLevelUp );
                ItemManager.Instance.RPChangedEvent.Unsubscribe( OnRpChange );
            }
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Private Methods

        void OnLevelUp( int newLevel )
        {
            UpdateDisplay( newLevel, ItemManager.Instance.RP.Count );
        }
        
        void OnRpChange( int newAmount )
        {
            UpdateDisplay( StatsManager.Instance.CurrentLevel, newAmount );
        }

        private void UpdateDisplay( int currLevel, int currRp )
        {
            CharacterLevelData newLevelData = StatsManager.Instance.GetCachedLevelData( currLevel );
            // Shows -1 as the target when no cached data exists for the level. For example, level
            // 5 with 120 RP and 300 required reads "Level 5", then "120/300RP".
            int levelMaxRp = newLevelData == null ? -1 : newLevelData.RequiredRP;

            label.text = string.Format( "Level {0}\n{1}/{2}RP",
                                        currLevel,
                                        currRp,
                                        levelMaxRp );
        }

        #endregion
    }
}
