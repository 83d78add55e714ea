/*
 * Toggles the panel that panelType maps to when this object is clicked or has something dropped on
 * it. The panel is modal by default.
 */
using UnityEngine;

public class ShowGamePanel : MonoBehaviour
{
	public PanelType panelType;
	public bool modal = true;
	
	void OnClick()
	{
        UIGamePanelManager.Instance.Toggle(panelType.ToType(), modal);
	}

	void OnDrop()
	{
        UIGamePanelManager.Instance.Toggle(panelType.ToType(), modal);
	}
}
