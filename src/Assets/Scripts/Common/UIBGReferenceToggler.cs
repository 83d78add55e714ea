/*
 * Shows a reference background on an NGUI UITexture, in edit mode as well, and cycles it through
 * cyclableBGs with the keypad plus and minus keys, wrapping at either end. Update only pushes the
 * texture when activeBG differs from last frame's value. The texture's width is recalculated from
 * its height to keep the image's aspect ratio.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UIBGReferenceToggler : MonoBehaviour {
#pragma warning disable 0649
    [SerializeField] private Texture2D activeBG = null;
    [SerializeField] private Texture2D[] cyclableBGs = null;

    [SerializeField] private KeyCode cycleForwardKey = KeyCode.KeypadPlus;
    [SerializeField] private KeyCode cycleBackKey = KeyCode.KeypadMinus;

    [SerializeField] private UITexture backgroundUITexture = null;
#pragma warning restore 0649

    private Texture2D prevBG;

    ///////////////////////////////////////////////////////////////////////////////

    void Update() {
        // Cycle our bg.
        if (cyclableBGs != null && cyclableBGs.Length > 0) {
            // Back is only read when forward isn't pressed, so forward wins if both keys go down
            // together.
            bool fwdPressed = Input.GetKeyDown(cycleForwardKey);
            bool backPressed = false;

            if (!fwdPressed) {
                backPressed = Input.GetKeyDown(cycleBackKey);
            }

            // Get first entry as active, if none.
            if (activeBG == null) {
                // Picks the first entry when none is set, and ignores key presses on that frame.
                activeBG = cyclableBGs[0];
            }
            // Forward.
            else if (fwdPressed) {
                activeBG = this.GetNextBG(activeBG);
            }
            // Back.
            else if (backPressed) {
                activeBG = this.GetPrevBG(activeBG);
            }
        }

        // Update texture, if applicable.
        if (prevBG != activeBG) {
            this.UpdateActiveTexture();
        }

        prevBG = activeBG;
    }

#region Reference Stuff
    /// <summary>Returns -1 if there are no BG references.</summary>
    private int GetIndexOfActiveReference() {
        if (activeBG == null) {
            return -1;
        }

        return Array.IndexOf(cyclableBGs, activeBG);
    }

    private Texture2D GetNextBG(Texture2D bg) {
        if (bg == null) {
            return null;
        }

        // A texture missing from the array gives index -1, so next moves to the first entry.
        int index = Array.IndexOf(cyclableBGs, bg);
        index++;

        if (index >= cyclableBGs.Length) {
            index = 0;
        }

        return cyclableBGs[index];
    }

    private Texture2D GetPrevBG(Texture2D bg) {
        if (bg == null) {
            return null;
        }

        // A texture missing from the array gives -2 here, which wraps to the last entry.
        int index = Array.IndexOf(cyclableBGs, bg);
        index--;

        if (index < 0) {
            index = cyclableBGs.Length - 1;
        }

        return cyclableBGs[index];
    }
#endregion // Reference Stuff

    private void UpdateActiveTexture() {
        if (!backgroundUITexture) {
            return;
        }

        backgroundUITexture.mainTexture = activeBG;

        // Update width to match aspect ratio.
        float aspectRatio = (float)activeBG.width / (float)activeBG.height;
        // Example: a 1920x1080 texture at height 720 gives an aspect of about 1.778 and a width of
        // 1280.
        backgroundUITexture.width = (int)(backgroundUITexture.height * aspectRatio);

        backgroundUITexture.SetDirty();
    }

}
