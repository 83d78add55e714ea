/*
 * Chat input that toggles the controller's tween on every selection change, before normal UIInput
 * handling.
 */
using UnityEngine;

public class UIChatInput : UIInput {
    public UIChatController chatController;

    protected override void OnSelect(bool isSelected)
    {
        chatController.Toggle();
        base.OnSelect(isSelected);
    }
}
