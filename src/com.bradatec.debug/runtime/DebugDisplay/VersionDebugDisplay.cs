/*
 * Each frame, writes the application version from GameCore onto the UILabel on the same object.
 */
using UnityEngine;

namespace com.bradatec.debug
{
    public class VersionDebugDisplay : MonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------
        #region Private

        private UILabel label;

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region MonoBehaviourMessages

        private void Awake()
        {
            label = GetComponent<UILabel>();
        }

        void Update()
        {
            // Skipped until the GameCore singleton exists, so the label keeps its earlier text
            // until then.
            if(Singleton<GameCore>.IsCreated)
            {
                label.text = "App Version: " + Singleton<GameCore>.Instance.gameVersion.ApplicationVersion;
            }
        }

        #endregion
    }
}
