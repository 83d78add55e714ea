/*
 * Keeps the attached label showing PermissionManager's current permission string. The label is
 * written when the component is enabled and again on each permission update event.
 */
using UnityEngine;

namespace com.bradatec.debug
{
    [RequireComponent( typeof(UILabel) )]
    public class PermissionsDebugDisplay : MonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------
        #region Private

        private UILabel label;

        [SerializeField]
        private string textFormat = "Permissions: {0}";

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region MonoBehaviourMessages

        private void Awake()
        {
            label = GetComponent<UILabel>();
        }

        private void OnEnable()
        {
            // Writes the current value first, so the label is correct before any update arrives.
            UpdateDisplay( Singleton<PermissionManager>.Instance.CurrentPermissions );

            Singleton<PermissionManager>.Instance.OnPermissionUpdate += HandlePermissionUpdate;
        }

        private void OnDisable()
        {
            // Checks IsCreated first, so unsubscribing during teardown doesn't reach the manager
            // through Instance once it is gone.
            if(Singleton<PermissionManager>.IsCreated)
            {
                Singleton<PermissionManager>.Instance.OnPermissionUpdate -= HandlePermissionUpdate;
            }
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Private Methods

        private void HandlePermissionUpdate( string permissions )
        {
            UpdateDisplay( permissions );
        }

        private void UpdateDisplay( string permissions )
        {
            label.text = string.Format( textFormat, permissions );
        }

        #endregion
    }
}
