// Stand-in for the iOS keychain plugin (KeyChainBinding): keeps one username and hash in memory until the engine is reset.
using UnityEngine;

public static class KeyChainBinding
{
    private static string storedUsername, storedHash;

    static KeyChainBinding() { EngineStandIn.Resetting += () => storedUsername = storedHash = null; }

    public static void GetKeyChainData(out string username, out string hash)
    {
        username = storedUsername;
        hash = storedHash;
    }

    public static void SetKeyChainData(string username, string hash)
    {
        storedUsername = username;
        storedHash = hash;
    }
}
