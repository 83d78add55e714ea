/*
 * Shows the panel that panelType maps to when clicked, always as non-modal and never as a toggle.
 */
using UnityEngine;

public class ShowNonModalGamePanel : MonoBehaviour {
    public PanelType panelType;

    void OnClick()
    {
        UIGamePanelManager.Instance.Show(panelType.ToType(), false);
    }
}
