/*
 * Stores a ThemeMachine as a Unity asset. OnEnable creates an empty one when none was serialized,
 * so themeMachine is set once the asset is enabled.
 */
using UnityEngine;
using System;

namespace ResistanceAcademy
{
    [Serializable]
    public class ThemeMachineAsset : ScriptableObject
    {
        [SerializeField] public ThemeMachine themeMachine;
    
        public void OnEnable()
        {
            if (themeMachine == null)
            {
                themeMachine = new ThemeMachine();
            }
        }
    }
}
