using System.Linq;

/// <summary>
/// Codes are matched by substring against the user's permission string.
/// </summary>
public static class PermissionCode
{
	// All hosted games assign permission 'USMDTL' to mod accounts
	public const string Moderator = "USMDTL";
	
	//The CANCHT exists for all users
	public const string Chat = "CANCHT";
	
	//SUB = Subscriber
	//SUB used to mean unlocked all episodes. Due to the cds, its now just for subs
	public const string AllEpisodes = "SUB";
	
	public const string Prologue = "EP00";
	public const string Episode01_A = "EP01_A";
	public const string Episode01_B = "EP01_B";
	public const string Episode02_A = "EP02_A";
	public const string Episode02_B = "EP02_B";
	public const string Episode03 = "EP03";
	public const string Episode04 = "EP04";
	
	// The permission code from which a user can safely be assumed to have unlocked all episodes
	// Remember to set this to sub if all prologues/episodes are released and unlocked
	private const string HighestEpisode = Episode04;
	
	// Note! This method assumes no player has all episodes unlocked as a base permission
	public static EpisodeCode ToEpisodeCode(string permissions)
	{
		// Substring match, so any permission text containing "SUB" counts. Subscribers map to EP04
		// and everyone else to EP01_B. A null string throws.
		if(permissions.Contains(PermissionCode.AllEpisodes))
		{
			return EpisodeCode.EP04;
		}
        else
            return EpisodeCode.EP01_B;
    }
}
