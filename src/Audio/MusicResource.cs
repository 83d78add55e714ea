/*
 * Holds one serialized AudioClip and exposes it read-only as Clip.
 */
using UnityEngine;
public class MusicResource : MonoBehaviour {
    [SerializeField]
    private AudioClip clip;

    public MusicResource() { }

    public AudioClip Clip {
        get { return clip;  }
    }
}
