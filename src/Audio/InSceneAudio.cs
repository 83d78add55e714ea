/*
 * Base for scene audio components; by default it reports no sound groups.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class InSceneAudio : MonoBehaviour
{
    public virtual List<string> GetSoundGroupNames()
    {
        return new List<string>();
    }
}
