using UnityEngine;

public class HideThisPanel : MonoBehaviour
{
	// Tells the component whether the main HUD mode should return to the Explorable display/buttons when panel is closed.
	public bool SetHUDToExplorable;

	void OnClick()
	{
		HidePanel(); 
	}
	
	/// <summary>
	/// Uses the panel on this object, otherwise the nearest one in the parents. The HUD mode and
	/// collider are changed even when no panel is found.
	/// </summary>
	public void HidePanel()
	{
		UIGamePanel panel = GetComponent<UIGamePanel>();

		if(!panel)
		{
			panel = NGUITools.FindInParents<UIGamePanel>(this.gameObject);
		}

		if(panel)
		{
			panel.Hide();
		}

		if(SetHUDToExplorable)
		{
            UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
		}

		// Stops this button from taking further clicks.
		GetComponent<BoxCollider>().enabled = false;
	}
}
