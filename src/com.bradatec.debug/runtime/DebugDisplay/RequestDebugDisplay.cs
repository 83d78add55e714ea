/*
 * Every frame, fills the attached label with the request queue trace and the user transaction
 * stack trace, separated by a blank line.
 */
using Requests;
using UnityEngine;

namespace com.bradatec.debug
{
    [RequireComponent( typeof(UILabel) )]
    public class RequestDebugDisplay : MonoBehaviour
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
            // Both traces are rebuilt every frame with no caching.
            label.text = string.Format("{0}\n\n{1}", RequestManager.Instance.Queue.Trace(), RequestManager.Instance.UserTransactionStack.Trace());
        }

        #endregion
    }
}
