/*
 * Holds a tooltip label. EnableText hides the tooltip whenever the label is empty and otherwise
 * shows or hides it as requested.
 */
using UnityEngine;

public class TextHelper : MonoBehaviour
{
	public GameObject TextHelperObject;
	public UILabel Text;

	//in the dti case the tooltips are dynamic
	public UISprite Sprite;
	public void EnableText(bool b)
	{
		if (TextHelperObject)
		{
			// Empty text keeps the object hidden even when b is true.
			if(Text.text.Length <= 0)
            {
                TextHelperObject.SetActive(false);
            }
            else
            {
				TextHelperObject.SetActive(b);
			}
		}
	}

	public void UpdateText(string s)
	{
		Text.text = s;
	}

	public void UpdateText(string s, Vector3 position)
	{ 
		Text.text = s;
	}
}
