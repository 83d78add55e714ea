/*
 * Moves selection to nextInput once the label text length exactly equals charLimit.
 */
using UnityEngine;

public class UIInputNavigator : MonoBehaviour {
    public int charLimit;
    public UILabel label;
    public UIInput nextInput;

    public void navigate() {
        if (label.text.Length == charLimit) {
            nextInput.isSelected = true;
        }
    }
}
