/*
 * Creates or destroys the debug overlay through the static Toggle, and keeps a created overlay
 * alive across scene loads.
 */
using UnityEngine;

namespace com.bradatec.debug
{
    public class DebugDisplayController : MonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------
        #region Static

        private static DebugDisplayController debugDisplayController = null;

        public static void Toggle()
        {
            // The static reference tracks the single overlay: one Toggle loads "Prefabs/Debug/UI
            // (debug)" from Resources, the next destroys it, and a third loads it again.
            if(debugDisplayController)
            {
                GameObject.Destroy( debugDisplayController.gameObject );
                debugDisplayController = null;
            }
            else
            {
                debugDisplayController = (GameObject.Instantiate( Resources.Load( "Prefabs/Debug/UI (debug)" ) ) as GameObject).GetComponent<DebugDisplayController>();
            }
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region MonoBehaviourMessages

        private void Awake()
        {
            // Without this, loading a new scene would destroy the overlay while the static
            // reference still pointed at it.
            DontDestroyOnLoad( gameObject );
        }

        #endregion
    }
}
