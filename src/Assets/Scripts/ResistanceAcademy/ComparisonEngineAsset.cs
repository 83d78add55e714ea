/*
 * A ScriptableObject holding comparison engine data; OnEnable creates an empty ComparisonEngine
 * whenever none was serialized.
 */
namespace ResistanceAcademy
{
    using System;
    using UnityEngine;
    
    [Serializable]
    public class ComparisonEngineAsset : ScriptableObject
    {
        public ComparisonEngine comparisonEngineData;

        public void OnEnable()
        {
            if (comparisonEngineData == null)
            {
                comparisonEngineData = new ComparisonEngine();
            }
        }
    }
}
