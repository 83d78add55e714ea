/*
 * Resolves one instance of a MonoBehaviour type: the cached one, otherwise any in the scene,
 * otherwise a new GameObject named after the type with the component added. IsCreated reports
 * whether an instance is cached.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            // Unity's null check also treats a destroyed instance as null, so it is looked up or
            // created again.
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));

                if (instance == null)
                {
                    GameObject obj = new GameObject();
                    obj.name = typeof(T).Name;
                    obj.AddComponent<T>();

                    instance = obj.GetComponent<T>();

                    if (instance == null)
                    {
                        Debug.LogError("Something is severely wrong when trying to use " + typeof(T) + " as a singleton. Please check the class for what might be wrong.");
                    }
                }
            }

            return instance;
        }
    }

    public static bool IsCreated
    {
        get
        {
            return instance != null;
        }
    } 
}
