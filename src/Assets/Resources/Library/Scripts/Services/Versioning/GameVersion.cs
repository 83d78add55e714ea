/*
 * Holds the application version, the server version and the API and web base URLs as a
 * ScriptableObject. LoadFromResources reads the asset named "version" from Resources. If there is
 * none, it builds an in-memory instance filled with local defaults. Each SetTo method overwrites
 * all four fields with a fixed preset.
 */
using UnityEngine;

public class GameVersion : ScriptableObject
{
	public const string ResourcesPath = "version";
	
	public string ApplicationVersion;
	public string ServerVersion;
	public string aetherlightApiUrl;
	public string aetherlightWebUrl;
	
	public static GameVersion LoadFromResources()
	{
		GameVersion version = Resources.Load<GameVersion>(ResourcesPath);
		// The fallback comes from CreateInstance and is not saved as an asset by this code.
		return version != null ? version : CreateNew();
	}
	
	public static GameVersion CreateNew()
	{
		GameVersion gameVersion = ScriptableObject.CreateInstance<GameVersion>();
		gameVersion.ResetToLocalDefault();

		return gameVersion;
	}

    public void ResetToLocalDefault()
    {
        ApplicationVersion = "1.0.00";
        ServerVersion = "1.0";
        aetherlightApiUrl = "https://www.webpagetest.org/blank.html";
        aetherlightWebUrl = "https://local.questgame.example";
    }

	public void SetToLive()
	{
		ApplicationVersion = "3.3.264";
		ServerVersion = "1.5";
		aetherlightApiUrl = "https://api.questgame.example";
		aetherlightWebUrl = "https://questgame.example";
	}

	public void SetToDev()
	{
		ApplicationVersion = "3.2.206";
		ServerVersion = "1.2";
		aetherlightApiUrl = "https://develop-api.questgame.example";
		aetherlightWebUrl = "https://develop.questgame.example";
	}

	public void SetToStage()
	{
		ApplicationVersion = "3.2.485";
		ServerVersion = "1.5";
		aetherlightApiUrl = "https://stage-api.questgame.example";
		aetherlightWebUrl = "https://stage.questgame.example";
	}

}
