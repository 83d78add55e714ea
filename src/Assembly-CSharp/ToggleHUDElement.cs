/*
 * On click, asks the HUD to toggle one element, passing SkipAnimation through as the second
 * argument.
 */
using UnityEngine;

public class ToggleHUDElement : MonoBehaviour
{
    public HUDElement element;
    public bool SkipAnimation;

    public void OnClick()
    {
        if (this.SkipAnimation)
        {
            Debug.Log("Calling to skip animation");
            UIGamePanelManager.Instance.TheHUD.ToggleElement(this.element, true);
            return;
        }
        else
        {
            UIGamePanelManager.Instance.TheHUD.ToggleElement(this.element, false);
            return;
        }
    }
}
