/*
 * Plain data structs for login results, purchase results and stress-bot settings. As structs they
 * are copied on assignment and default to false, zero and null.
 */
using System.Collections.Generic;

public struct LoginResult
{
	public bool Success;
	public string UserStatus;
	public short errorCode;
	public string ErrorMessage;
}

public struct PurchaseResult
{
	public bool Success;
	public string Message;
	public bool DontShowFailFeedback;
}

public struct StressBotData
{
	/// <summary>
	/// This is a const, so it belongs to the type and is not a field of each value.
	/// </summary>
	public const string ERROR_NOT_RECOGNISED = "ERROR_NOT_RECOGNISED";
	public string roomPrefix;
	public float chatPercent;
	public float roomPercent;
	public GameVersion gameVersion;
	public List<GameServer> servers;
}
