/*
 * On click, toggles the assigned chat box display, or does nothing when none is assigned.
 */
using UnityEngine;

public class UIChatButton : MonoBehaviour {
    private UIChatPanel chatPanel;
    public UIChatBox chatBox;

    void OnClick() {
        if(chatBox == null) {
            return;
        }

        chatBox.ToggleChatBoxDisplay();
    }
}
