using UnityEngine;

// Font warm-up: asks its dynamic font to render the characters the game will show, before the room loads.
public class RequestChars : MonoBehaviour
{
	public Font font;
	public string characters;

	public void Request()
	{
		if (font != null && !string.IsNullOrEmpty(characters))
			font.RequestCharactersInTexture(characters);
	}
}
