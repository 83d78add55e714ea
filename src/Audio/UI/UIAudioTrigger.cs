/*
 * Plays a UI clip by ID through the audio service for press, release, click, hover, enable and
 * custom events. Each event has its own ID and all of them share delayTime; an empty ID means that
 * event plays nothing.
 */
using UnityEngine;

public class UIAudioTrigger : MonoBehaviour {
    public float delayTime;

    public string onMouseDownClipID;
    public string onMouseUpClipID;
    public string onActivatedClipID;
    public string onHoverClipID;
    public string customClipID;
    public string onEnableClipID;

    /// <summary>
    /// Last hover state seen by OnHover.
    /// </summary>
    private bool mouseIsOver;

    private void PlaySound(string soundClipID) {
        AudioService.Instance.UI.PlayUIAudio(soundClipID, delayTime);
    }

    private void OnPress(bool isMouseDown) {
        if (isMouseDown) {
            if (!string.IsNullOrEmpty(onMouseDownClipID)) {
                PlaySound(onMouseDownClipID);
            }
        } else {
            if (!string.IsNullOrEmpty(onMouseUpClipID)) {
                PlaySound(onMouseUpClipID);
            }
        }
    }

    private void OnClick() {
        if (!string.IsNullOrEmpty(onActivatedClipID)) {
            PlaySound(onActivatedClipID);
        }
    }

    void OnHover(bool isOver) {
        // Only a change of hover state counts, and only entering plays, so repeated hover-true
        // calls play once.
        if (mouseIsOver != isOver) {
            if (isOver) {
                if (!string.IsNullOrEmpty(onHoverClipID)) {
                    PlaySound(onHoverClipID);
                }
            }

            mouseIsOver = isOver;
        }
    }

    public void OnCustomTrigger() {
        if (!string.IsNullOrEmpty(customClipID)) {
            PlaySound(customClipID);
        }
    }

    /// <summary>
    /// Runs on every enable, not only the first.
    /// </summary>
    private void OnEnable() {
        if (!string.IsNullOrEmpty(onEnableClipID)) {
            PlaySound(onEnableClipID);
        }
    }
}
