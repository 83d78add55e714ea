/*
 * Shows a message and as many of its fixed buttons as there are texts, wiring each button to the
 * action at the same index. Every Show replaces the stored actions.
 */
using System;
using UnityEngine;

// A message bar with up to a few buttons (e.g. "Retry", "Need Support?"); a press hides it and runs that button's action.
public class ToastUIController : MonoBehaviour
{
    [SerializeField]
    private UILabel messageLabel;

    [SerializeField]
    private UIButton[] buttons;

    private Action[] actions;

    public void Show(string message, string buttonText, Action onPress)
    {
        Show(message, new[] { buttonText }, new[] { onPress });
    }

    public void Show(string message, string[] buttonTexts, Action[] onPress)
    {
        gameObject.SetActive(true);
        messageLabel.text = message;
        actions = onPress;

        // Buttons beyond the given texts are hidden, and texts beyond the available buttons are
        // not shown.
        for (int i = 0; i < buttons.Length; i++)
        {
            bool used = i < buttonTexts.Length;
            buttons[i].gameObject.SetActive(used);
            if (!used)
            {
                continue;
            }

            UILabel label = buttons[i].GetComponentInChildren<UILabel>();
            if (label != null)
            {
                label.text = buttonTexts[i];
            }
            // The index is copied for each pass so that each click handler keeps its own slot;
            // EventDelegate.Set replaces handlers left by an earlier Show.
            int index = i;
            EventDelegate.Set(buttons[i].onClick, () => OnButtonPress(index));
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnButtonPress(int index)
    {
        Hide();
        // If the action list is shorter than the button texts, or an entry is null, the press only
        // hides the toast.
        if (actions != null && index < actions.Length && actions[index] != null)
        {
            actions[index]();
        }
    }
}
