/*
 * Packs the signup form's fields into the parameter object for the registration request, replacing
 * null text fields with defaults.
 */
using Sfs2X.Entities.Data;

public partial class MainMenu
{
    // The USER_REGISTRATION parameters: passwords travel hashed, the avatar as its config XML.
    public static SFSObject CreateSignupVars(string username, string name, string password, string confirmPassword, string email,
        string gender, AvatarConfig config, int age, int year, int month, int day)
    {
        SFSObject vars = new SFSObject();
        // The username is lowercased; a null or empty one is sent as an empty string.
        vars.PutUtfString("USERNAME", string.IsNullOrEmpty(username) ? "" : username.ToLower());
        vars.PutUtfString("NAME", name ?? "");
        // A null password is hashed as if it were an empty string, so both password fields are
        // always present.
        vars.PutUtfString("PASSWORD", PasswordUtil.MD5Password(password ?? ""));
        vars.PutUtfString("CONFIRM_PASSWORD", PasswordUtil.MD5Password(confirmPassword ?? ""));
        vars.PutUtfString("EMAIL", email ?? "");
        // A null gender falls back to the male name; AVATAR is left out when no config is given.
        vars.PutUtfString("GENDER", gender ?? Gender.MALE.name);
        if (config != null)
        {
            vars.PutUtfString("AVATAR", config.ToString());
        }
        vars.PutInt("AGE", age);
        vars.PutInt("BIRTH_YEAR", year);
        vars.PutInt("BIRTH_MONTH", month);
        vars.PutInt("BIRTH_DAY", day);
        return vars;
    }
}
