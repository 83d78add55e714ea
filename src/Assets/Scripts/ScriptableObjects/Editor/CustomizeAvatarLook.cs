using System.Collections;
using Item;
using UnityEngine;

// A set of up to four colours picked together (e.g. a skin tone with its highlight and lips).
[System.Serializable]
public class ColorPackage
{
	public Color Color1;
	public Color Color2;
	public Color Color3;
	public Color Color4;
}

// The avatar customisation page: holds the config being made and shows it on the preview avatar.
public class CustomizeAvatarLook : MonoBehaviour
{
	public enum CustomizeType
	{
		hairColor,
		skinColor,
		eyeColor,
	}

	public VisualAvatar avatar;
	public AvatarConfig config;

	// The default look needs the item definitions, which load once the game has connected.
	IEnumerator Start()
	{
		while (config == null && !ItemManager.Instance.IsReady)
		{
			yield return null;
		}
		if (config == null)
		{
			SetupAvatarView();
		}
	}

	// Starts again from the default look for the chosen gender.
	public void SetupAvatarView()
	{
		config = AvatarConfig.CreateDefault(MainMenu.gender != Gender.FEMALE.name);
		ShowConfig();
	}

	public void SetGender(bool male)
	{
		MainMenu.gender = male ? Gender.MALE.name : Gender.FEMALE.name;
		config.gender = male ? Gender.MALE : Gender.FEMALE;
		ShowConfig();
	}

	public void SetColor(CustomizeType type, ColorPackage colors)
	{
		config.characterColors.SetColor(type, colors);
		ShowConfig();
	}

	private void ShowConfig()
	{
		if (avatar != null)
		{
			avatar.ChangePc(config);
		}
	}
}
