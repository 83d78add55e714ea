using UnityEngine;

// The wardrobe's spray can: shown while a dye pack is held over a clothing slot, it carries the pack's icon
// and the colour of its cloud, and says whether it is spraying.
public class WardrobeSpraycan : MonoBehaviour
{
	public GameObject SprayCan;
	public UITexture SprayCanTexture;
	public UISprite SprayCloud;
	public bool spraying;

	public Color CurrentCloudColor
	{
		get { return mCloudColor; }
		set
		{
			mCloudColor = value;
			if (SprayCloud != null) SprayCloud.color = value;
		}
	}
	private Color mCloudColor = Color.white;

	public void SetState(bool visible, bool isSpraying)
	{
		SprayCan.SetActive(visible);
		spraying = visible && isSpraying;
		if (SprayCloud != null) SprayCloud.gameObject.SetActive(spraying);
	}
}
