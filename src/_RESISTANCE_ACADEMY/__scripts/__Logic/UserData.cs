/// <summary>
/// Holds a user name and an avatar config string that starts empty rather than null.
/// </summary>
public class UserData
{
    public string userName;
    public string avatarConfig = string.Empty;
}
