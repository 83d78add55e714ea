/*
 * Gives each derived ScriptableObject type one shared instance, loaded on first access from
 * Resources at "Data/" plus the type name (for example "Data/BundleSettings"), or created empty if
 * that asset is absent. Exists reports whether an instance is cached without causing a load.
 */
using UnityEngine;

public abstract class DataSingleton<T> : ScriptableObject where T : ScriptableObject
{
    private static T instance;

    private const string RuntimePathToResources = "Data/";

    protected static string AssetName { get { return typeof(T).Name; } }

    public static T Instance
    {
        get
        {
            if (!instance)
            {
                instance = Resources.Load<T>(RuntimePathToResources + AssetName);

                if (!instance)
                {
                    instance = ScriptableObject.CreateInstance<T>();
                }
            }

            return instance;
        }
    }

    public static bool Exists { get { return instance != null; } }
}
