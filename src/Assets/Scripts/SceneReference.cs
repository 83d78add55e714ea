/*
 * Stores a scene name as an asset that other objects can reference.
 */
using UnityEngine;

public class SceneReference : ScriptableObject
{
    public string sceneName = string.Empty;
}
