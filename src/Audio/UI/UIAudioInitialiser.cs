/*
 * Registers its list of UI clips with the audio service by ID when the scene starts, and
 * optionally removes them again when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIAudioInitialiser : MonoBehaviour {
    [System.Serializable]
    public struct UIAudioClip {
        public string clipID;
        public AudioClip clip;
        /// <summary>
        /// Inspector sliders limit volume to the range 0 to 1.
        /// </summary>
        [Range(0,1)]
        public float volume;
        public bool loop;
        [Range(0,10)]
        public float delayTime;
    }

    public List<UIAudioClip> uiAudioClips = new List<UIAudioClip>();
    [SerializeField]
    private bool unloadClipsOnDestroy;

    private bool loadedClips = false;

    private void Start() {
        for (int i = 0; i < uiAudioClips.Count; i++) {
            AudioService.Instance.UI.AddUIAudioClip(uiAudioClips[i].clipID, uiAudioClips[i]);
        }
        // Marks that registration ran, so OnDestroy never removes IDs for an object that never
        // reached Start.
        loadedClips = true;
    }

    private void OnDestroy() {
        if (AudioService.IsCreated && loadedClips && unloadClipsOnDestroy) {
            for (int i = 0; i < uiAudioClips.Count; i++) {
                AudioService.Instance.UI.RemoveUIAudioClip(uiAudioClips[i].clipID);
            }
        }
    }
}
