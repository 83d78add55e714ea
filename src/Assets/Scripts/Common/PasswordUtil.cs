// The game's password hashing: the server receives the lowercase hex MD5 of the password.
using System.Security.Cryptography;
using System.Text;

public static class PasswordUtil
{
	public static string MD5Password(string password)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? ""));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}
	}
}
