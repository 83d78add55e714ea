using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attach to Audio Holder prefab 
/// </summary>
public class UIAudioController : MonoBehaviour {
    /// <summary>
    /// Filled in from the inspector on the holder prefab. It starts empty when created in code.
    /// </summary>
    public List<UIAudioInitialiser.UIAudioClip> AudioList = new List<UIAudioInitialiser.UIAudioClip>();
}
