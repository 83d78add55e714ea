/*
 * A scene component that carries an inspector-set key and activity type; both are exposed
 * read-only, so nothing in this component changes them at runtime.
 */
namespace ResistanceAcademy
{
    using System;
    using UnityEngine;

    public class ActivityReference : MonoBehaviour
    {
        #region Properties

        [SerializeField]
        private string key;

        [SerializeField]
        private ActivityType type;

        public string Key
        {
            get
            {
                return this.key;
            }
        }

        public ActivityType Type
        {
            get
            {
                return this.type;
            }
        }

        #endregion
    }
}
