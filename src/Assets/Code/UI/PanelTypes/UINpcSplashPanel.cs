using UnityEngine;

// The NPC intro splash panel: the NPC's name and tagline, closing itself after showTime seconds.
public class UINpcSplashPanel : UIGamePanel
{
	public UILabel nameLabel;
	public UILabel taglineLabel;
	public float showTime = 3f;

	public void SetTexts(NpcSplashScreen.TextPlacement npcName, NpcSplashScreen.TextPlacement tagline)
	{
		SetText(nameLabel, npcName);
		SetText(taglineLabel, tagline);
	}

	public override void Show()
	{
		base.Show();
		Invoke("Hide", showTime);
	}

	private static void SetText(UILabel label, NpcSplashScreen.TextPlacement placement)
	{
		if (!label || placement == null)
			return;
		label.text = placement.text;
		label.alignment = placement.alignment;
	}
}
